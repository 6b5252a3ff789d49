// Stand-in for Android's list view and drag and drop (Android.Widget.AdapterView/ListView/BaseAdapter,
// Android.Views.ViewGroup/DragEvent, Android.Content.ClipData): rows are as high as RowHeight says, and
// AdapterView.DragItem is the finger that long-presses a row and drops it on another, as the system delivers it.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Content
{
    /// <summary>What a drag carries to another app; a drag inside the app may carry none (null).</summary>
    public class ClipData : Java.Lang.Object
    {
    }
}

namespace Android.Views
{
    public enum DragAction
    {
        Started = 1,
        Drop = 3,
        Ended = 4,
    }

    public class DragEvent : Java.Lang.Object
    {
        private readonly float _x;
        private readonly float _y;

        internal DragEvent(DragAction action, float x, float y)
        {
            Action = action;
            _x = x;
            _y = y;
        }

        public DragAction Action { get; }

        public float GetX() => _x;

        public float GetY() => _y;
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public void AddView(View child) => _children.Add(child);

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
    }
}

namespace Android.Widget
{
    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
    }

    public class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;

        public AdapterView(Context context) : base(context)
        {
        }

        public BaseAdapter Adapter { get; set; }

        public int Count => Adapter?.Count ?? 0;

        /// <summary>Every row's height in pixels (48 dp unless set): the rows lie one under the other from y = 0.</summary>
        public int RowHeight { get; set; } = 126;

        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public int PointToPosition(int x, int y) => y >= 0 && y / RowHeight < Count ? y / RowHeight : InvalidPosition;

        /// <summary>
        /// The finger long-presses row <paramref name="position"/>; if the app starts a drag then, the finger moves it
        /// over the middle of row <paramref name="target"/> and lets go: the list gets the drag's Started, Drop and
        /// Ended events, the drop only when it took the start.
        /// </summary>
        public void DragItem(int position, int target)
        {
            Dragging = null;
            ItemLongClick?.Invoke(this, new ItemLongClickEventArgs(new View(Context), position));
            if (Dragging == null)
                return;
            Dragging = null;
            if (DispatchDragEvent(new DragEvent(DragAction.Started, 0, 0)))
                DispatchDragEvent(new DragEvent(DragAction.Drop, 0, target * RowHeight + RowHeight / 2f));
            DispatchDragEvent(new DragEvent(DragAction.Ended, 0, 0));
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(View view, int position)
            {
                View = view;
                Position = position;
            }

            public View View { get; }

            public int Position { get; }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context)
        {
        }

        /// <summary>Rows added above the adapter's; none here.</summary>
        public int HeaderViewsCount => 0;
    }
}
