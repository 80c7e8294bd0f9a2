/*
 * Singleton holding field elements, their persisted state records and the overlaps. All of them
 * are loaded from the database by three async void methods started in the constructor. State
 * records load first and complete _zustaendeGeladen. Element loading waits for that, so it creates
 * and saves a new state record only for elements that have none. Overlap loading completes
 * DWegeGeladen, which FahrstrassenManager awaits before building routes. The update methods write
 * a key into a state record, optionally store an option number, and send the element's state to a
 * ReceiverCollection. ResetZustaende clears route-related keys and saves every record.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using ESTW.Bedienplatz.Element;
using ESTW.Bedienplatz.Element.Lupe;
using ESTW.Bedienplatz.Element.Lupe.Gleis;
using ESTW.UZ.Bedienauftrag;
using ESTW.UZ.Stellauftrag;
using Shared.Database;

namespace ESTW.UZ;

public class FeldElementeManager
{
    private static FeldElementeManager _instance;

    /// <summary>
    /// Elements by their GetElementName(false); the first element loaded under a name is kept.
    /// </summary>
    private Dictionary<string, AbstractElement> _feldElemente = new();
    /// <summary>
    /// State records by element name; InitFeldElemente makes sure each loaded element has one.
    /// </summary>
    private Dictionary<string, Record> _feldElementeZustand = new();
    /// <summary>
    /// One-shot signal that InitFeldElemente waits on before reading this dictionary.
    /// </summary>
    private readonly TaskCompletionSource<bool> _zustaendeGeladen = new();
    private readonly TaskCompletionSource<bool> _dWegeGeladen = new();
    
    /// <summary>
    /// Overlap records grouped by their SignalController value.
    /// </summary>
    private Dictionary<string, List<Record>> _dWege = new();
    /// <summary>
    /// Key is the controller name for its first overlap and controller plus Name for later ones,
    /// the same scheme FahrstrassenManager uses.
    /// </summary>
    private Dictionary<string, Record> _dWegeBySignalName = new();
    /// <summary>
    /// Elements of each overlap by overlap Id, in ascending numeric Order.
    /// </summary>
    private Dictionary<string, List<Record>> _dWegElemente = new();

    private FeldElementeManager()
    {
        InitFeldElementZustaende();
        InitFeldElemente();
        InitDWege();
        Tool.Debug.WriteLine(_feldElemente.Count + " Elemente und " + _feldElementeZustand.Count + " Zustände geladen", "FeldElementeManager");
    }

    private async void InitFeldElementZustaende()
    {
        foreach (var zustand in (await Database.LoadRecords("FeldElementZustand")).Values)
        {
            // A later record with the same Name replaces an earlier one; a record without Name is
            // stored under "".
            _feldElementeZustand[zustand.GetTextValue("Name", "")] = zustand;
        }
        _zustaendeGeladen.TrySetResult(true);
    }
    
    /// <summary>
    /// Laedt alle Lupenelement Records aus der Datenbank in die Feldelemente.
    /// </summary>
    private async void InitFeldElemente()
    {
        await _zustaendeGeladen.Task;
        var lupeElements = await Database.LoadRecords("Lupenelement");
        foreach (var lupeElementRecord in lupeElements.Values)
        {
            // Records without a Bereich or Name are skipped and get no element.
            if (lupeElementRecord.GetTextValue("Bereich", "") == ""
                || lupeElementRecord.GetTextValue("Name", "") == "")
                continue;

            try
            {
                // Typ must resolve through Type.GetType to a type with a constructor taking the
                // record. If it resolves to null, construction throws, or the result is not an
                // AbstractElement, the catch below logs the error and the loop moves on.
                var newElement = Activator.CreateInstance(Type.GetType(lupeElementRecord.GetTextValue("Typ", "")!), lupeElementRecord) as AbstractElement;
                // A duplicate name keeps the element already registered and skips creating state
                // for the new one.
                if (_feldElemente.ContainsKey(await newElement.GetElementName(false)))
                {
                    continue;
                }
                _feldElemente[await newElement.GetElementName(false)] = newElement;
                
                // An existing persisted state is reused; only elements without one get a new
                // record, which is saved and registered.
                if (_feldElementeZustand.ContainsKey(await newElement.GetElementName(false)))
                {
                    continue;
                }
                
                var zustand = new Record("FeldElementZustand");
                zustand.SetValue("Name", await newElement.GetElementName(false));
                Database.SaveRecord(zustand);
                
                _feldElementeZustand.Add(zustand.GetTextValue("Name", ""), zustand);
            }
            catch (Exception e)
            {
                Tool.Debug.WriteLine("Error: Kann Element nicht laden (Id: " + lupeElementRecord.Id + " Typ: " + lupeElementRecord.GetTextValue("Typ", "") + "): " + e.Message);
            }
        }
    }
    
    private async void InitDWege()
    {
        var tmp = await Database.LoadRecords("DWeg");
        
        foreach (var weg in tmp.Values)
        {
            if (!_dWege.ContainsKey(weg.GetTextValue("SignalController","")))
            {
                _dWege[weg.GetTextValue("SignalController", "")] = new List<Record>();
            }
            
            _dWege[weg.GetTextValue("SignalController", "")].Add(weg);
            // Count is read after the Add, so only the second and later overlaps get their Name
            // appended. Example: controller "S1" with overlaps "D1" and "D2" gives the keys "S1"
            // and "S1D2".
            _dWegeBySignalName[weg.GetTextValue("SignalController", "") + (_dWege[weg.GetTextValue("SignalController","")].Count > 1 ? weg.GetTextValue("Name", ""): "")] = weg;
            
            // Each overlap's elements are awaited in turn, so DWegeGeladen completes only after
            // the last overlap is loaded.
            _dWegElemente[weg.Id] = (await Database.LoadRecordsForParent("DWegElement", weg.Id, "Order", Database.ASC, Database.Numeric)).Values.ToList();
        }
        _dWegeGeladen.TrySetResult(true);
    }

    /// <summary>
    /// Completes once the overlaps and their elements are loaded.
    /// </summary>
    public Task DWegeGeladen => _dWegeGeladen.Task;

    public static FeldElementeManager GetInstance()
    {
        return _instance ??= new FeldElementeManager();
    }

    public Record GetFeldelementZustand(string element)
    {
        // Returns null for an unknown name; the update methods depend on that through ?. or an
        // explicit check.
        return !_feldElementeZustand.ContainsKey(element) ? null : _feldElementeZustand[element];
    }
    
    public AbstractElement GetFeldelement(string element)
    {
        return !_feldElemente.ContainsKey(element) ? null : _feldElemente[element];
    }

    public List<AbstractElement> GetFeldelemente()
    {
        return _feldElemente.Values.ToList();
    }
    
    public AbstractGleis GetGleis(string element)
    {
        // Null both for unknown names and for elements that are not AbstractGleis.
        return !_feldElemente.ContainsKey(element) || _feldElemente[element] is not AbstractGleis ? null : (AbstractGleis)_feldElemente[element];
    }

    public Record GetDWeg(string signal)
    {
        return _dWegeBySignalName.ContainsKey(signal) ? _dWegeBySignalName[signal] : null;
    }
    
    public List<Record> GetDWege(string signal)
    {
        // Returns a copy, so callers may add to it without changing the stored group.
        return _dWege.ContainsKey(signal) ? _dWege[signal].ToList() : new();
    }

    public List<Record> GetDWegElemente(string dweg)
    {
        // Returns the stored list itself, so changes that callers make to its records affect the
        // shared records.
        return _dWegElemente.ContainsKey(dweg) ? _dWegElemente[dweg] : new();
    }

    public void SendUpdateZustand(ReceiverCollection receiver, string element)
    {
        // Nothing is sent when the name has no element.
        GetFeldelement(element)?.SendZustand(receiver, GetFeldelementZustand(element));
    }

    /// <summary>
    /// This bool overload has no null check before sending. When the state is missing, ?. skips the
    /// write, but SendUpdateZustand still runs.
    /// </summary>
    public void UpdateFeldelementZustand(ReceiverCollection receiver, string element, string key, bool value, int? option = null)
    {
        GetFeldelementZustand(element)?.SetValue(key, value);
        UpdateOption(element, key, option);
        SendUpdateZustand(receiver, element);
    }

    public void SetFeldelementZustand(string element, string key, string value)
    {
        GetFeldelementZustand(element)?.SetValue(key, value);
    }
    
    public async void SetFeldelementZustand(AbstractElement element, string key, string value)
    {
        GetFeldelementZustand(await element.GetElementName(false))?.SetValue(key, value);
    }

    /// <summary>
    /// Wenn option eine Zahl hat, diese im Zustand mit dem _Option Suffix speichern
    /// </summary>
    /// <param name="element"></param>
    /// <param name="key"></param>
    /// <param name="option"></param>
    private void UpdateOption(string element, string key, int? option = null)
    {
        if (option != null)
        {
            // The option is stored under key + "Option". Example: key "BüStatus" with option 2
            // writes "BüStatusOption" = 2.
            GetFeldelementZustand(element)?.SetValue(key + "Option", option.Value);
        }
    }
    
    /// <param name="receiver"></param>
    /// <param name="element"></param>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <param name="option">Kann angegeben werden, wenn der key ein Suffix braucht, um die Nutzung einer Graphic zu ermöglichen</param>
    /// <remarks>Die Graphics-Nutzung ist z.B. fuer die BUeS wichtig</remarks>
    public void UpdateFeldelementZustand(ReceiverCollection receiver, string element, string key, string value, int? option = null)
    {
        // The string and int overloads write, store the option and send only when a state record
        // exists for the name.
        if (GetFeldelementZustand(element) != null)
        {
            GetFeldelementZustand(element)?.SetValue(key, value);
            UpdateOption(element, key, option);
            SendUpdateZustand(receiver, element);
        }
    }
    
    public void UpdateFeldelementZustand(ReceiverCollection receiver, string element, string key, int value, int? option = null)
    {
        if (GetFeldelementZustand(element) != null)
        {
            Tool.Debug.WriteLine("UpdateFeldelementZustand (2) " + element + " " + key + " = " + value);
            GetFeldelementZustand(element)?.SetValue(key, value);
            UpdateOption(element, key, option);
            SendUpdateZustand(receiver, element);
        }
    }
    
    public async void UpdateFeldelementZustand(ReceiverCollection receiver, AbstractElement element, string key, int value, int? option = null)
    {
        // async void: the name is resolved first, and the caller cannot await the update.
        UpdateFeldelementZustand(receiver, await element.GetElementName(false), key, value, option);
    }

    public void PersistZustaende()
    {
        foreach (var zustand in _feldElementeZustand.Values)
        {
            // Each record is saved on its own; there is no batching.
            Database.SaveRecord(zustand);
        }
    }

    public void ResetZustaende()
    {
        foreach (var zustand in _feldElementeZustand.Values)
        {
            // Clears signal aspects, switch, flank, start/target and crossing keys. It then resets
            // neighbour links and the reservation to "" and the route status to Frei before saving
            // everything.
            zustand.RemoveValue("HauptSignalbild");
            zustand.RemoveValue("VorSignalbild");
            zustand.RemoveValue("UmstellenGesperrt");
            zustand.RemoveValue("Umgestellt");
            zustand.RemoveValue("Flankenschutz");
            zustand.RemoveValue("StartSignal");
            zustand.RemoveValue("ZielSignal");
            zustand.RemoveValue("BüGesichert");
            zustand.RemoveValue("BüStatus");
            zustand.SetValue("ElementDavor", "");
            zustand.SetValue("ElementDanach", "");
            zustand.SetValue("ReserviertAuftrag", "");
            zustand.SetValue("FahrtrasseZustand", (int)Bedienplatz.Element.Status.GleisStatus.Frei);
        }
        PersistZustaende();
    }
    
    public void SendZustaende(ReceiverCollection receiver)
    {
        foreach (var zustand in _feldElementeZustand.Values)
        {
            // One update per state record; a state whose name has no element sends nothing.
            SendUpdateZustand(receiver, zustand.GetTextValue("Name", ""));
        }
    }
}
