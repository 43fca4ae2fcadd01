/*
 * Implements the Android side of a shared file and image interface, registered through the
 * Xamarin.Forms dependency attribute so shared code can resolve it. File methods map a FILE_FOLDER
 * value to a directory (Downloads, app data or cache), create the directory when writing, and do
 * the work on a pool thread through Task.Run. The async file methods catch every exception and
 * return null, false or an empty list instead. Picture methods share one naming rule in the
 * Personal folder, so Save, Get, Delete and Rename resolve the same file. Image methods decode,
 * scale, crop or fill bitmaps and encode them as JPEG, and two methods turn image bytes into ZXing
 * binary bitmaps for barcode decoding.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xml;
using Java.IO;
using Android.App;
using Android.Content;
using Android.Views;
using Android.OS;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Content.PM;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using ZXing;
using ZXing.Common;
using System.Linq;
using ZXing.Mobile;
using Environment = System.Environment;
using ZXing.Datamatrix.Internal;
using ca.evreVex;

[assembly: Xamarin.Forms.Dependency(typeof(landenex.Droid.FileIO))]

namespace landenex.Droid
{
    /// <summary>
    /// Keeps the app context and the activity that is current at construction; permission requests
    /// use that stored activity, while CaptureScreenAsync looks up the current activity again on
    /// each call.
    /// </summary>
    public class FileIO : Xamarin.Forms.Xml.IFileIO
    {
        private Activity _Activity;
        /// <summary>
        /// Used for permission checks and as the context passed to every image source handler.
        /// </summary>
        private Context _Context;
        public FileIO()
        {
            _Context = Xamarin.Essentials.Platform.AppContext;
            // Read once here, so an instance built before any activity exists holds null, and a
            // later permission request that reaches RequestPermissions ends in the catch and
            // returns false.
            _Activity = Xamarin.Essentials.Platform.CurrentActivity;
        }
        
        //ファイル保存先
        public string GetDatabasePath(string filename)
        {
            // Same Personal folder the picture methods use, so database files and saved pictures
            // share one directory.
            string sPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return System.IO.Path.Combine(sPath, filename);
        }

        private string GetDownloadsDirectory()
        {
            // The public shared Downloads folder, the one FILE_FOLDER choice outside the app's own
            // storage; reading or writing there may need the storage permissions requested further
            // down.
            return Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
        }

        /// <summary>
        /// Synchronous, unlike ReadFile; returns null when the file is missing or reading throws.
        /// </summary>
        public byte[] ReadDownloadedFile(string fileName)
        {
            byte[] bytes = null;
            try
            {
                string directory = GetDownloadsDirectory();
                Java.IO.File destinationDir = new Java.IO.File(directory); 
                var file = new Java.IO.File(destinationDir, fileName);
                if (file.Exists())
                {
                    bytes = System.IO.File.ReadAllBytes(file.Path);
                }
            }
            catch (Exception e)
            {
            }
            return bytes;
        }
        private string GetCacheDirectory()
        {
            // The fallback folder for any FILE_FOLDER value not matched by the other cases.
            return Xamarin.Essentials.FileSystem.CacheDirectory;
        }

        private string GetInternalStorageDirectory()
        {
            //API23以降は、アプリの最小構成ファイル(Resource/Library)とキャッシュファイル(Cache)以外は、ユーザからアクセス許可の設定.
            return  Xamarin.Essentials.FileSystem.AppDataDirectory;
        }

        private string GetExternalStorageDirectory()
        {
             // FILE_EXTERNAL therefore resolves to the same app data folder as FILE_INTERNAL, so a
             // file saved under either value is read, deleted and listed under the other too.
             return GetInternalStorageDirectory();
        }

        // The folder SaveFile and GetFilesInfo choose for each FILE_FOLDER value.
        private string GetFolderDirectory(Xamarin.Forms.Xml.FILE_FOLDER folder)
        {
            // A value that is none of the three named members falls to the cache folder;
            // GetFilesInfo and SaveFile(folder, ...) repeat this mapping in their own switch
            // statements, so a change here must be copied there or reads and deletes stop finding
            // saved files.
            return folder == FILE_FOLDER.FILE_DOWNLOAD ? GetDownloadsDirectory()
                 : folder == FILE_FOLDER.FILE_EXTERNAL ? GetExternalStorageDirectory()
                 : folder == FILE_FOLDER.FILE_INTERNAL ? GetInternalStorageDirectory()
                 : GetCacheDirectory();
        }

        public async Task<List<Xamarin.Forms.Xml.FileElement>> GetFilesInfo(Xamarin.Forms.Xml.FILE_FOLDER folder, string wildcard = "*.*")
        {

            // Runs the recursive directory walk off the calling thread; any exception inside ends
            // in the empty list at the bottom.
            return await Task.Run(() => {
                //フォルダの選択
                try
                {
                    string sDir = Constants.cs_empty;

                    switch (folder)
                    {
                        case Xamarin.Forms.Xml.FILE_FOLDER.FILE_DOWNLOAD:
                            sDir = GetDownloadsDirectory();
                            break;
                        case Xamarin.Forms.Xml.FILE_FOLDER.FILE_EXTERNAL:
                            sDir = GetExternalStorageDirectory();
                            break;
                        case Xamarin.Forms.Xml.FILE_FOLDER.FILE_INTERNAL:
                            sDir = GetInternalStorageDirectory();
                            break;
                        default:
                            sDir = GetCacheDirectory();
                            break;
                    }

                    // A folder that does not exist yet, such as a cache folder nobody has written
                    // to, gives the empty list instead of an exception.
                    if (System.IO.Directory.Exists(sDir)) 
                    { 
                        var directory = new DirectoryInfo(sDir);
                        // AllDirectories also descends into subfolders, so files written by
                        // SaveFile(path, ...) under a subfolder of the app data folder are listed;
                        // results are sorted oldest first by creation time, and FileFolder records
                        // the value asked for, not the folder each file was found in.
                        var elements = directory.EnumerateFiles(wildcard, SearchOption.AllDirectories).OrderBy(x => x.CreationTime).Select(x => new Xamarin.Forms.Xml.FileElement()
                        {
                            FullFileName = x.FullName,
                            FilePath = x.DirectoryName,
                            FileName = x.Name,
                            FileFolder = (int)folder,
                            FileExtension = x.Extension,
                            CreationTime = x.CreationTime,
                            FileSize = x.Length
                        }).ToList();

                        return elements;
                    }
                }
                catch (System.Exception ex)
                {
                }
                return new List<Xamarin.Forms.Xml.FileElement>();
            });

        }

        public async Task<Xamarin.Forms.Xml.FileElement> SaveFile(Xamarin.Forms.Xml.FILE_FOLDER folder, string fileName, byte[] bytes)
        {
            return await Task.Run(() => {
                Xamarin.Forms.Xml.FileElement element = null;
                try
                {
                    // Same folder mapping as GetFolderDirectory, so ReadFile and DeleteFile with
                    // the same value and name reach this file.
                    string sDir = Constants.cs_empty;
                    switch (folder)
                    {
                        case Xamarin.Forms.Xml.FILE_FOLDER.FILE_EXTERNAL:
                            sDir = GetExternalStorageDirectory();
                            break;
                        case Xamarin.Forms.Xml.FILE_FOLDER.FILE_INTERNAL:
                            sDir = GetInternalStorageDirectory();
                            break;
                        case Xamarin.Forms.Xml.FILE_FOLDER.FILE_DOWNLOAD:
                            sDir = GetDownloadsDirectory();
                            break;
                        default:
                            sDir = GetCacheDirectory();
                            break;
                    }
                    // Used only to confirm the write and read back file info; the write itself
                    // goes through the Java File built from the same directory and name.
                    var fullFileName = System.IO.Path.Combine(sDir, fileName);

                    //フォルダがない場合は、作成
                    Java.IO.File directory = new Java.IO.File(sDir);
                    // Mkdirs also creates missing parent folders; its result is ignored, and a
                    // failure surfaces as an exception from the write, which the catch turns into
                    // a null result.
                    if (!directory.Exists()) { directory.Mkdirs(); }

                    //書き込み処理
                    Java.IO.File file = new Java.IO.File(directory, fileName);
                    // Creates or overwrites the file; a null bytes array throws
                    // ArgumentNullException and the method returns null.
                    System.IO.File.WriteAllBytes(file.Path, bytes);
                    if (System.IO.File.Exists(fullFileName))
                    {
                        var info = new System.IO.FileInfo(fullFileName);
                        // Unlike the elements from GetFilesInfo, this carries no FullFileName or
                        // FilePath; callers can read the file back with ReadFile(folder,
                        // FileName).
                        element = new Xamarin.Forms.Xml.FileElement()
                        {
                            FileName = info.Name,
                            FileFolder = (int)folder,
                            CreationTime = info.CreationTime,
                            FileExtension = info.Extension,
                            FileSize = info.Length
                        };
                    }

                    // Null here means the write returned but the file is not found at the expected
                    // path.
                    return element;
                }
                catch (System.Exception ex)
                {

                }
                return element;
            });
        }

        public async Task<byte[]> ReadFile(string fullFilename)
        {
            // The path is used as given, with no folder mapping, so a FullFileName from
            // GetFilesInfo fits; a missing or unreadable file gives null.
            return await Task.Run(() => {
                byte[] bytes = null;

                try
                {
                    //ファイル選択
                    var file = new Java.IO.File(fullFilename);
                    if (file.Exists())
                    {
                        bytes = System.IO.File.ReadAllBytes(file.Path);
                    }
                }
                catch (Exception e)
                {
                }
                return bytes;
            });
        }

        public async Task<byte[]> ReadFile(Xamarin.Forms.Xml.FILE_FOLDER folder, string fileName)
        {
            return await Task.Run(() => {
                byte[] bytes = null;
                try
                {
                    // Reads from the folder SaveFile wrote to for the same value.
                    string sDir = GetFolderDirectory(folder);
                    //フォルダ選択
                    Java.IO.File destinationDir = new Java.IO.File(sDir);
                    //ファイル選択
                    var file = new Java.IO.File(destinationDir, fileName);
                    if (file.Exists())
                    {
                        bytes = System.IO.File.ReadAllBytes(file.Path);
                    }
                }
                catch (Exception e)
                {
                }
                return bytes;
            });
        }

        /// <summary>
        /// Deletes from the same folder the value maps to in SaveFile.
        /// </summary>
        public async Task<bool> DeleteFile(Xamarin.Forms.Xml.FILE_FOLDER folder, string fileName)
        {
            return await Task.Run(() => {
                try
                {
                    // Uses the same folder choice as SaveFile and ReadFile.
                    string sDir = GetFolderDirectory(folder);

                    //フォルダ選択
                    Java.IO.File destinationDir = new Java.IO.File(sDir);
                    //ファイル選択
                    var file = new Java.IO.File(destinationDir, fileName);
                    if (file.Exists())
                    {
                        // Java's Delete returns false when the file exists but could not be
                        // removed.
                        return file.Delete();
                    }
                    // An absent file counts as deleted, so deleting the same name twice returns
                    // true both times; false comes only from a failed Delete or an exception.
                    return true;
                }
                catch (Exception e)
                {
                    // Error occured while deleting file
                }
                return false;
            });
        }

        public async Task<bool> SaveFile(string path, string fileName, byte[] bytes)
        {
            return await Task.Run(() => {
                try
                {
                    // Concat, not Path.Combine: path is appended as raw text and needs its own
                    // leading separator, e.g. "/photos" gives the app data folder followed by
                    // /photos, while "photos" is joined onto the folder's last name without a
                    // separator.
                    string directory = string.Concat(GetExternalStorageDirectory(), path);
                    Java.IO.File destinationDir = new Java.IO.File(directory);
                    if (!destinationDir.Exists())
                    {
                        destinationDir.Mkdirs();
                    }
                    var filePath = System.IO.Path.Combine(directory, fileName);
                    Java.IO.File file = new Java.IO.File(filePath);
                    System.IO.File.WriteAllBytes(file.Path, bytes);
                    // Only a success flag is returned; unlike SaveFile(folder, ...) no file info
                    // is built.
                    return true;
                }
                catch (Exception ex)
                {

                }
                return false;
            });
        }

        public async Task<bool> SaveFileToDisk(string path, string fileName, byte[] bytes)
        {
            // Takes an absolute folder path with no FILE_FOLDER mapping, creating it when missing;
            // true once the bytes are written, false on any exception.
            return await Task.Run(() =>
            {
                try
                {
                    var filePath = System.IO.Path.Combine(path, fileName);
                    Java.IO.File destinationDir = new Java.IO.File(path);
                    if (!destinationDir.Exists())
                    {
                        destinationDir.Mkdirs();
                    }
                    Java.IO.File file = new Java.IO.File(destinationDir, fileName);
                    System.IO.File.WriteAllBytes(file.Path, bytes);
                    return true;
                }
                catch (Exception ex)
                {

                }
                return false;
            });
        }

        private bool IsWriteExternalStoragePermitted
        {
            get
            {
                // Checked against the app context, so the answer reflects the permission as
                // granted to the app at the moment of the call.
                return _Context.CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted;
            }
        }

        public bool RequestWriteExternalStorage()
        {
            try
            {
                if (IsWriteExternalStoragePermitted) return true;
                // RequestPermissions only starts the system dialog and returns at once; the user's
                // answer is delivered later to the activity's permission callback under request
                // code 0, so the check on the next line reports the state at the moment it runs.
                _Activity.RequestPermissions(new string[] { Android.Manifest.Permission.WriteExternalStorage }, 0);
                return IsWriteExternalStoragePermitted;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        private bool IsReadExternalStoragePermitted
        {
            get
            {
                return _Context.CheckSelfPermission(Android.Manifest.Permission.ReadExternalStorage) == Permission.Granted;
            }
        }

        public bool RequestReadExternalStorage()
        {
            try
            {
                if (IsReadExternalStoragePermitted) return true;
                // Uses the same request code 0 as the write request, so a callback cannot tell the
                // two apart by code alone.
                _Activity.RequestPermissions(new string[] { Android.Manifest.Permission.ReadExternalStorage }, 0);
                return IsReadExternalStoragePermitted;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public async Task<byte[]> CaptureScreenAsync()
        {
            // The window is drawn on the main thread, which owns its views.
            return await Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync<byte[]>(new System.Func<byte[]>(() => {
                //Javaによる取得
                var activity = Xamarin.Essentials.Platform.CurrentActivity;
                // With no current activity there is no window to draw, and the caller gets null.
                if (activity == null) return null;
                // DecorView is the root view of the whole window, so the capture covers everything
                // the window draws, not only the page content.
                var decorView = activity.Window.DecorView;
                Android.Graphics.Bitmap bitmap = GetBitmap(decorView);
                using (var stream = new MemoryStream())
                {
                    // Fixed JPEG quality of 50; the bitmap from GetBitmap has no alpha, so nothing
                    // is lost in the JPEG conversion beyond compression.
                    bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 50, stream);
                    return stream.ToArray();
                }
            }));
        }

        public async Task<bool> SavePictureToDisk(ImageSource source, string imageName, int quality = 60)
        {
            try
            {
                var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                var extension = System.IO.Path.GetExtension(imageName);
                if (string.IsNullOrEmpty(extension))
                {
                    // Names without extension get the JPEG extension constant, the same rule
                    // GetPictureFromDisk, DeletePictureFromDisk and RenamePictureFile apply, so
                    // "cat" and "cat" plus that extension name one file.
                    imageName += Constants.cs_extension_jpeg;
                }
                var filepath = System.IO.Path.Combine(path, imageName);
                // The stream handler alone gave no bitmap for a file source and left a 0-byte
                // file: the handler is chosen through GetHandler, as in the other methods. The
                // picture is loaded before the old file is touched, so a source that gives no
                // bitmap leaves the old picture in place.
                var handler = GetHandler(source);
                // For a source type GetHandler does not map, handler is null and this throws, so
                // the method returns false without touching any file.
                var bitmap = await handler.LoadImageAsync(source, _Context);
                if (bitmap == null) return false;
                if (System.IO.File.Exists(filepath))
                {
                    // FileMode.OpenOrCreate does not truncate, so without this delete a new JPEG
                    // shorter than the old file would keep the old file's trailing bytes.
                    System.IO.File.Delete(filepath);
                }

                using (var stream = new System.IO.FileStream(filepath, FileMode.OpenOrCreate))
                {
                    // Quality defaults to 60, lower than the 100 used by the conversion methods
                    // below.
                    await bitmap.CompressAsync(Android.Graphics.Bitmap.CompressFormat.Jpeg, quality, stream);
                }

            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns the full path only when the normalised file exists, otherwise null; nothing here
        /// catches exceptions, so an invalid name throws to the caller.
        /// </summary>
        public string GetPictureFromDisk(string imageName)
        {
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var extension = System.IO.Path.GetExtension(imageName);
            if (string.IsNullOrEmpty(extension))
            {
                imageName += Constants.cs_extension_jpeg;
            }
            var filepath = System.IO.Path.Combine(path, imageName);
            if (System.IO.File.Exists(filepath))
            {
                return filepath;
            }
            return null;
        }
        /// <summary>
        /// A missing file is ignored; exceptions from Delete are not caught and reach the caller.
        /// </summary>
        public void DeletePictureFromDisk(string imageName)
        {
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var extension = System.IO.Path.GetExtension(imageName);
            if (string.IsNullOrEmpty(extension))
            {
                imageName += Constants.cs_extension_jpeg;
            }
            var filepath = System.IO.Path.Combine(path, imageName);
            if (System.IO.File.Exists(filepath))
            {
                System.IO.File.Delete(filepath);
            }
            return;
        }
        public void RenamePictureFile(string src, string dst)
        {
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // Each name is normalised separately, so renaming "a" to "b.png" moves "a" plus the
            // JPEG extension to "b.png" without changing its contents.
            var extension = System.IO.Path.GetExtension(src);
            if (string.IsNullOrEmpty(extension))
            {
                src += Constants.cs_extension_jpeg;
            }
            var filepath = System.IO.Path.Combine(path, src);
            if (System.IO.File.Exists(filepath))
            {
                try
                {
                    extension = System.IO.Path.GetExtension(dst);
                    if (string.IsNullOrEmpty(extension))
                    {
                        dst += Constants.cs_extension_jpeg;
                    }
                    var filepathDst = System.IO.Path.Combine(path, dst);
                    // If the destination already exists, both files are kept unchanged: the
                    // source is deleted only once it has been copied.
                    if (!System.IO.File.Exists(filepathDst))
                    {
                        // Copy plus Delete instead of a move; if Copy throws, the source stays
                        // where it was.
                        System.IO.File.Copy(filepath, filepathDst);
                        System.IO.File.Delete(filepath);
                    }

                }
                catch (Exception ex)
                {

                }
                return;
            }
        }


        /// <summary>
        /// Scales to targetWidth and keeps the aspect ratio, returning [encoded JPEG bytes, target
        /// height as float]; no try block, so undecodable data, for which DecodeByteArray gives
        /// null, throws to the caller.
        /// </summary>
        public async Task<object[]> ResizeImageByWidth(byte[] imageData, float targetWidth, int quality = 100)
        {
            Bitmap result;
            int height, width;
            float ratio, targetHeight;
            byte[] bytes_after = null;
            Bitmap orgBitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            height = orgBitmap.Height;
            width = orgBitmap.Width;
            ratio = (float)width / targetWidth;
            // E.g. a 1000x401 image with targetWidth 500 gives ratio 2 and targetHeight 200.5.
            targetHeight = (float)height / ratio;
            // Sizes are truncated to int, so the example above yields a 500x200 bitmap while the
            // returned height stays 200.5; filter false scales without smoothing.
            result = Bitmap.CreateScaledBitmap(orgBitmap, (int)targetWidth, (int)targetHeight, false);
            using (var stream = new System.IO.MemoryStream())
            {
                await result.CompressAsync(Android.Graphics.Bitmap.CompressFormat.Jpeg, quality, stream);
                bytes_after = stream.ToArray();
            }
            orgBitmap.Recycle();
            result.Recycle();
            return new object[] { bytes_after, targetHeight };
        }

        /// <summary>
        /// Stretches to exactly width by height with no aspect correction, truncating fractions
        /// (99.9 becomes 99); an unmapped source type or failed load gives null.
        /// </summary>
        public async Task<byte[]> ResizeImage(ImageSource source, float width, float height, int quality = 100)
        {
            try
            {
                var handler = GetHandler(source);
                Bitmap orgBitmap = await handler.LoadImageAsync(source, _Context);

                Bitmap result = Bitmap.CreateScaledBitmap(orgBitmap, (int)width, (int)height, false);

                using (var stream = new System.IO.MemoryStream())
                {
                    await result.CompressAsync(Android.Graphics.Bitmap.CompressFormat.Jpeg, quality, stream);
                    return stream.ToArray();
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        public async Task<byte[]> ResizeImage(System.IO.Stream imageData, float width, float height, int quality = 100)
        {
            // Decodes from the stream's current position; with no try block, a failed decode
            // throws to the caller.
            Bitmap orgBitmap = BitmapFactory.DecodeStream(imageData);
            Bitmap result = Bitmap.CreateScaledBitmap(orgBitmap, (int)width, (int)height, false);
            using (var stream = new System.IO.MemoryStream())
            {
                await result.CompressAsync(Android.Graphics.Bitmap.CompressFormat.Jpeg, quality, stream);
                return stream.ToArray();
            }
        }

        public async Task<byte[]> ResizeImage(byte[] imageData, float width, float height, int quality = 100)
        {
            try
            {
                Bitmap orgBitmap = await BitmapFactory.DecodeByteArrayAsync(imageData, 0, imageData.Length);
                Bitmap result = Bitmap.CreateScaledBitmap(orgBitmap, (int)width, (int)height, false);
                using (var stream = new System.IO.MemoryStream())
                {
                    await result.CompressAsync(Android.Graphics.Bitmap.CompressFormat.Jpeg, quality, stream);
                    // Both bitmaps are recycled only after CompressAsync has written the stream,
                    // which still holds the bytes returned next; on an exception they are not
                    // recycled here.
                    orgBitmap.Recycle();
                    result.Recycle();
                    return stream.ToArray();
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        private Bitmap GetBitmap(Android.Views.View v)
        {
            // Sized from the measured size, so the view must already have been measured;
            // CreateBitmap rejects a zero width or height. Rgb565 stores no alpha.
            Bitmap bitmap = Bitmap.CreateBitmap(v.MeasuredWidth, v.MeasuredHeight, Bitmap.Config.Rgb565);
            Canvas canvas = new Canvas(bitmap);
            Drawable bgDrawable = v.Background;
            if (bgDrawable != null)
            {
                // The background is drawn first so the view's own drawing lands on top of it.
                bgDrawable.Draw(canvas);
            }
            v.Draw(canvas);
            return bitmap;
        }

        /// <summary>
        /// Flattens pixels row by row into three bytes each, R then G then B, dropping alpha: a 2x2
        /// bitmap gives 12 bytes in the RGB24 layout the three-argument RGBLuminanceSource expects.
        /// </summary>
        private byte[] GetRgbBytes(Bitmap bitmap)
        {
            var rgbBytes = new List<byte>();
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    var pixel = new Android.Graphics.Color(bitmap.GetPixel(x, y));
                    rgbBytes.AddRange(new byte[] { pixel.R, pixel.G, pixel.B });
                }
            }
            return rgbBytes.ToArray();
        }

        /// <summary>
        /// Stretches to exactly width by height like ResizeImage, but with filter true, so the
        /// scaled result is smoothed; any source type GetHandler maps is accepted.
        /// </summary>
        public async Task<byte[]> ResizeImageSourceFromStream(ImageSource source, float width, float height, int quality = 100)
        {
            try
            {
                var handler = GetHandler(source);
                Bitmap orgBitmap = await handler.LoadImageAsync(source, _Context);
                // default for byte[] is null, the same result as a failure.
                if (orgBitmap == null) return default;
                Bitmap result = Bitmap.CreateScaledBitmap(orgBitmap, (int)width, (int)height, true);
                using (var stream = new System.IO.MemoryStream())
                {
                    await result.CompressAsync(Android.Graphics.Bitmap.CompressFormat.Jpeg, quality, stream);
                    return stream.ToArray();
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Re-encodes any mapped image source as JPEG; the using block disposes the loaded bitmap,
        /// and a null bitmap or unmapped source ends in the catch with null.
        /// </summary>
        public async Task<byte[]> ImageToByteArray(ImageSource source, int quality = 100)
        {
            try
            {
                var handler = GetHandler(source);
                using (var stream = new System.IO.MemoryStream())
                {
                    using (var bitmap = await handler.LoadImageAsync(source, _Context))
                    {
                        await bitmap.CompressAsync(Android.Graphics.Bitmap.CompressFormat.Jpeg, quality, stream);
                        return stream.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        public async Task<string> ImageToBase64String(ImageSource source, int quality = 100)
        {
            try
            {
                using (var stream = new System.IO.MemoryStream())
                {
                    var handler = GetHandler(source);
                    using (var bitmap = await handler.LoadImageAsync(source, _Context))
                    {
                        await bitmap.CompressAsync(Android.Graphics.Bitmap.CompressFormat.Jpeg, quality, stream);
                        var bytes = stream.ToArray();
                        // Same JPEG bytes as ImageToByteArray, returned as a Base64 string.
                        return Convert.ToBase64String(bytes);
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Chooses the Xamarin.Forms handler by source type: URI, file or stream. Any other
        /// ImageSource type gives null, and callers then fail inside their own try blocks.
        /// </summary>
        IImageSourceHandler GetHandler(ImageSource source)
        {
            IImageSourceHandler returnValue = null;
            if (source is UriImageSource)
            {
                returnValue = new ImageLoaderSourceHandler();
            }
            else if (source is FileImageSource)
            {
                returnValue = new FileImageSourceHandler();
            }
            else if (source is StreamImageSource)
            {
                returnValue = new StreamImagesourceHandler();
            }
            return returnValue;
        }

        /// <summary>
        /// Produces a width by height JPEG filled with one colour, e.g. 100x50; Rgb565 drops alpha
        /// and reduces the colour to 5, 6 and 5 bits per channel before encoding.
        /// </summary>
        public async Task<byte[]> BlankImage(Xamarin.Forms.Color color, float width, float height, int quality = 100)
        {
            Bitmap result = Bitmap.CreateBitmap((int) width, (int) height, Bitmap.Config.Rgb565);
            Canvas canvas = new Canvas(result);
            canvas.DrawPaint(new Android.Graphics.Paint { Color = color.ToAndroid() });
            using (MemoryStream stream = new System.IO.MemoryStream())
            {
                await result.CompressAsync(Android.Graphics.Bitmap.CompressFormat.Jpeg, quality, stream);
                return stream.ToArray();
            }
        }

        public async Task<BinaryBitmap> GetBinaryBitmap(byte[] image)
        {
            try
            {
                if (image == null || image.Length == 0) return null;
                // Decoding and the per-pixel loop run on a pool thread; ConfigureAwait(false) lets
                // the method resume without returning to the caller's context.
                return await Task.Run(() =>
                {
                    try
                    {
                        var bitmap = BitmapFactory.DecodeByteArray(image, 0, image.Length);
                        var pixels = GetRgbBytes(bitmap);
                        // HybridBinarizer thresholds the luminance in local blocks, giving the
                        // black-and-white matrix ZXing readers decode from.
                        var source = new RGBLuminanceSource(pixels, bitmap.Width, bitmap.Height);
                        var binarizer = new HybridBinarizer(source);
                        return new BinaryBitmap(binarizer);
                    }
                    catch (Exception ex)
                    {
                        return null;
                    }
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        public async Task<BinaryBitmap> GetBinaryBitmapX(byte[] image)
        {
            // Null or empty input returns null before any thread is started.
            if (image == null || image.Length == 0) return null;
            try
            {
                return await Task.Run(() =>
                {
                    try
                    {
                        var bitmap = BitmapFactory.DecodeByteArray(image, 0, image.Length);
                        var width = bitmap.Width;
                        var height = bitmap.Height;
                        // One int per pixel, read row by row with stride equal to width: a 100x50
                        // bitmap gives 5000 ints and then 20000 bytes.
                        var pixelArr = new int[width * height];
                        bitmap.GetPixels(pixelArr, 0, width, 0, 0, width, height);

                        var pixels = new byte[pixelArr.Length * 4];
                        // Copies the ints' raw bytes in memory order, avoiding a per-pixel
                        // GetPixel call as in GetRgbBytes.
                        System.Buffer.BlockCopy(pixelArr, 0, pixels, 0, pixels.Length);
                        // The 3-argument source reads RGB24, so a barcode was not found: the bytes
                        // of little-endian ARGB ints are B, G, R, A.
                        var source = new RGBLuminanceSource(pixels, width, height, RGBLuminanceSource.BitmapFormat.BGRA32);
                        var binarizer = new HybridBinarizer(source);
                        return new BinaryBitmap(binarizer);
                    }
                    catch
                    {
                        return null;
                    }

                }).ConfigureAwait(false);
            }
            catch (Exception e)
            {
            }
            return null;
        }

        /// <summary>
        /// Crops a rectangle given in preview coordinates out of the full-size image and returns it
        /// as JPEG (quality 50 by default); there is no try block, so failures reach the caller.
        /// </summary>
        public async Task<byte[]> GetRegionOfInterest(byte[] data, double X, double Y, double W, double H, Xamarin.Forms.Size preview, int quality = 50)
        {
            Bitmap myBitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);
            // Integer width divided by a double gives a double ratio, e.g. a 1920-pixel image and
            // a 480-wide preview give 4, so X = 10 maps to pixel 40.
            double widthRate = myBitmap.Width / preview.Width;
            double heightRate = myBitmap.Height / preview.Height;
            int XPixel = (int)(X * widthRate);
            int YPixel = (int)(Y * heightRate);
            int WPixel = (int)(W * widthRate);
            int HPixel = (int)(H * heightRate);
            // CreateBitmap throws when the scaled rectangle reaches outside the image or has zero
            // width or height.
            Bitmap regionBitmap = Bitmap.CreateBitmap(myBitmap, XPixel, YPixel, WPixel, HPixel);
            using (MemoryStream stream = new System.IO.MemoryStream())
            {
                await regionBitmap.CompressAsync(Android.Graphics.Bitmap.CompressFormat.Jpeg, quality, stream);
                return stream.ToArray();
            }
        }
    }
}
