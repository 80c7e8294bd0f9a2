/*
 * Modal dialog that creates a database instance: on save, the text from the Instanz box is passed
 * to the given driver's AddInstances, and once that finishes the dialog closes with a true result.
 */
using Shared.Database.Driver;
using System.Windows;
using System.Windows.Controls;

namespace Shared.Views.Setup
{
    /// <summary>
    /// Interaktionslogik für CreateInstance.xaml
    /// </summary>
    public partial class CreateInstance : FormWindow
    {
        private IDatabaseDriver _databaseDriver;

        private CreateInstance(Window owner, IDatabaseDriver databaseDriver) : base(owner)
        {
            InitializeComponent();
            this._databaseDriver = databaseDriver;
            Loaded += OnLoadedLocal;
        }

        public static void Show(Window owner, IDatabaseDriver databaseDriver)
        {
            new CreateInstance(owner, databaseDriver).ShowDialog();
        }

        protected void OnLoadedLocal(object sender, System.EventArgs e)
        {
        }

        private async void Speichern_Click(object sender, RoutedEventArgs e)
        {
            // Awaited, so the dialog stays open until the driver call completes.
            await _databaseDriver.AddInstances(this.Instanz.Text);
            this.DialogResult = true;
            this.Close();
        }
    }
}
