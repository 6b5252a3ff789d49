// Stand-in for Xamarin.Essentials DeviceInfo, VersionTracking, Connectivity, ColorExtensions and the Android-side
// Platform hooks: they give this machine's values; the network state is settable by the Device program or a test.
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public readonly struct DeviceIdiom
    {
        readonly string _idiom;

        DeviceIdiom(string idiom) { _idiom = idiom; }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public override string ToString() => _idiom;
    }

    public static class DeviceInfo
    {
        public static string Model => Environment.MachineName;

        public static string VersionString => Environment.OSVersion.Version.ToString();

        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => (Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0)).ToString();
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public static class ColorExtensions
    {
        public static int ToInt(this System.Drawing.Color color) => color.ToArgb();
    }

    /// <summary>Android hands Essentials its activity and permission results; nothing here waits on them.</summary>
    public static class Platform
    {
        public static void Init(object activity, object bundle) { }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, object grantResults) { }
    }
}
