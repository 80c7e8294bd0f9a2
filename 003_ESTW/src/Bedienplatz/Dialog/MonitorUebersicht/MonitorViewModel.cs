/*
 * Exposes a "Monitor" Record to the data grid. Display, Name, Width, Height and PositionX read and
 * write the record's fields directly, so grid edits land in the record that MonitorEdit later
 * saves. Each setter skips both the write and PropertyChanged when the value is unchanged. Width
 * and Height are ints, so text typed into the grid goes through the binding's conversion to int.
 */
using System.ComponentModel;
using Shared.Database;

namespace ESTW.Bedienplatz.Dialog.MonitorUebersicht
{
    public class MonitorViewModel : INotifyPropertyChanged
    {
        private Record Record;
        public MonitorViewModel(Record record)
        {
            Record = record;
        }
        
        public string Display
        {
            get { return Record.GetTextValue("Display"); }
            set { if (Record.GetTextValue("Display") != value) { Record.SetValue("Display",value); OnPropertyChanged(nameof(Display)); } }
        }
        public string Name
        {
            get { return Record.GetTextValue("Name"); }
            set { if (Record.GetTextValue("Name") != value) { Record.SetValue("Name", value); OnPropertyChanged(nameof(Name)); } }
        }
        public int Width
        {
            get { return Record.GetNumberValue("Width"); }
            set { if (Record.GetNumberValue("Width") != value) { Record.SetValue("Width", value); OnPropertyChanged(nameof(Width)); } }
        }
        public int Height
        {
            get { return Record.GetNumberValue("Height"); }
            set { if (Record.GetNumberValue("Height") != value) { Record.SetValue("Height", value); OnPropertyChanged(nameof(Height)); } }
        }
        public int PositionX
        {
            get { return Record.GetNumberValue("PositionX"); }
            set { if (Record.GetNumberValue("PositionX") != value) { Record.SetValue("PositionX", value); OnPropertyChanged(nameof(PositionX)); } }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns the wrapped record itself, which MonitorEdit uses for saving, deleting and
        /// reading the Id.
        /// </summary>
        public Record getRecord()
        {
            return Record;
        }

    }
}
