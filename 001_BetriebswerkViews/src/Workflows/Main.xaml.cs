/*
 * Lists Workflow records in a data grid built on the shared grid window base, with one Name
 * column. The subclass supplies the columns, the record type to load and the display name for each
 * row. GetInstance closes any window it opened earlier before creating a new one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Shared;
using Shared.Database;
using Shared.Settings;
using Shared.Views;
using Shared.Views.Zentralen;


namespace Betriebswerk.Views.Workflows
{
    public partial class Main : Shared.Views.DataGridWindowBase<WorkflowsViewModel , Main>
    {
        /// <summary>
        /// Holds the window most recently created by GetInstance.
        /// </summary>
        private static Main _instance;

        private Main(Window owner) : base(owner)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The earlier window is closed and replaced, never reused, so each call gives a fresh
        /// window with freshly loaded data.
        /// </summary>
        public static Main GetInstance(Window owner)
        {
            if (_instance != null)
                _instance.Close();

            _instance = new Main(owner);
            return _instance;
        }

        /// <summary>
        /// Adds a single 200-pixel column bound to the view model's Name property.
        /// </summary>
        protected override void InitializeColumns()
        {
            dataGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "Name",
                Binding = new Binding("Name"),
                Width = new DataGridLength(200)
            });
        }

        /// <summary>
        /// Record type name the base class uses to load the rows.
        /// </summary>
        protected override string GetDatabaseType()
        {
            return "Workflow";
        }

        protected override string GetItemName(WorkflowsViewModel viewModel)
        {
            return viewModel.Name;
        }
    }
}
