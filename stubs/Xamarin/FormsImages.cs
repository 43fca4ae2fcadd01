// Stand-in for the Android platform part of Xamarin.Forms: the image-source handlers that load a
// Forms ImageSource as an Android bitmap, and the colour conversion to Android.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Bitmap = global::Android.Graphics.Bitmap;
using BitmapFactory = global::Android.Graphics.BitmapFactory;

namespace Xamarin.Forms.Platform.Android
{
    public interface IImageSourceHandler : IRegisterable
    {
        Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default);
    }

    /// <summary>Decodes the stream of a StreamImageSource; null for any other source.</summary>
    public sealed class StreamImagesourceHandler : IImageSourceHandler
    {
        public async Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default)
        {
            if (imagesource is StreamImageSource streamsource && streamsource.Stream != null)
                using (Stream stream = await ((IStreamImageSource)streamsource).GetStreamAsync(cancelationToken).ConfigureAwait(false))
                    if (stream != null)
                        return await BitmapFactory.DecodeStreamAsync(stream).ConfigureAwait(false);
            return null;
        }
    }

    /// <summary>Decodes the file a FileImageSource names; null when there is no such file.</summary>
    public sealed class FileImageSourceHandler : IImageSourceHandler
    {
        public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default)
        {
            string file = (imagesource as FileImageSource)?.File;
            return file == null ? Task.FromResult<Bitmap>(null) : BitmapFactory.DecodeFileAsync(file);
        }
    }

    /// <summary>Decodes what a UriImageSource points at: file: URIs only, as the device has no network.</summary>
    public sealed class ImageLoaderSourceHandler : IImageSourceHandler
    {
        public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default)
        {
            var uri = (imagesource as UriImageSource)?.Uri;
            return uri == null || !uri.IsFile ? Task.FromResult<Bitmap>(null) : BitmapFactory.DecodeFileAsync(uri.LocalPath);
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
            => new global::Android.Graphics.Color((byte)(byte.MaxValue * self.R), (byte)(byte.MaxValue * self.G), (byte)(byte.MaxValue * self.B), (byte)(byte.MaxValue * self.A));
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The app's isolated storage (where Forms caches images): a folder of the app's files folder.</summary>
    sealed class IsolatedStore : Xamarin.Forms.Internals.IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(StandIn.Device.Current.FilesFolder, ".isolated-storage", path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
