// Stand-in for the smaller Android namespaces of Mono.Android the Droid code uses: Android (Manifest, the framework
// Resource ids), Android.Net, .Media, .Util, .Views, .Widget, .Text, .Locations, .Provider and .Runtime.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;

namespace Android
{
    public class Manifest
    {
        public static class Permission
        {
            public const string AccessBackgroundLocation = "android.permission.ACCESS_BACKGROUND_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }

    /// <summary>The framework's own resource ids (android.R).</summary>
    public class Resource
    {
        public class Attribute
        {
            public const int StateEnabled = 16842910;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _uri;

        private Uri(string uri)
        {
            _uri = uri;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => _uri.Contains(":") ? _uri.Substring(0, _uri.IndexOf(':')) : null;

        /// <summary>The path part, as android.net.Uri.getPath.</summary>
        public string Path
        {
            get
            {
                var rest = Scheme == null ? _uri : _uri.Substring(Scheme.Length + 1);
                if (rest.StartsWith("//"))
                {
                    int slash = rest.IndexOf('/', 2);
                    rest = slash < 0 ? "" : rest.Substring(slash);
                }
                int end = rest.IndexOfAny(new[] { '?', '#' });
                return end < 0 ? rest : rest.Substring(0, end);
            }
        }

        public override string ToString() => _uri;
    }
}

namespace Android.Media
{
    public class AudioAttributes : Java.Lang.Object
    {
    }

    public enum RingtoneType
    {
        Notification = 2,
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) =>
            Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }

    /// <summary>EXIF tags of an image stream; the stand-in image format carries none, so every tag has its default.</summary>
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        public const int OrientationNormal = 1;
        public const int OrientationFlipHorizontal = 2;
        public const int OrientationRotate180 = 3;
        public const int OrientationFlipVertical = 4;
        public const int OrientationTranspose = 5;
        public const int OrientationRotate90 = 6;
        public const int OrientationTransverse = 7;
        public const int OrientationRotate270 = 8;

        private readonly Dictionary<string, int> _tags = new Dictionary<string, int>();

        public ExifInterface(Stream inputStream)
        {
        }

        public int GetAttributeInt(string tag, int defaultValue) => _tags.TryGetValue(tag, out var v) ? v : defaultValue;
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
    }


    /// <summary>Logcat: no one reads it here.</summary>
    public static class Log
    {
        public static int Debug(string tag, string msg) => 0;
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>Nothing is drawn here, so there is nothing to redraw.</summary>
        public void Invalidate()
        {
        }

        /// <summary>Drag events reach the views listening to them; see Android.Widget.AdapterView.DragItem.</summary>
        public event EventHandler<DragEventArgs> Drag;

        /// <summary>The drag in progress (one at a time on a phone), until the system ends it.</summary>
        internal static DragShadowBuilder Dragging { get; set; }

        public bool StartDragAndDrop(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags)
        {
            Dragging = shadowBuilder;
            return true;
        }

        /// <summary>Gives the event to the listeners; false when none took it.</summary>
        internal bool DispatchDragEvent(DragEvent e)
        {
            var args = new DragEventArgs(e);
            Drag?.Invoke(this, args);
            return Drag != null && args.Handled;
        }

        public class DragShadowBuilder : Java.Lang.Object
        {
            public DragShadowBuilder(View view)
            {
            }
        }

        public class DragEventArgs : EventArgs
        {
            public DragEventArgs(DragEvent e)
            {
                Event = e;
            }

            public DragEvent Event { get; }

            /// <summary>True unless the listener says otherwise, as in Xamarin.Android.</summary>
            public bool Handled { get; set; } = true;
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        ClassNumber = 2,
        NumberFlagDecimal = 8192,
    }
}

namespace Android.Widget
{
    public class EditText : Android.Views.View
    {
        public EditText(Context context) : base(context)
        {
        }

        public Android.Text.InputTypes InputType { get; set; } = Android.Text.InputTypes.ClassText;

        public Android.Content.Res.ColorStateList HintTextColors { get; private set; }

        public void SetHintTextColor(Android.Content.Res.ColorStateList colors) => HintTextColors = colors;
    }
}

namespace Android.Locations
{
    /// <summary>A GPS fix.</summary>
    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public float Accuracy { get; set; }
        public float Speed { get; set; }
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                public static class InterfaceConsts
                {
                    public const string Data = "_data";
                }

                /// <summary>Adds the picture to the gallery as JPEG under a new content uri, which it returns.</summary>
                public static string InsertImage(ContentResolver cr, Android.Graphics.Bitmap source, string title, string description)
                {
                    var uri = "content://media/external/images/media/" + (cr.Files.Count + 1);
                    using (var stream = new MemoryStream())
                    {
                        source.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, stream);
                        cr.Files[uri] = stream.ToArray();
                    }
                    return uri;
                }
            }
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>Library ids need no fixing up here: the application's ids are constants.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}
