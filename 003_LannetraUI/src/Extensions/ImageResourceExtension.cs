/*
 * Supplies XAML image sources by turning a file name written in markup into an image loaded from a
 * resource embedded in this extension's own assembly.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Extensions
{
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A missing Source yields null, so no image is set.
            if (Source == null)
            {
                return null;
            }
            // Builds the name under this assembly's Assets folder, so "logo.png" becomes
            // "Lannetra.UI.Assets.logo.png".
            return ImageSource.FromResource($"Lannetra.UI.Assets.{Source}", typeof(ImageResourceExtension).GetTypeInfo().Assembly);
        }
    }
}
