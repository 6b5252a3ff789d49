/*
 * Works on the native ListView under a Forms ListView. A long press stores the pressed row's item
 * index and starts a platform drag that uses the row as its shadow. The drag listener takes part
 * only while such an index is stored. On a drop it maps the point to a row and hands both indexes
 * to an IOrderable items source. Every drag end clears the index. Attaching adds both handlers and
 * detaching removes them.
 */
using Android.Views;
using Android.Widget;
using Lannetra.Core.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AListView = Android.Widget.ListView;
using AView = Android.Views.View;

[assembly: ResolutionGroupName("Lannetra")]
[assembly: ExportEffect(typeof(Lannetra.Droid.Effects.SortingEffect), "SortingEffect")]
namespace Lannetra.Droid.Effects
{
    /// <summary>
    /// Android side of Sorting.IsSortable: a long press on a row starts dragging it, and dropping it
    /// on another row moves it there through the items' IOrderable.ChangeOrdinal.
    /// </summary>
    public class SortingEffect : PlatformEffect
    {
        /// <summary>
        /// InvalidPosition means no row of this list is being dragged.
        /// </summary>
        private int _draggedPosition = AdapterView.InvalidPosition;

        protected override void OnAttached()
        {
            if (Control is AListView listView)
            {
                listView.ItemLongClick += OnItemLongClick;
                listView.Drag += OnDrag;
            }
        }

        protected override void OnDetached()
        {
            if (Control is AListView listView)
            {
                listView.ItemLongClick -= OnItemLongClick;
                listView.Drag -= OnDrag;
            }
        }

        private void OnItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            // Native positions count header rows but ItemsSource indexes do not. With one header,
            // pressing position 3 stores item 2.
            _draggedPosition = e.Position - ((AListView)Control).HeaderViewsCount;
            e.View.StartDragAndDrop(null, new AView.DragShadowBuilder(e.View), null, 0);
        }

        private void OnDrag(object sender, AView.DragEventArgs e)
        {
            var listView = (AListView)Control;
            switch (e.Event.Action)
            {
                // Returning false here means this view gets no further events for this drag, the
                // drop included.
                case DragAction.Started:
                    // Only a row dragged from this list is taken.
                    e.Handled = _draggedPosition != AdapterView.InvalidPosition;
                    break;
                case DragAction.Drop:
                    // Between or outside rows this is InvalidPosition, and nothing moves.
                    int position = listView.PointToPosition((int)e.Event.GetX(), (int)e.Event.GetY());
                    if (position != AdapterView.InvalidPosition)
                    {
                        position -= listView.HeaderViewsCount;
                        // A negative index means the drop landed on a header. Dropping on the
                        // dragged row itself changes nothing.
                        if (position >= 0 && position != _draggedPosition && ((Xamarin.Forms.ListView)Element).ItemsSource is IOrderable orderable)
                        {
                            orderable.ChangeOrdinal(_draggedPosition, position);
                        }
                    }
                    break;
                case DragAction.Ended:
                    // Ended comes after every drag, whether it was dropped or not.
                    _draggedPosition = AdapterView.InvalidPosition;
                    break;
            }
        }
    }
}
