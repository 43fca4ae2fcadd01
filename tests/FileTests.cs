/*
 * Tests the file, picture and image helpers behind IFileIO on a simulated phone whose folders sit
 * under phone.Device.StorageFolder. The folder tests save through one FILE_FOLDER value or path,
 * then list, read and delete through others, which pins down which names share a directory. The
 * image tests build pictures with SkiaSharp and pass them in as bytes, streams or ImageSource
 * values. Results are read back through Decode, which also requires JPEG output, and colours are
 * compared with AssertNear because JPEG shifts them slightly. The failure cases check, method by
 * method, whether a call throws a Java exception, returns null or returns false.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ca.evreVex;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xml;
using Xunit;
using ZXing;
using ZXing.QrCode;

namespace Tests
{
    public class FileTests
    {
        // Each test's phone is a new device; the global instance would keep the first one's context.
        static IFileIO Files => DependencyService.Get<IFileIO>(DependencyFetchTarget.NewInstance);

        /// <summary>
        /// Mirrors Android's primary external download folder inside the device's storage folder,
        /// so tests can look at downloaded files directly on disk.
        /// </summary>
        static string Downloads(Phone phone) => Path.Combine(phone.Device.StorageFolder, "storage", "emulated", "0", "Download");

        /// <summary>
        /// Quality 100 keeps the colour loss within AssertNear's tolerance.
        /// </summary>
        static byte[] Encode(SKBitmap bitmap, SKEncodedImageFormat format = SKEncodedImageFormat.Jpeg)
            => bitmap.Encode(format, 100).ToArray();

        static byte[] Picture(int width, int height, SKColor color)
        {
            var bitmap = new SKBitmap(width, height);
            bitmap.Erase(color);
            return Encode(bitmap);
        }

        static SKBitmap Decode(byte[] jpeg)
        {
            // 0xFF 0xD8 is the JPEG start-of-image marker, so every result decoded here must be a
            // JPEG, even when the input was a PNG.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
            return SKBitmap.Decode(jpeg);
        }

        /// <summary>
        /// Each channel may differ by at most 7, because a JPEG round trip shifts solid colours a
        /// little. The failure message shows the colour actually found.
        /// </summary>
        static void AssertNear(SKColor expected, SKColor actual)
            => Assert.True(Math.Abs(expected.Red - actual.Red) < 8 && Math.Abs(expected.Green - actual.Green) < 8 && Math.Abs(expected.Blue - actual.Blue) < 8, actual.ToString());

        [Fact]
        public async Task FilesAreSavedListedReadAndDeletedByFolder()
        {
            using var phone = new Phone();
            var files = Files;

            var saved = await files.SaveFile(FILE_FOLDER.FILE_INTERNAL, "a.txt", new byte[] { 1, 2, 3 });
            // The 20 ms pause gives the two files different write times; the listing below expects
            // a.txt before b.bin.
            Thread.Sleep(20);
            await files.SaveFile(FILE_FOLDER.FILE_EXTERNAL, "b.bin", new byte[] { 4 });

            // FileFolder is the enum's int value, the extension keeps its dot, and FullFileName is
            // expected to be null.
            Assert.Equal(("a.txt", (int)FILE_FOLDER.FILE_INTERNAL, ".txt", 3L, null), (saved.FileName, saved.FileFolder, saved.FileExtension, saved.FileSize, saved.FullFileName));
            // Listing FILE_INTERNAL shows the file saved under FILE_EXTERNAL, and FILE_EXTERNAL
            // finds a.txt. Both names therefore map to phone.Device.FilesFolder, the path read
            // directly on the next line.
            Assert.Equal(new[] { "a.txt", "b.bin" }, (await files.GetFilesInfo(FILE_FOLDER.FILE_INTERNAL)).Select(f => f.FileName));
            Assert.Equal(new byte[] { 1, 2, 3 }, await files.ReadFile(FILE_FOLDER.FILE_EXTERNAL, "a.txt"));
            Assert.Equal(new byte[] { 1, 2, 3 }, await files.ReadFile(Path.Combine(phone.Device.FilesFolder, "a.txt")));
            Assert.True(await files.DeleteFile(FILE_FOLDER.FILE_EXTERNAL, "a.txt"));
            Assert.Null(await files.ReadFile(FILE_FOLDER.FILE_EXTERNAL, "a.txt"));
            // Deleting a file that no longer exists still returns true.
            Assert.True(await files.DeleteFile(FILE_FOLDER.FILE_EXTERNAL, "a.txt"));
        }

        [Fact]
        public async Task ReadAndDeleteTakeTheFolderTheFileWasSavedIn()
        {
            using var phone = new Phone();
            var files = Files;

            await files.SaveFile(FILE_FOLDER.FILE_DOWNLOAD, "d.txt", new byte[] { 7 });
            await files.SaveFile(FILE_FOLDER.FILE_CACHE, "c.txt", new byte[] { 8 });
            await files.SaveFile(FILE_FOLDER.FILE_INTERNAL, "i.txt", new byte[] { 9 });

            // FILE_DOWNLOAD writes to the Downloads path on disk, while cache and internal are
            // separate folders, so d.txt is not found under FILE_INTERNAL.
            Assert.True(File.Exists(Path.Combine(Downloads(phone), "d.txt")));
            Assert.Equal(new byte[] { 7 }, await files.ReadFile(FILE_FOLDER.FILE_DOWNLOAD, "d.txt"));
            Assert.Equal(new byte[] { 8 }, await files.ReadFile(FILE_FOLDER.FILE_CACHE, "c.txt"));
            Assert.Equal(new byte[] { 9 }, await files.ReadFile(FILE_FOLDER.FILE_INTERNAL, "i.txt"));
            Assert.Null(await files.ReadFile(FILE_FOLDER.FILE_INTERNAL, "d.txt"));
            Assert.True(await files.DeleteFile(FILE_FOLDER.FILE_CACHE, "c.txt"));
            Assert.True(await files.DeleteFile(FILE_FOLDER.FILE_INTERNAL, "i.txt"));
            // After c.txt is deleted, the cache folder lists nothing.
            Assert.Empty(await files.GetFilesInfo(FILE_FOLDER.FILE_CACHE));
            Assert.Null(await files.ReadFile(FILE_FOLDER.FILE_INTERNAL, "i.txt"));
            Assert.True(await files.DeleteFile(FILE_FOLDER.FILE_DOWNLOAD, "d.txt"));
            Assert.False(File.Exists(Path.Combine(Downloads(phone), "d.txt")));
        }

        [Fact]
        public async Task TheWildcardReachesSubfoldersAndAMissingFolderListsNothing()
        {
            using var phone = new Phone();
            var files = Files;
            // Nothing has been saved to the download folder yet, and listing it must give an empty
            // result rather than fail.
            Assert.Empty(await files.GetFilesInfo(FILE_FOLDER.FILE_DOWNLOAD));

            await files.SaveFile(FILE_FOLDER.FILE_INTERNAL, "a.txt", new byte[1]);
            await files.SaveFile(FILE_FOLDER.FILE_INTERNAL, "b.bin", new byte[1]);
            // A folder given as a string starting with / is placed under phone.Device.FilesFolder,
            // as the FilePath check below shows.
            await files.SaveFile("/img", "c.txt", new byte[1]);

            // The pattern also reaches subfolders: c.txt in img is listed after a.txt, and b.bin
            // is left out.
            var listed = await files.GetFilesInfo(FILE_FOLDER.FILE_INTERNAL, "*.txt");
            Assert.Equal(new[] { "a.txt", "c.txt" }, listed.Select(f => f.FileName));
            Assert.Equal(Path.Combine(phone.Device.FilesFolder, "img"), listed[1].FilePath);
        }

        [Fact]
        public async Task FilesByPathAreWrittenWhereTheyAreNamed()
        {
            using var phone = new Phone();
            var files = Files;
            string disk = Path.Combine(phone.Device.StorageFolder, "elsewhere", "deep");

            // /img/x is created under FilesFolder together with its missing parent folders.
            // SaveFileToDisk takes disk as an absolute path and creates elsewhere/deep.
            Assert.True(await files.SaveFile("/img/x", "a.txt", new byte[] { 1 }));
            Assert.True(await files.SaveFileToDisk(disk, "b.txt", new byte[] { 2 }));
            // c.txt is written straight into the Downloads folder, so ReadDownloadedFile is tested
            // apart from the save methods; a missing name gives null.
            Directory.CreateDirectory(Downloads(phone));
            File.WriteAllBytes(Path.Combine(Downloads(phone), "c.txt"), new byte[] { 3 });

            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(phone.Device.FilesFolder, "img", "x", "a.txt")));
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(disk, "b.txt")));
            Assert.Equal(new byte[] { 3 }, files.ReadDownloadedFile("c.txt"));
            Assert.Null(files.ReadDownloadedFile("none.txt"));
            // The database path is the name joined to FilesFolder.
            Assert.Equal(Path.Combine(phone.Device.FilesFolder, "app.db"), files.GetDatabasePath("app.db"));
        }

        [Fact]
        public async Task PicturesAreSavedFoundRenamedAndDeletedUnderTheirJpegName()
        {
            using var phone = new Phone();
            var files = Files;
            byte[] jpeg = Picture(40, 30, SKColors.Green);
            string source = Path.Combine(phone.Device.StorageFolder, "source.png");
            // The same green picture is written as a PNG, so saving from a file must convert it;
            // every saved picture is read back as a JPEG through Decode.
            File.WriteAllBytes(source, Encode(SKBitmap.Decode(jpeg), SKEncodedImageFormat.Png));

            Assert.True(await files.SavePictureToDisk(ImageSource.FromStream(() => new MemoryStream(jpeg)), "pic"));
            Assert.True(await files.SavePictureToDisk(ImageSource.FromFile(source), "file"));
            // GetPictureFromDisk gives the saved path: the name plus Constants.cs_extension_jpeg,
            // under FilesFolder.
            string saved = files.GetPictureFromDisk("pic");
            files.RenamePictureFile("file", "moved");

            Assert.Equal(Path.Combine(phone.Device.FilesFolder, "pic" + Constants.cs_extension_jpeg), saved);
            Assert.Equal((40, 30), (Decode(File.ReadAllBytes(saved)).Width, Decode(File.ReadAllBytes(saved)).Height));
            // After the rename the old name is gone, and the picture is found under the new one.
            Assert.Null(files.GetPictureFromDisk("file"));
            AssertNear(SKColors.Green, Decode(File.ReadAllBytes(files.GetPictureFromDisk("moved"))).GetPixel(20, 15));
            files.DeletePictureFromDisk("pic");
            Assert.Null(files.GetPictureFromDisk("pic"));
            // Saving from a file that does not exist returns false and leaves the existing picture
            // named moved unchanged.
            Assert.False(await files.SavePictureToDisk(ImageSource.FromFile(Path.Combine(phone.Device.StorageFolder, "none.png")), "moved"));
            AssertNear(SKColors.Green, Decode(File.ReadAllBytes(files.GetPictureFromDisk("moved"))).GetPixel(20, 15));
        }

        [Fact]
        public async Task RenamingOntoAnExistingPictureKeepsBothPictures()
        {
            using var phone = new Phone();
            var files = Files;
            await files.SavePictureToDisk(ImageSource.FromStream(() => new MemoryStream(Picture(4, 4, SKColors.Red))), "a.jpg");
            await files.SavePictureToDisk(ImageSource.FromStream(() => new MemoryStream(Picture(8, 8, SKColors.Blue))), "b.jpg");

            // The target name is already taken. Both pictures must keep their widths of 4 and 8,
            // so the rename neither overwrites b.jpg nor removes a.jpg.
            files.RenamePictureFile("a.jpg", "b.jpg");

            Assert.Equal(4, Decode(File.ReadAllBytes(files.GetPictureFromDisk("a.jpg"))).Width);
            Assert.Equal(8, Decode(File.ReadAllBytes(files.GetPictureFromDisk("b.jpg"))).Width);
        }

        [Fact]
        public async Task ImagesAreResizedAndEncodedAsJpeg()
        {
            using var phone = new Phone();
            var files = Files;
            byte[] jpeg = Picture(1200, 800, SKColors.Blue);
            string path = Path.Combine(phone.Device.StorageFolder, "big.jpg");
            File.WriteAllBytes(path, jpeg);

            // ResizeImageByWidth keeps the aspect ratio and returns the bytes along with the new
            // height. Here 800 × 300 / 1200 = 200, stored as a float in the second element.
            var byWidth = await files.ResizeImageByWidth(jpeg, 300);
            // The other overloads take both sizes and ignore the aspect ratio, so 1200 × 800
            // becomes exactly 50 × 70, 30 × 20 and so on, whatever the source type.
            var fromSource = await files.ResizeImage(ImageSource.FromFile(path), 50, 70);
            var fromUri = await files.ResizeImage(new UriImageSource { Uri = new Uri(path) }, 30, 20);
            var fromStream = await files.ResizeImage(new MemoryStream(jpeg), 64, 64);
            var fromBytes = await files.ResizeImage(jpeg, 10, 90);
            var fromStreamSource = await files.ResizeImageSourceFromStream(ImageSource.FromStream(() => new MemoryStream(jpeg)), 120, 80);

            var resized = Decode((byte[])byWidth[0]);
            Assert.Equal((300, 200, 200f), (resized.Width, resized.Height, (float)byWidth[1]));
            AssertNear(SKColors.Blue, resized.GetPixel(150, 100));
            foreach (var (bytes, w, h) in new[] { (fromSource, 50, 70), (fromUri, 30, 20), (fromStream, 64, 64), (fromBytes, 10, 90), (fromStreamSource, 120, 80) })
                Assert.Equal((w, h), (Decode(bytes).Width, Decode(bytes).Height));
            // Converting without resizing keeps the original 1200 × 800.
            Assert.Equal(1200, Decode(await files.ImageToByteArray(ImageSource.FromFile(path))).Width);
            Assert.Equal(800, Decode(Convert.FromBase64String(await files.ImageToBase64String(ImageSource.FromFile(path)))).Height);
        }

        [Fact]
        public async Task ZeroSizesAndUnknownSourcesFailAsEachMethodHandlesThem()
        {
            using var phone = new Phone();
            var files = Files;
            byte[] jpeg = Picture(100, 1, SKColors.Blue);

            // Scaling a 100 × 1 picture to width 50 needs a height of 1 × 50 / 100, which is under
            // one pixel, and the call is expected to throw Java's IllegalArgumentException.
            await Assert.ThrowsAsync<Java.Lang.IllegalArgumentException>(() => files.ResizeImageByWidth(jpeg, 50));
            // A zero width throws from the stream overload but gives null from the byte overload.
            // A font source and an unreachable URI also give null.
            await Assert.ThrowsAsync<Java.Lang.IllegalArgumentException>(() => files.ResizeImage(new MemoryStream(jpeg), 0, 10));
            Assert.Null(await files.ResizeImage(jpeg, 0, 10));
            Assert.Null(await files.ResizeImage(new FontImageSource(), 10, 10));
            Assert.Null(await files.ImageToByteArray(new UriImageSource { Uri = new Uri("http://example.invalid/a.png") }));
        }

        [Fact]
        public async Task BlankImageIsFilledWithTheColour()
        {
            using var phone = new Phone();

            // BlankImage returns a JPEG of the given size filled with the colour.
            var blank = Decode(await Files.BlankImage(Color.Red, 10, 10));

            Assert.Equal((10, 10), (blank.Width, blank.Height));
            AssertNear(SKColors.Red, blank.GetPixel(5, 5));
        }

        [Fact]
        public async Task RegionOfInterestIsCroppedAtThePreviewScale()
        {
            using var phone = new Phone();
            // A 400 × 200 picture, red on the left half and blue on the right half.
            var bitmap = new SKBitmap(400, 200);
            bitmap.Erase(SKColors.Red);
            using (var canvas = new SKCanvas(bitmap))
                canvas.DrawRect(200, 0, 200, 200, new SKPaint { Color = SKColors.Blue });
            byte[] jpeg = Encode(bitmap);

            // The region is given in a 200 × 100 preview, half the picture's size, so it is
            // doubled. x 100, y 10 and size 50 × 25 become x 200, y 20 and size 100 × 50, which
            // lies wholly in the blue half, and the result has that pixel size.
            var roi = Decode(await Files.GetRegionOfInterest(jpeg, 100, 10, 50, 25, new Size(200, 100)));

            Assert.Equal((100, 50), (roi.Width, roi.Height));
            AssertNear(SKColors.Blue, roi.GetPixel(50, 25));
            // Scaled the same way, x 150 and width 60 become 300 and 120, ending at 420, past the
            // 400-pixel width, so Java's IllegalArgumentException is expected.
            await Assert.ThrowsAsync<Java.Lang.IllegalArgumentException>(() => Files.GetRegionOfInterest(jpeg, 150, 0, 60, 10, new Size(200, 100)));
        }

        [Fact]
        public async Task ScreenCaptureIsAJpegOfTheWindow()
        {
            using var phone = new Phone();

            var screen = Decode(await Files.CaptureScreenAsync());

            // The capture has the display's full size, and the left edge halfway down is expected
            // to be white.
            Assert.Equal((phone.Device.DisplayWidth, phone.Device.DisplayHeight), (screen.Width, screen.Height));
            AssertNear(SKColors.White, screen.GetPixel(10, screen.Height / 2));
        }

        [Fact]
        public async Task QrCodePictureDecodesFromBothBinaryBitmaps()
        {
            using var phone = new Phone();
            // The BitMatrix indexer takes x first, so the loop paints the code the right way
            // round. Saving as PNG keeps the black and white modules exact.
            var matrix = new QRCodeWriter().encode("landenex", BarcodeFormat.QR_CODE, 240, 240);
            var bitmap = new SKBitmap(240, 240);
            for (int y = 0; y < 240; y++)
                for (int x = 0; x < 240; x++)
                    bitmap.SetPixel(x, y, matrix[x, y] ? SKColors.Black : SKColors.White);
            byte[] png = Encode(bitmap, SKEncodedImageFormat.Png);

            // Both methods must turn the same PNG into a BinaryBitmap that ZXing's QR reader
            // decodes to the encoded text.
            Assert.Equal("landenex", new QRCodeReader().decode(await Files.GetBinaryBitmap(png)).Text);
            Assert.Equal("landenex", new QRCodeReader().decode(await Files.GetBinaryBitmapX(png)).Text);
            // Empty, null or undecodable bytes all give null rather than throw.
            Assert.Null(await Files.GetBinaryBitmap(new byte[0]));
            Assert.Null(await Files.GetBinaryBitmapX(null));
            Assert.Null(await Files.GetBinaryBitmap(new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public void StoragePermissionsAreAskedForWhenNotGranted()
        {
            using var phone = new Phone();
            phone.Device.GrantedPermissions.Add(Android.Manifest.Permission.WriteExternalStorage);
            var files = Files;

            // With write access granted the request returns true. Read access is missing, so that
            // call returns false and raises one permission request naming only
            // READ_EXTERNAL_STORAGE.
            Assert.True(files.RequestWriteExternalStorage());
            Assert.False(files.RequestReadExternalStorage());

            var request = Assert.Single(phone.Device.RequestedPermissions);
            Assert.Equal(new[] { Android.Manifest.Permission.ReadExternalStorage }, request.Permissions);
        }
    }
}
