/*
 * Editing view that loads and draws the same "Lupenelement" children as the other views, links
 * their neighbours, and handles left clicks through an ordered chain. A pending OnElementSelected
 * handler or a one-shot SelectCallback takes the click first. Otherwise a clicked signal becomes
 * the single selected signal, and a context menu titled with the element's name offers to open
 * LupeElementBearbeiten. The selected signal is passed on to the Eingabebereich whenever it
 * changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ESTW.Bedienplatz.Element;
using ESTW.Bedienplatz.Element.Lupe.Signal;
using ESTW.Bedienplatz.View.Eingabebereich.Instandhaltung;
using ESTW.Bedienplatz.View.Modal;
using ESTW.Bedienplatz.Element.Status;
using ESTW.Tool;
using Shared.Database;

namespace ESTW.Bedienplatz.View.Lupe;

public abstract class AbstractFahrwegLupe : AbstractLupe
{
    protected AbstractSelectEingabebereich Eingabebereich;
    /// <summary>
    /// One-shot hook: it receives the next clicked element and is cleared right after, so a second
    /// click goes through the normal path.
    /// </summary>
    public Action<HandleSelectEventArg> SelectCallback;
    private SignalInterface _selectedSignal;
    /// <summary>
    /// Highlight given to the selected signal. The previous one is reset to AuswahlStatus.Nicht.
    /// </summary>
    protected readonly AuswahlStatus SelectStatus = AuswahlStatus.Fahrstrasse;

    protected AbstractFahrwegLupe(Bildschirm bildschirm, Record record) : base(bildschirm, record)
    {
    }

    protected override async void InitializeElemente()
    {
        var records = await Shared.Database.Database.LoadRecordsForParent("Lupenelement", Record.Id);
        foreach (Record childRecord in records.Values)
        {
            var element = DrawRecord(childRecord);
            if (element != null)
                Elemente.Add(element);
        }

        UpdateNachbarn();
    }

    protected override async void ElementLeftClickCallback(AbstractElement clicked, object sender, MouseButtonEventArgs e)
    {
        // When a selection handler consumed the click, no callback, selection or menu follows.
        if (RaiseOnElementSelected(clicked))
        {
            return;
        }

        if (SelectCallback != null)
        {
            SelectCallback(new HandleSelectEventArg { Element = clicked });
            SelectCallback = null;
            return;
        }

        if (clicked is SignalInterface)
        {
            SelectSignal((SignalInterface)clicked);
        }

        ContextMenu contextMenu = new ContextMenu();

        string elemName = await clicked.GetElementName(false);
        MenuItem headerInfo = new MenuItem
        {
            Header = !String.IsNullOrEmpty(elemName)
                ? elemName
                : clicked.Record.GetTextValue("X") + "/" + clicked.Record.GetTextValue("Y") + " (" +
                  clicked.Record.GetTextValue("Typ") + ")"
        };
        contextMenu.Items.Add(headerInfo);

        MenuItem menuItemBearbeiten = new MenuItem { Header = "Bearbeiten" };
        menuItemBearbeiten.Click += (s, args) =>
        {
            // Stored in CurrentEditWindow before Show, because LupeElementBearbeiten reaches its
            // own content through that field when it loads.
            CurrentEditWindow = new LupeElementBearbeiten(this, clicked);
            CurrentEditWindow.Show();
            // After editing, a signal is selected again, which re-runs the name check and
            // refreshes the highlight and the Eingabebereich.
            CurrentEditWindow.Closed += (r, args) =>
            {
                if (clicked is SignalInterface)
                {
                    SelectSignal((SignalInterface)clicked);   
                }
            };
        };
        contextMenu.Items.Add(menuItemBearbeiten);
        
        // The menu opens at the element that raised the mouse event.
        contextMenu.PlacementTarget = (UIElement)e.Source;
        contextMenu.IsOpen = true;
    }
    
    protected override void ElementRightClickCallback(AbstractElement clicked, object sender, MouseButtonEventArgs e)
    {
        Debug.WriteLine("ElementRightClickCallback: " + clicked.Record.Id);
    }

    private async void SelectSignal(SignalInterface signal)
    {
        Debug.WriteLine("Select SignalController: " + signal.GetRecord().Id);
        // Signals without a name are refused with a message box, and the previous selection stays
        // as it was.
        if (await signal.GetElementName(false) == "")
        {
            System.Windows.Forms.MessageBox.Show("SignalController hat keinen Bereich und/oder Namen!");
            return;
        }

        // The old highlight is cleared first so that at most one signal shows as selected.
        if (_selectedSignal != null)
        {
            _selectedSignal.SetAusgewaehlt(AuswahlStatus.Nicht);
        }

        _selectedSignal = signal;
        // Eingabebereich may be null. The selection and highlight still apply without it.
        Eingabebereich?.SelectSignal(_selectedSignal);
        _selectedSignal.SetAusgewaehlt(SelectStatus);
    }

    public override bool IsEdit()
    {
        return true;
    }
}
