// Stand-in for Xamarin.Essentials Browser, Email and MediaPicker: pages opened and mails composed are recorded for the
// Device program to show; the gallery photo is the file the Device program or a test sets (null: user cancelled).
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static List<string> Opened { get; } = new List<string>();

        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            lock (Opened)
                Opened.Add(uri);
            return Task.CompletedTask;
        }
    }

    public enum EmailBodyFormat
    {
        PlainText,
        Html
    }

    public class EmailMessage
    {
        public List<string> To { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public EmailBodyFormat BodyFormat { get; set; }
    }

    public static class Email
    {
        public static List<EmailMessage> Composed { get; } = new List<EmailMessage>();

        public static Task ComposeAsync(EmailMessage message)
        {
            lock (Composed)
                Composed.Add(message);
            return Task.CompletedTask;
        }
    }

    public class FileResult
    {
        public FileResult(string fullPath) { FullPath = fullPath; }

        public string FullPath { get; }
    }

    public static class MediaPicker
    {
        /// <summary>The photo the user picks in the gallery; null when they cancel.</summary>
        public static string GalleryPhotoPath { get; set; }

        public static Task<FileResult> PickPhotoAsync()
            => Task.FromResult(GalleryPhotoPath == null ? null : new FileResult(GalleryPhotoPath));
    }
}
