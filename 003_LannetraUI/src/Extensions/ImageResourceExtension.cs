using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Extensions
{
    /// <summary>
    /// Lets XAML pass the resource name without naming the property, as in
    /// {extensions:ImageResource Icons.apple_health.png}.
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : BaseMarkupExtension
    {
        public string Source { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null Source yields no image.
            if (Source == null)
                return null;

            return ImageSource.FromResource(Source);
        }
    }
}
