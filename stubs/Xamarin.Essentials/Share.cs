// Stand-in for Xamarin.Essentials Share: the files handed to the share sheet are recorded for the Device program to show.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareFile
    {
        public ShareFile(string fullPath) { FullPath = fullPath; }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static List<ShareFileRequest> Requests { get; } = new List<ShareFileRequest>();

        public static Task RequestAsync(ShareFileRequest request)
        {
            lock (Requests)
                Requests.Add(request);
            return Task.CompletedTask;
        }
    }
}
