/*
 * Binds a work item, giving its status text and the name of its related work step.
 */
using Shared.Database;
using Shared.Views;

namespace Betriebswerk.Views.Instandhaltung;

public class WorkItem : AbstractViewModel
{
    public WorkItem(Record record) : base(record)
    {
    }

    public string Arbeitsschritt
    {
        // The getter follows the "Arbeitsschritt" relation and reads Name from the related record.
        // The setter passes the value to SetProperty.
        get => GetPropertyRelation("Arbeitsschritt").GetTextValue("Name");
        set => SetProperty(value); 
    }
    
    public string Status
    {
        get => GetPropertyText(nameof(Status));
        set => SetProperty(value); 
    }
}
