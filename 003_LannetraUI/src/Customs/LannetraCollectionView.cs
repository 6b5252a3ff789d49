/*
 * Collection view with two extra properties, the index of the last visible item and whether that
 * item is fully shown, each raising a change notification when set.
 */
using Xamarin.Forms;

namespace Lannetra.UI.Customs
{
    public class LannetraCollectionView : CollectionView
    {
        int _lastVisibleIndex;
        public int LastVisibleIndex
        {
            get => _lastVisibleIndex;
            set
            {
                _lastVisibleIndex = value;
                // Notifies on every assignment, even when the value is unchanged.
                OnPropertyChanged("LastVisibleIndex");
            }
        }

        bool _lastVisibleIndexCompletelyVisible;
        public bool LastVisibleIndexCompletelyVisible
        {
            get => _lastVisibleIndexCompletelyVisible;
            set
            {
                _lastVisibleIndexCompletelyVisible = value;
                OnPropertyChanged("LastVisibleIndexCompletelyVisible");
            }
        }
    }
}
