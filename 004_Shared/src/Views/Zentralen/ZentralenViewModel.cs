using Shared.Database;

namespace Shared.Views.Zentralen
{
    // Property-Namen müssen zu den DataGridColumn-Bindings passen
    public class ZentralenViewModel : AbstractViewModel
    {
        public ZentralenViewModel(Record record) : base(record)
        {
        }

        // ViewModel: Properties direkt mit Binding-Namen ohne Unterstriche
        public string Name
        {
            get => GetPropertyText("Name"); set => SetProperty(value, "Name");
        }
        public string Zentrale
        {
            get => GetPropertyText("Zentrale"); set => SetProperty(value, "Zentrale");
        }
    }
}
