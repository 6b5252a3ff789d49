/*
 * Wraps a model item with two drag-state flags for drag-and-drop lists. Each setter stores the
 * value and raises PropertyChanged even when the value is unchanged, so bound views refresh on
 * every assignment.
 */
using Lannetra.Core.Models.Base;

namespace Lannetra.Core.Models.Commons
{
    /// <summary>
    /// T has to derive from BaseModel, so the wrapped item can raise its own change notifications.
    /// </summary>
    public class DraggableItemModel<T> : BaseModel where T : BaseModel
    {
        #region Properties
        private T _data;
        public T Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                OnPropertyChanged(nameof(Data));
            }
        }

        private bool _isBeingDragged;
        public bool IsBeingDragged
        {
            get
            {
                return _isBeingDragged;
            }
            set
            {
                _isBeingDragged = value;
                OnPropertyChanged(nameof(IsBeingDragged));
            }
        }

        private bool _isBeingDraggedOver;
        public bool IsBeingDraggedOver
        {
            get
            {
                return _isBeingDraggedOver;
            }
            set
            {
                _isBeingDraggedOver = value;
                OnPropertyChanged(nameof(IsBeingDraggedOver));
            }
        }
        #endregion
    }
}
