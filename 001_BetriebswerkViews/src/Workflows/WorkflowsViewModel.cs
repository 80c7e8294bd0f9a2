/*
 * Row view model for a Workflow record that exposes its Name field as a readable and writable
 * property.
 */
using System.Windows.Threading;
using Shared;
using Shared.Database;
using Shared.Views;


namespace Betriebswerk.Views.Workflows
{
    public class WorkflowsViewModel : AbstractViewModel
    {
        public WorkflowsViewModel(Record record) : base(record)
        {
        }


		public string Name
		{
			get { return GetPropertyText("Name"); }
			set { SetProperty(value, "Name"); }
		}
	}
}
