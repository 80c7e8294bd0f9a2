/*
 * Singleton that builds route element lists from "Fahrstrasse" records. Each list is keyed as
 * start "." target, with the overlap name appended for every overlap after the first. Init waits
 * for FeldElementeManager's overlaps. Then, for each route and each overlap of its target element,
 * it joins the route's own elements (numeric Order, IsDWeg false) with that overlap's elements.
 * Overlap elements are also collected per target key, and the target signal is recorded per key.
 * Init is async void and started from the constructor, so lookups made before it finishes find no
 * entries. IsLastGleis and SetFahrstrasseZustand read these results and push state through
 * FeldElementeManager to UZRechner's receivers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ESTW.Bedienplatz.Element;
using ESTW.Bedienplatz.Element.Lupe.Gleis;
using ESTW.Bedienplatz.Element.Status;
using ESTW.UZ.Bedienauftrag;
using ESTW.UZ.Stellauftrag;
using Shared.Database;

namespace ESTW.UZ;

/// <summary>
/// Loads each route once per overlap of its destination signal. Element order follows their
/// "Order", with overlap elements appended at the end.
/// </summary>
public class FahrstrassenManager : AbstractStrassenManager
{
    private static FahrstrassenManager? _instance;

    /// <summary>
    /// Overlap elements per target key (target name, plus the overlap Name for later overlaps);
    /// every route ending at that target appends its overlap's elements to the same list.
    /// </summary>
    private readonly Dictionary<string, List<Record>> _dweg_elemente = new();
    private readonly Dictionary<string, Record> _dwege = new();

    /// <summary>
    /// Target element name per route key, read by GetZielSignal.
    /// </summary>
    protected Dictionary<string, string> _zielsignale = new();

    private FahrstrassenManager()
    {
        Init("Fahrstrasse", "FahrstrasseElement", ".");
    }

    protected override async void Init(string typ, string elementTyp, string separator)
    {
        var strassen = await Database.LoadRecords(typ);
        // Each route takes its destination's overlaps, so these must be loaded first.
        await FeldElementeManager.GetInstance().DWegeGeladen;

        foreach (var strasse in strassen.Values)
        {
            // GetDWege returns a copy, so the placeholder added below does not change
            // FeldElementeManager's stored list.
            var dwege = FeldElementeManager.GetInstance().GetDWege(strasse.GetTextValue("ZielElement", ""));
            
            // A target without overlaps gets one unsaved placeholder named "D", so the loop below
            // still builds one entry for the route.
            if(dwege.Count == 0)
            {
                var d = new Record("DWeg");
                d.SetValue("Name", "D");
                dwege.Add(d);
            }

            foreach (var dweg in dwege)
            {
                var ziel = strasse.GetTextValue("ZielElement", "");
                // Only overlaps after the first get their Name appended. Example: target "A" with
                // overlaps "D1" and "D2" gives the ziel values "A" and "AD2".
                if (dweg != dwege.First())
                {
                    ziel += dweg.GetTextValue("Name", "");
                }
                
                
                var tmp = new List<Record>();

                // Elemente der Fahrstrasse laden
                foreach (var element in (await Database.LoadRecordsForParent(elementTyp, strasse.Id, "Order", Database.ASC, Database.Numeric)).Values)
                {
                    // Route elements are assigned to the start signal, while overlap elements
                    // below are assigned to the target signal.
                    element.SetValue("SignalZugehoerigkeit", strasse.GetTextValue("StartElement", ""));
                    element.SetValue("IsDWeg", false);
                    tmp.Add(element);
                }

                // Elemente vom DWeg holen und anhängen
                foreach (var dwegElement in FeldElementeManager.GetInstance().GetDWegElemente(dweg.Id))
                {
                    dwegElement.SetValue("SignalZugehoerigkeit", strasse.GetTextValue("ZielElement", ""));
                    tmp.Add(dwegElement);
                    
                    if (!_dweg_elemente.TryGetValue(ziel, out var dwegEntry))
                    {
                        dwegEntry = new List<Record>();
                        _dweg_elemente[ziel] = dwegEntry;
                    }
                    dwegEntry.Add(dwegElement);
                }

                // The constructor passes ".", which matches the literal "." that GetKey uses for
                // lookups.
                var key = strasse.GetTextValue("StartElement", "") + separator + ziel;
                
                // Dictionary.Add throws ArgumentException if two route/overlap combinations
                // produce the same key.
                _strassen.Add(key, tmp);
                _zielsignale[key] = strasse.GetTextValue("ZielElement", "");
            }
        }

        Tool.Debug.WriteLine("Loaded " + _strassen.Count + " " + typ, "AbstractStrassenManager." + typ);
    }

    protected override string GetKey(string start, string ende)
    {
        return start + "." + ende;
    }

    public string? GetZielSignal(string start, string ende)
    {
        return !_zielsignale.TryGetValue(GetKey(start, ende), out var zeil) ? null : zeil;
    }

    public static FahrstrassenManager GetInstance()
    {
        return _instance ??= new FahrstrassenManager();
    }
    
    public List<Record> GetDWeg(string zielSignal)
    {
        return !_dwege.ContainsKey(zielSignal) ? new() : _dweg_elemente[zielSignal];
    }
    
    public List<Record> GetDWegElemente(string zielSignal)
    {
        return !_dweg_elemente.ContainsKey(zielSignal) ? new() : _dweg_elemente[zielSignal];
    }

    /// <summary>
    /// Walks the route in stored order and keeps the last track element that is not in an overlap,
    /// then compares its name with gleis. Records without an IsDWeg value (the overlap elements)
    /// default to true and are skipped. The method returns false when the route or such a track is
    /// missing.
    /// </summary>
    public async Task<bool> IsLastGleis(string startSignal, string zielSignal, string gleis)
    {
        var strecke = GetStrasse(startSignal, zielSignal);

        if (strecke != null)
        {
            // Letztes Gleisbloch davor ermitteln
            AbstractGleis? tmp = null;
            foreach (var record in strecke)
            {
                if(!record.GetBoolValue("IsDWeg", true))
                {
                    var gl = FeldElementeManager.GetInstance().GetGleis(record.GetTextValue("Element", ""));
                    if (gl != null)
                    {
                        tmp = gl;
                    }
                }
            }
                
            // Ist das letzte Gleisbloch das gewünschte?
            if (tmp != null)
            {
                return await tmp.GetElementName(false) == gleis;
            }
        }

        return false;
    }

    public void SetFahrstrasseZustand(string element, GleisStatus status)
    {
        // Stores the status as an int under "FahrtrasseZustand" and sends the element's state to
        // UZRechner's receivers.
        FeldElementeManager.GetInstance().UpdateFeldelementZustand(UZRechner.GetInstance().GetReceiverCollection(), element, "FahrtrasseZustand", (int) status);
    }
    
    /// <summary>
    /// async void: the element name is resolved first, and callers cannot await the update.
    /// </summary>
    public async void SetFahrstrasseZustand(AbstractElement element, GleisStatus status)
    {
        FeldElementeManager.GetInstance().UpdateFeldelementZustand(UZRechner.GetInstance().GetReceiverCollection(), await element.GetElementName(false), "FahrtrasseZustand", (int) status);
    }
}
