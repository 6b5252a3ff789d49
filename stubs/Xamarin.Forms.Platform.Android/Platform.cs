// Stand-in for Xamarin.Forms.Platform.Android's Platform (a shown view's renderer), PlatformEffect, DefaultRenderer and
// ListViewRenderer: the program that plays the phone has a view's renderer made when it shows it, the registered one
// (ExportRenderer) or a default one; the renderer hands the view's platform effects its native control.
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ListView), typeof(ListViewRenderer))]
namespace Xamarin.Forms.Platform.Android
{
    public static class Platform
    {
        public static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        public static IVisualElementRenderer GetRenderer(VisualElement bindable) => (IVisualElementRenderer)bindable.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value) => bindable.SetValue(RendererProperty, value);

        /// <summary>The renderer registered for the element's type, else a default one, holding the element.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context) ?? new DefaultRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }
    }

    /// <summary>An Android effect: Control is the native view of the element's renderer, Container the renderer.</summary>
    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
    {
    }

    public class DefaultRenderer : VisualElementRenderer<View>
    {
        public DefaultRenderer(Context context) : base(context)
        {
        }
    }

    /// <summary>A native list whose adapter holds the ListView's rows, each RowHeight high.</summary>
    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
    {
        public ListViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new global::Android.Widget.ListView(Context));
            Control.Adapter = new ListViewAdapter(e.NewElement);
            if (e.NewElement.RowHeight > 0)
                Control.RowHeight = (int)(e.NewElement.RowHeight * Device.Info.ScalingFactor);
        }

        class ListViewAdapter : global::Android.Widget.BaseAdapter
        {
            private readonly ListView _list;

            public ListViewAdapter(ListView list)
            {
                _list = list;
            }

            public override int Count => ((ITemplatedItemsView<Cell>)_list).TemplatedItems.Count;
        }
    }
}
