using SQLite;
using System.ComponentModel;

namespace Lannetra.Core.Models.SessionActivity
{
    /// <summary>
    /// One data card of the live session screen. The stored row keeps its place (Order) and
    /// whether it is shown outdoors only; Fody raises PropertyChanged from the setters, so the
    /// card follows Value every second.
    /// </summary>
    public class ActivityParams : INotifyPropertyChanged
    {
        [PrimaryKey]
        public string Key { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public int Order { get; set; }
        public bool IsOutside { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
