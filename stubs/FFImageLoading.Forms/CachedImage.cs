// Stand-in for FFImageLoading.Forms (CachedImage, ImageSourceConverter, ITransformation and
// CachedImageRenderer.Init): keeps the image source, aspect and transformations; draws nothing.
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage));

        public static readonly BindableProperty AspectProperty =
            BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();
    }
}

namespace FFImageLoading.Work
{
    /// <summary>A change applied to the image once it is loaded.</summary>
    public interface ITransformation
    {
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        /// <summary>
        /// An empty body in this stub, whereas the real Init prepares FFImageLoading's image
        /// rendering for Xamarin.Forms.
        /// </summary>
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}
