using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lannetra.Core.Helpers
{
    /// <summary>
    /// Observable list whose items the user can reorder; each move raises OrderChanged.
    /// </summary>
    public class ObservableListCollection<T> : ObservableCollection<T>, IOrderable
    {
        public ObservableListCollection()
        {
        }

        public ObservableListCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        public event EventHandler OrderChanged;

        public void ChangeOrdinal(int oldIndex, int newIndex)
        {
            Move(oldIndex, newIndex);
            OrderChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
