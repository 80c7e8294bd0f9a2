/*
 * Manages route records that run from the selected start signal to a target signal, building on
 * the generic base/element list editor. AddBase shows a prompt and routes the next Lupe click to
 * HandleSelectZielsignalCallback. That callback saves a new base record under the Lupe record,
 * with the start and target element names, and reloads the list with it selected. IsBaseRecord
 * limits the list to routes whose StartElement matches the current signal's name.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using ESTW.Bedienplatz.Element;
using ESTW.Bedienplatz.Element.Lupe.Gleis;
using ESTW.Bedienplatz.Element.Lupe.Misc;
using ESTW.Bedienplatz.Element.Lupe.Signal;
using ESTW.Bedienplatz.Element.Status;
using ESTW.Bedienplatz.View.Lupe;
using Shared.Database;
using MessageBox = System.Windows.Forms.MessageBox;

namespace ESTW.Bedienplatz.View.Eingabebereich.Instandhaltung;

public abstract class AbstractFahrstrasseEingabebereich(AbstractFahrwegLupe lupe, AuswahlStatus SelectStatus)
    : AbstractSelectEingabebereich(lupe, SelectStatus)
{
    /// <summary>
    /// The target signal is not chosen here; it arrives later through the Lupe's select callback.
    /// </summary>
    protected override void AddBase(object sender, RoutedEventArgs e)
    {
        MessageBox.Show("Jetzt Zielsignal wählen!");
        Lupe.SelectCallback = HandleSelectZielsignalCallback;
    }

    protected async Task<AbstractElement> GetZielSignal()
    {
        // Requires a selected base; resolves its stored ZielElement name back to a Lupe element.
        return await Lupe.GetElementFromName(selectedBase!.GetTextValue("ZielElement", "")!);
    }

    protected override void AddElementForBase(AbstractElement element, bool fixedElement = false)
    {
        // A non-fixed signal whose record is the currently selected start signal is refused before
        // the generic duplicate check runs.
        if (element is SignalInterface && !fixedElement && element.Record.Id == SelectedSignal!.GetRecord().Id)
        {
            MessageBox.Show("Das Zielsignal kann nicht Bestandteil der Fahrtrasse sein!");
            return;
        }

        base.AddElementForBase(element, fixedElement);
    }


    protected override async Task<bool> IsBaseRecord(Record record)
    {
        // Compares by element name rather than record id, because routes store only names.
        string? startElement = record.GetTextValue("StartElement", "");
        string? elementName = await SelectedSignal!.GetElementName(false);
        return startElement == elementName;
    }


    /// <summary>
    /// A click on anything that is not a signal only shows a message and leaves Handeled false. A
    /// signal with an empty name is refused, since routes are matched by name.
    /// </summary>
    protected virtual async void HandleSelectZielsignalCallback(HandleSelectEventArg arg)
    {
        if (arg.Element is SignalInterface)
        {
            if (await arg.Element.GetElementName(false) == "")
            {
                MessageBox.Show("SignalController hat keinen Bereich und/oder Namen!");
                return;
            }

            Record fahrstrasse = new(GetBaseType())
            {
                ParentId = Lupe!.Record.Id
            };
            fahrstrasse.SetValue("StartElement", await SelectedSignal!.GetElementName(false));
            fahrstrasse.SetValue("ZielElement", await arg.Element.GetElementName(false));
            Database.SaveRecord(fahrstrasse);
            // Passing the new id makes the reload select the new route, which in turn loads its
            // (still empty) element list.
            LoadBaseRecords(fahrstrasse.Id);
            arg.Handeled = true;
        }
        else
        {
            MessageBox.Show("Objekt ist kein SignalController!");
        }
    }
}
