// Stands in for Plugin.Media (Xam.Plugin.Media): the headless phone's camera and gallery give a small blank picture.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full, Custom, MaxWidthHeight }
    public enum CameraDevice { Rear, Front }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CompressionQuality { get; set; } = 100;
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CompressionQuality { get; set; } = 100;
        public CameraDevice DefaultCamera { get; set; }
    }

    public sealed class MediaFile : IDisposable
    {
        readonly Func<Stream> streamGetter;
        bool isDisposed;
        public MediaFile(string path, Func<Stream> streamGetter, string albumPath = null) { Path = path; AlbumPath = albumPath; this.streamGetter = streamGetter; }
        public string Path { get; }
        public string AlbumPath { get; }
        public Stream GetStream() => isDisposed ? throw new ObjectDisposedException(null) : streamGetter();
        public void Dispose() => isDisposed = true;
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static bool IsSupported => true;
        public static IMedia Current { get; } = new MediaImplementation();
    }

    sealed class MediaImplementation : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        /// <summary>
        /// The token is ignored and a picture always comes back, whereas the real plugin returns
        /// null when the user cancels.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            var folder = Path.Combine(Path.GetTempPath(), "ZALTALIA", "Pictures", options.Directory ?? string.Empty);
            return Task.FromResult(Save(folder, options.Name ?? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg", options.PhotoSize));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default) =>
            Task.FromResult(Save(Path.Combine(Path.GetTempPath(), "ZALTALIA", "Gallery"), "IMG_" + Guid.NewGuid().ToString("N") + ".jpg", options?.PhotoSize ?? PhotoSize.Full));

        static MediaFile Save(string folder, string name, PhotoSize size)
        {
            // Small gives a 32×24 picture, Medium 64×48 and every other size 128×96. The real
            // plugin instead scales the actual photo.
            var scale = size == PhotoSize.Small ? 1 : size == PhotoSize.Medium ? 2 : 4;
            var bytes = SignaturePad.Forms.PngImage.Encode(32 * scale, 24 * scale, (x, y) => 0xFFFFFFFFu);
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            File.WriteAllBytes(path, bytes);
            return new MediaFile(path, () => new MemoryStream(bytes, false), path);
        }
    }
}
