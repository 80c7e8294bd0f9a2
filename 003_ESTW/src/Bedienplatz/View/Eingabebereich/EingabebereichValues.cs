/*
 * Holds the shared input-line state of the operator panel: the command line, the processing
 * acknowledgement, the fault-area text and the counter text, each raising PropertyChanged so WPF
 * bindings built by GetBinding refresh. Signal clicks go through SetSignal, which highlights the
 * signal, fills the start slot and then the target slot, and rebuilds the line through
 * AppendEingabeZeile. Once the line holds "start.target", the matching route records are loaded
 * from FahrstrassenManager and their elements are highlighted on every view. Verarbeiten sends the
 * line through the Dialogmonitor client, and Abbrechen discards it without sending. Both end in
 * ClearAuswahl, which removes all highlighting and resets the route type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using ESTW.Bedienplatz.Element;
using ESTW.Bedienplatz.Element.Status;
using ESTW.Tool;
using ESTW.UZ;
using Shared.Database;

namespace ESTW.Bedienplatz.View.Eingabebereich;

/**
 * Jeder BPL Bildschirm hat einen eigenen EingabebereichValues Instanz (Singleton)
 * -> Somit kann jeder Bildschirm eine eigene Eingabezeile haben (zb. Signal in Bahnhof A drücken, in Bahnhof B einen Ton hören)
 */
public class EingabebereichValues : INotifyPropertyChanged {
    /// <summary>
    /// Created on the first GetInstance call and handed back by every later call in the process.
    /// </summary>
    private static EingabebereichValues? _instance = null;
    /// <summary>
    /// Route records for the current start.target pair, kept so ClearAuswahl can unhighlight
    /// exactly the same elements; null while no route is loaded.
    /// </summary>
    private List<Record>? fahrstrassenRecords = null;


    /// <summary>
    /// First signal picked; null until the first click and again after ClearAuswahl.
    /// </summary>
    public AbstractElement startSignal = null;
    /// <summary>
    /// Second signal picked; filled only after startSignal is set.
    /// </summary>
    public AbstractElement zielSignal = null;

    private string _eingabezeile = "";
    private string _verarbeitungsQuittung = "";
    private string _störbereich = "";
    private string _zählwerk = "";
    
    /// <summary>
    /// Route kind of the current selection; it picks the "." or "-" separator in SetSignal and the
    /// marking passed to SetAusgewaehlt on the signals.
    /// </summary>
    public AuswahlStatus FahrstrassenTyp = AuswahlStatus.Fahrstrasse;

    // Konstruktor privat, um die Singleton-Instanz zu gewährleisten
    private EingabebereichValues() {
    }

    // Zugriff auf die Instanz der Klasse
    public static EingabebereichValues GetInstance() {
        if (_instance == null) {
            // Neue Instanz erstellen, falls noch keine vorhanden
            _instance = new EingabebereichValues();
        }


        return _instance;
    }

    // Event für den Zugriff auf nicht statische firlds 
    public event PropertyChangedEventHandler? PropertyChanged;

    // Event lösen sobald sich ein Wert ändert
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null) {
        // The null-conditional call means nothing happens while no binding has subscribed.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    // Gibt ein Binding Object zurück 
    public Binding GetBinding(string path) {
        // The binding always targets the shared instance, and TwoWay with the PropertyChanged
        // trigger writes each edit in a bound control straight back to the property.
        return new Binding(path) {
            Source = GetInstance(),
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
    }

    /**
     * Eine Taste einzeln zur Eingabezeile hinzufügen
     */
    public void AppendEingabeZeile(string value, bool clear = false) {
        Debug.WriteLine("Eingabezeile: " + value + " (clear: " + clear + ")", "BedienplatzValues");
        
        // SetSignal passes clear=true to rewrite the line from the start signal on each click.
        if (clear) {
            Eingabezeile = value;
        } else {
            Eingabezeile += value;
        }

        // The acknowledgement follows the last character: "A1." gives "Zugstrassen Ziel wählen",
        // "A1-" gives "Rangierstrasse Ziel wählen", and anything else asks for "Verarbeiten". The
        // Contains checks run first, so an empty line never reaches Substring.
        if (_eingabezeile.Contains('.') && _eingabezeile.Substring(_eingabezeile.Length - 1) == ".") {
            VerarbeitungsQuittung = "Zugstrassen Ziel wählen";
        } else if (_eingabezeile.Contains('-') && _eingabezeile.Substring(_eingabezeile.Length - 1) == "-") {
            VerarbeitungsQuittung = "Rangierstrasse Ziel wählen";
        } else {
            VerarbeitungsQuittung = "\"Verarbeiten\" bedienen";
        }
        // Runs once a dot is followed by more text. For "A1.B2 X", the part before the first space
        // is split at the dot, giving start "A1" and target "B2".
        if (_eingabezeile.Contains('.') && _eingabezeile.Substring(_eingabezeile.Length - 1) != ".") {
            var startZiel = _eingabezeile.Split(' ')[0].Split('.');
            // The new records replace the previous ones and are marked with the Fahrstrasse
            // status.
            fahrstrassenRecords = FahrstrassenManager.GetInstance().GetStrasse(startZiel[0], startZiel[1]);
            updateFahrstrasseAusgewaehlt(AuswahlStatus.Fahrstrasse);
        }
    }

    // weißt der startSignal und der endSignal alle werte zu 
    public async void SetSignal(AbstractElement signal,string? dweg = null, AuswahlStatus? fahrstrassenTyp = null) {
        // Clicking the current start signal again changes nothing.
        if (signal == this.startSignal) {
            return;
        }

        // An explicit type overrides the current one even when a start signal is already chosen,
        // unlike SetFahrstrassenTyp.
        if (fahrstrassenTyp != null) {
            FahrstrassenTyp = fahrstrassenTyp.Value;
        }

        // Highlighting happens only while a slot is still free; re-clicking the chosen target
        // after both are set skips it.
        if (startSignal == null || zielSignal == null) {
            signal.SetAusgewaehlt(FahrstrassenTyp);
        }

        // The first click fills the start and the second fills the target. Re-clicking the target
        // just rebuilds the line, and any further signal is ignored.
        if (startSignal == null) {
            startSignal = signal;
        } else if (zielSignal == null || zielSignal == signal) {
            zielSignal = signal;
        } else {
            return;
        }

        // The line is rebuilt from scratch, e.g. "A1." or "A1-". Appending the target then gives
        // "A1.B2", which makes AppendEingabeZeile load the route; dweg is appended directly after
        // the target name.
        AppendEingabeZeile(
            await startSignal.GetElementName(false) + (FahrstrassenTyp == AuswahlStatus.Fahrstrasse ? "." : "-"), true);

        if (zielSignal != null) {
            if (dweg != null) {
                AppendEingabeZeile(await zielSignal.GetElementName(false) + dweg, false);
            } else {
                AppendEingabeZeile(await zielSignal.GetElementName(false), false);
            }
        }
    }

    /**
     * Löscht alle Rören der Auswahl 
     */
    private void ClearAuswahl() {
        // Route elements are unhighlighted and their records dropped before the two signals are
        // reset.
        updateFahrstrasseAusgewaehlt(AuswahlStatus.Nicht, true);
        if (startSignal != null) {
            startSignal.SetAusgewaehlt(AuswahlStatus.Nicht);
            startSignal = null;
        }

        if (zielSignal != null) {
            zielSignal.SetAusgewaehlt(AuswahlStatus.Nicht);
            zielSignal = null;
        }

        // The next selection starts as a train route again.
        FahrstrassenTyp = AuswahlStatus.Fahrstrasse;
    }

    /**
     * Fügt eine Fahrstrasse der Auswahl hinzu
     */
    private void updateFahrstrasseAusgewaehlt(AuswahlStatus status, bool clear = false) {
        // With no route loaded there is nothing to mark.
        if (fahrstrassenRecords == null) {
            return;
        }

        foreach (var tmp in fahrstrassenRecords) {
            // Flank-protection records and signal elements are skipped; signals get their marking
            // directly in SetSignal and ClearAuswahl.
            if (tmp.GetBoolValue("Flankenschutz", false) ||
                FeldElementeManager.GetInstance().GetFeldelement(
                    tmp.GetTextValue("Element")) is Element.Lupe.Signal.SignalInterface) {
                continue;
            }

            // Every view receives the element name, the status and a third argument that is 1 when
            // the record is flagged "Umgestellt", otherwise 0.
            MonitorManager.GetInstance().BroadcastToViews(delegate(ILocalMessageHandler handler) {
                handler.SetAusgewaehlt(
                    tmp.GetTextValue("Element"), status, tmp.GetBoolValue("Umgestellt", false) ? 1 : 0
                );
            });
        }

        // Only ClearAuswahl passes clear, so plain highlighting keeps the records for later
        // removal.
        if (clear) {
            fahrstrassenRecords = null;
        }
    }

    /////////////////////// Getter Setter ///////////////////////
    public string Eingabezeile {
        get => _eingabezeile;
        set {
            _eingabezeile = value;
            OnPropertyChanged(nameof(Eingabezeile));
        }
    }

    /**
     * sendet das gesammelte Textevent 
     */
    public void Verarbeiten() {
        // An empty line sends nothing and keeps the current selection.
        if (GetInstance().Eingabezeile != "") {
            // The send is started but not awaited, so the line and selection are cleared straight
            // away.
            Dialogmonitor.GetInstance().GetClient().SendAsync(GetInstance().Eingabezeile).ConfigureAwait(true);
            // The sent command stays visible as the acknowledgement.
            VerarbeitungsQuittung = Eingabezeile;
            Eingabezeile = "";
            ClearAuswahl();
        }
    }

    /**
     * Leert die Eingabezeile, sowie ausgewählte Signale
     */
    public void Abbrechen() {
        // Unlike Verarbeiten, the acknowledgement is emptied too and nothing is sent.
        Eingabezeile = "";
        VerarbeitungsQuittung = "";
        ClearAuswahl();
    }

    /// <summary>
    /// This and the two properties below share one pattern: log under the "BedienplatzValues"
    /// category, store the value, then notify bindings.
    /// </summary>
    public string VerarbeitungsQuittung {
        get => _verarbeitungsQuittung;
        set {
            Debug.WriteLine("VerarbeitungsQuittung: " + value, "BedienplatzValues");
            _verarbeitungsQuittung = value;
            OnPropertyChanged(nameof(VerarbeitungsQuittung));
        }
    }

    public string Störbereich {
        get => _störbereich;
        set {
            Debug.WriteLine("Störbereich: " + value, "BedienplatzValues");
            _störbereich = value;
            OnPropertyChanged(nameof(Störbereich));
        }
    }

    public string Zählwerk {
        get => _zählwerk;
        set {
            Debug.WriteLine("Zählwerk: " + value, "BedienplatzValues");
            _zählwerk = value;
            OnPropertyChanged(nameof(Zählwerk));
        }
    }

    /// <summary>
    /// Ignored once a start signal exists, so the route kind can't change mid-selection;
    /// BedienplatzLokal calls this before SetSignal for a Sperrsignal.
    /// </summary>
    public void SetFahrstrassenTyp(AuswahlStatus fahrstrassenTyp) {
        if (startSignal == null) {
            FahrstrassenTyp = fahrstrassenTyp;
        }
    }
}
