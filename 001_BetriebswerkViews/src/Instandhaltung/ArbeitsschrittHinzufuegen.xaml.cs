/*
 * Lets the user pick one catalogue step from InstandhaltungArbeitsschritt, listed by name, and
 * attach it to a maintenance order as a new InstandhaltungAuftragSchritt child record in the
 * Unbearbeitet state. ShowDialog fills the drop-down through Init before the window opens.
 * Speichern saves the child, then has the owning Edit window reload its step grid before closing.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Shared;
using Shared.Database;

namespace Betriebswerk.Views.Instandhaltung;

public partial class ArbeitsschrittHinzufuegen : FormWindow
{
    private ArbeitsschrittHinzufuegen(Window owner) : base(owner)
    {
        InitializeComponent();
    }

    /// <summary>
    /// Init is awaited before the dialog is shown, so the list is complete when the modal window
    /// appears. The owner must be an Edit window, because Speichern casts Owner to Edit.
    /// </summary>
    public static async void ShowDialog(Window owner, Record auftrag)
    {
        var dialog = new ArbeitsschrittHinzufuegen(owner);
        await dialog.Init(auftrag);
        dialog.ShowDialog();
    }

    private async Task Init(Record auftrag)
    {
        record = auftrag;

        var rows = await Database.LoadRecords("InstandhaltungArbeitsschritt", null, "Name", Database.ASC, Database.Text);
        foreach (var row in rows.Values)
        {
            Value.Items.Add(new ComboBoxItem
            {
                Content = row.GetTextValue("Name"),
                Tag = row.Id
            });
        }
    }

    private async Task Speichern()
    {
        if (Value.SelectedItem is not ComboBoxItem) return;
        var auftragSchritt = new Record("InstandhaltungAuftragSchritt");
        auftragSchritt.ParentId = record.Id;
        // An entry is selected here; with none chosen nothing is saved and the dialog stays open. The
        // Tag holds the catalogue record's Id.
        auftragSchritt.SetValue("Arbeitsschritt", new LazyRecord("InstandhaltungArbeitsschritt", ((ComboBoxItem)Value.SelectedItem).Tag.ToString()!));
        auftragSchritt.SetValue("Status", Edit.Unbearbeitet);
        await Database.SaveRecord(auftragSchritt);
        await ((Edit)Owner).LoadArbeitsschritte();
        Close();
    }

    private async void Speichern_Click(object sender, RoutedEventArgs e)
    {
        await Speichern();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
