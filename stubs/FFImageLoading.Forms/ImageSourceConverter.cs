// Stand-in for FFImageLoading.Forms.ImageSourceConverter: "resource://<id>" becomes the embedded
// resource <id> of the loaded assembly that carries it; other text converts as Forms converts it.
using System;
using System.Linq;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class ImageSourceConverter : TypeConverter
    {
        private const string ResourceScheme = "resource://";

        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            if (value.StartsWith(ResourceScheme, StringComparison.OrdinalIgnoreCase))
            {
                var id = value.Substring(ResourceScheme.Length);
                var assembly = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic)
                    .FirstOrDefault(a => a.GetManifestResourceNames().Contains(id));
                if (assembly == null)
                {
                    throw new InvalidOperationException($"No embedded resource {id}");
                }
                return ImageSource.FromResource(id, assembly);
            }
            return (ImageSource)value;
        }
    }
}
