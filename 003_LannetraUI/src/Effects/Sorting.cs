using Xamarin.Forms;

namespace Lannetra.UI.Effects
{
    /// <summary>
    /// Sorting.IsSortable="True" lets the user reorder a ListView's rows by dragging them; the
    /// platform effect registered as "Lannetra.SortingEffect" does the dragging.
    /// </summary>
    public static class Sorting
    {
        public static readonly BindableProperty IsSortableProperty =
            BindableProperty.CreateAttached("IsSortable", typeof(bool), typeof(Sorting), false, propertyChanged: OnIsSortableChanged);

        public static bool GetIsSortable(BindableObject view) => (bool)view.GetValue(IsSortableProperty);

        public static void SetIsSortable(BindableObject view, bool value) => view.SetValue(IsSortableProperty, value);

        private static void OnIsSortableChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ListView listView && (bool)newValue)
            {
                listView.Effects.Add(new SortingEffect());
            }
        }

        private class SortingEffect : RoutingEffect
        {
            public SortingEffect() : base("Lannetra.SortingEffect")
            {
            }
        }
    }
}
