/*
 * Declares the platform file contract that the shared code calls. FILE_FOLDER names the storage
 * areas, FileElement describes one file found or saved there, and IFileIO lists the file, image
 * and barcode operations a platform implements. Most calls return a Task. Quality defaults differ
 * by method: 100 for conversions and resizing, 60 for saving a picture, 50 for a region of
 * interest.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZXing;

namespace Xamarin.Forms.Xml
{
    /// <summary>The folders the platform's file service reads and writes.</summary>
    public enum FILE_FOLDER
    {
        FILE_INTERNAL,
        FILE_EXTERNAL,
        FILE_DOWNLOAD,
        FILE_CACHE,
    }

    /// <summary>A file in one of the FILE_FOLDER folders; FileFolder holds the folder's value.</summary>
    public class FileElement
    {
        public string FullFileName { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public int FileFolder { get; set; }
        public string FileExtension { get; set; }
        public DateTime CreationTime { get; set; }
        public long FileSize { get; set; }
    }

    /// <summary>Files, pictures, images and barcode bitmaps on the device.</summary>
    public interface IFileIO
    {
        string GetDatabasePath(string filename);
        byte[] ReadDownloadedFile(string fileName);
        Task<List<FileElement>> GetFilesInfo(FILE_FOLDER folder, string wildcard = "*.*");
        /// <summary>
        /// Saving by folder returns the stored file's FileElement, while the path overload below
        /// reports only success as a bool.
        /// </summary>
        Task<FileElement> SaveFile(FILE_FOLDER folder, string fileName, byte[] bytes);
        /// <summary>
        /// ReadFile takes either a full file name or a folder plus a name.
        /// </summary>
        Task<byte[]> ReadFile(string fullFilename);
        Task<byte[]> ReadFile(FILE_FOLDER folder, string fileName);
        Task<bool> DeleteFile(FILE_FOLDER folder, string fileName);
        Task<bool> SaveFile(string path, string fileName, byte[] bytes);
        Task<bool> SaveFileToDisk(string path, string fileName, byte[] bytes);
        /// <summary>
        /// These return a bool at once, unlike the Task-based file calls.
        /// </summary>
        bool RequestWriteExternalStorage();
        bool RequestReadExternalStorage();
        Task<byte[]> CaptureScreenAsync();
        Task<bool> SavePictureToDisk(ImageSource source, string imageName, int quality = 60);
        string GetPictureFromDisk(string imageName);
        void DeletePictureFromDisk(string imageName);
        void RenamePictureFile(string src, string dst);
        Task<object[]> ResizeImageByWidth(byte[] imageData, float targetWidth, int quality = 100);
        Task<byte[]> ResizeImage(ImageSource source, float width, float height, int quality = 100);
        Task<byte[]> ResizeImage(System.IO.Stream imageData, float width, float height, int quality = 100);
        Task<byte[]> ResizeImage(byte[] imageData, float width, float height, int quality = 100);
        Task<byte[]> ResizeImageSourceFromStream(ImageSource source, float width, float height, int quality = 100);
        Task<byte[]> ImageToByteArray(ImageSource source, int quality = 100);
        Task<string> ImageToBase64String(ImageSource source, int quality = 100);
        Task<byte[]> BlankImage(Color color, float width, float height, int quality = 100);
        /// <summary>
        /// Both return a ZXing BinaryBitmap, the input that ZXing readers decode barcodes from.
        /// </summary>
        Task<BinaryBitmap> GetBinaryBitmap(byte[] image);
        Task<BinaryBitmap> GetBinaryBitmapX(byte[] image);
        /// <summary>
        /// Takes the area as X, Y, W and H together with the preview size; its default quality of
        /// 50 is the lowest of the image calls.
        /// </summary>
        Task<byte[]> GetRegionOfInterest(byte[] data, double X, double Y, double W, double H, Size preview, int quality = 50);
    }
}
