// Stand-in for Xam.Plugin.Media: the gallery and the camera give the image file the Device program or a test sets
// (CrossMedia.GalleryPhotoPath / CameraPhotoPath); null means the user cancelled.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice
    {
        Rear,
        Front
    }

    public class StoreCameraMediaOptions
    {
        public CameraDevice DefaultCamera { get; set; }
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool AllowCropping { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }

        public string Path { get; }

        /// <summary>The image as stored; the stand-in files need no rotation.</summary>
        public Stream GetStreamWithImageRotatedForExternalStorage() => File.OpenRead(Path);

        public void Dispose() { }
    }

    public interface IMedia
    {
        Task<MediaFile> PickPhotoAsync();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();

        /// <summary>The photo the user picks in the gallery; null when they cancel.</summary>
        public static string GalleryPhotoPath { get; set; }

        /// <summary>The photo the user takes with the camera; null when they cancel.</summary>
        public static string CameraPhotoPath { get; set; }
    }

    class MediaImplementation : IMedia
    {
        public Task<MediaFile> PickPhotoAsync()
            => Task.FromResult(CrossMedia.GalleryPhotoPath == null ? null : new MediaFile(CrossMedia.GalleryPhotoPath));

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            => Task.FromResult(CrossMedia.CameraPhotoPath == null ? null : new MediaFile(CrossMedia.CameraPhotoPath));
    }
}
