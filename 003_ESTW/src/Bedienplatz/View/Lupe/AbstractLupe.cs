/*
 * Base for views whose elements are built from database records by reflection and drawn onto
 * ElementeCanvas. The constructor starts the subclass's InitializeElemente, which draws records
 * through DrawRecord and then calls UpdateNachbarn. UpdateNachbarn rebuilds KoordinatenListe, a
 * map from grid coordinates to the track entries at each point. It resets every track, lets each
 * track register its coordinates, then lets each track resolve neighbours from the complete map.
 * Finally it applies ZustandVererben links. Lookup helpers scan Elemente linearly by record id,
 * name or interface.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ESTW.Bedienplatz.Element;
using ESTW.Bedienplatz.Element.Lupe.Gleis;
using ESTW.Bedienplatz.Element.Lupe.Misc;
using ESTW.Bedienplatz.Element.Lupe.Signal;
using ESTW.Tool;
using Shared;
using Shared.Database;

namespace ESTW.Bedienplatz.View.Lupe;

public abstract class AbstractLupe : AbstractElementbereich
{
    public const int RasterSize = 14;
    protected List<AbstractElement> Elemente = new List<AbstractElement>();
    public Window CurrentEditWindow;


    /// <summary>
    /// Null until the first UpdateNachbarn. AddGleisToKoordinatenListe and
    /// GetGleisCallbackByPosition depend on it having been built.
    /// </summary>
    protected Dictionary<(int? X, int? Y), List<GleisEntry>> KoordinatenListe;

    protected abstract void ElementLeftClickCallback(AbstractElement clicked, object sender,
        System.Windows.Input.MouseButtonEventArgs e);

    protected abstract void ElementRightClickCallback(AbstractElement clicked, object sender,
        System.Windows.Input.MouseButtonEventArgs e);

    public event EventHandler<AbstractElement> OnElementSelected;

    /// <summary>
    /// One-shot: the handler is invoked once, then all subscribers are removed. The true result
    /// tells the click handler to stop.
    /// </summary>
    protected bool RaiseOnElementSelected(AbstractElement arg)
    {
        if (OnElementSelected != null)
        {
            OnElementSelected?.Invoke(this, arg);
            OnElementSelected = null;
            return true;
        }

        return false;
    }
    
    public AbstractLupe(Bildschirm bildschirm, Record record) : base(bildschirm, record)
    {
        // Virtual call from the base constructor: the override runs before any derived constructor
        // body. It can rely on the canvases and Record set by AbstractElementbereich.
        InitializeElemente();
    }

    public AbstractElement GetElementById(string findId)
    {
        foreach (AbstractElement element in Elemente)
        {
            if (element.Record.Id == findId)
            {
                return element;
            }
        }

        return null;
    }

    /// <summary>
    /// Compares the short name from GetElementName(false), unlike the full-name index, and awaits
    /// each element in turn. The first match wins.
    /// </summary>
    public async Task<AbstractElement> GetElementFromName(string name)
    {
        foreach (AbstractElement tmp in Elemente)
        {
            if (name == await tmp.GetElementName(false))
            {
                return tmp;
            }
        }

        return null;
    }

    public GleisInterface GetGleisById(string find_id)
    {
        AbstractElement element = GetElementById(find_id);

        if (element is GleisInterface)
        {
            return (GleisInterface)element;
        }

        return null;
    }

    public List<GleisInterface> GetGleisElemente()
    {
        List<GleisInterface> tmp = new List<GleisInterface>();
        foreach (AbstractElement abstractElement in Elemente)
        {
            if (abstractElement is GleisInterface)
            {
                tmp.Add((GleisInterface)abstractElement);
            }
        }

        return tmp;
    }

    public List<SignalInterface> GetSignalElemente()
    {
        List<SignalInterface> tmp = new List<SignalInterface>();
        foreach (AbstractElement abstractElement in Elemente)
        {
            if (abstractElement is SignalInterface)
            {
                tmp.Add((SignalInterface)abstractElement);
            }
        }

        return tmp;
    }

    public GleisEntry GetGleisCallbackByPosition((int? X, int? Y) koordinaten, GleisInterface current)
    {
        // A missing coordinate or (0, 0) counts as no position and yields null.
        if (koordinaten.X == null || koordinaten.Y == null || (koordinaten.X == 0 && koordinaten.Y == 0))
        {
            return null;
        }

        // The coordinates must already be a key, since the indexer has no fallback. The result is
        // the first entry there owned by a track other than current.
        foreach (GleisEntry gleisEntry in KoordinatenListe[koordinaten])
        {
            if (gleisEntry.Gleis != current)
            {
                return gleisEntry;
            }
        }

        return null;
    }

    public bool CheckPositionIsFree(AbstractElement element)
    {
        foreach (AbstractElement elemente in Elemente)
        {
            // A clash needs a different record at the same X and Y whose element disallows
            // duplicates. A Zentralblock being checked is always free.
            if (!(element is Zentralblock) && elemente.Record.Id != element.Record.Id &&
                !elemente.AllowDuplicateItems() &&
                elemente.Record.GetNumberValue("X") == element.Record.GetNumberValue("X") &&
                elemente.Record.GetNumberValue("Y") == element.Record.GetNumberValue("Y"))
            {
                return false;
            }
        }

        return true;
    }

    public void AddElement(AbstractElement element)
    {
        Elemente.Add(element);
    }

    public void AddGleisToKoordinatenListe((int? X, int? Y) koordinaten, GleisEntry entry)
    {
        // Null coordinates are ignored. Each point gets its own list on first use, so several
        // tracks can share it.
        if (koordinaten.X == null || koordinaten.Y == null)
        {
            return;
        }

        if (!KoordinatenListe.ContainsKey(koordinaten))
        {
            KoordinatenListe[koordinaten] = new List<GleisEntry>();
        }

        KoordinatenListe[koordinaten].Add(entry);
    }

    protected AbstractElement DrawRecord(Record record, Canvas overwriteCanvas = null,
        ElementLeftClickCallback overwriteElementLeftClickCallback = null)
    {
        try
        {
            // Typ must hold a type name that Type.GetType resolves, with a constructor taking the
            // lupe, canvas, record and both click callbacks. An unresolved name throws, and that
            // error is caught and logged, so the method returns null.
            if (Activator.CreateInstance(Type.GetType(record.GetTextValue("Typ")),
                    this,
                    overwriteCanvas ?? ElementeCanvas,
                    record,
                    overwriteElementLeftClickCallback ?? new ElementLeftClickCallback(ElementLeftClickCallback),
                    new ElementRightClickCallback(ElementRightClickCallback)) is AbstractElement element)
            {
                element.Redraw();
                return element;
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine("Error: Kann Element nicht zeichnen! (Id: " + record.Id + " Typ: " + record.GetTextValue("Typ") +
                      "): " + ex.Message);
        }
        
        return null;
    }

    protected void UpdateNachbarn()
    {
        try
        {
            // The order matters: all neighbours are reset and all coordinates registered before
            // any track resolves neighbours, so each track sees the complete map.
            foreach (GleisInterface gleis in GetGleisElemente())
            {
                gleis.ResetNachbarn(false);
            }

            KoordinatenListe = new Dictionary<(int? X, int? Y), List<GleisEntry>>();

            foreach (GleisInterface element in GetGleisElemente())
            {
                element.UpdateKoordinaten(false);
            }

            foreach (GleisInterface element in GetGleisElemente())
            {
                element.UpdateNachbarn(false);
            }

            // Runs last because it fills entries that neighbour resolution left empty.
            UpdateInheritances();
        }
        catch (Exception)
        {
            Debug.WriteLine("Error: Fehler beim aktualisieren der Nachbarn!");
        }
    }

    private void UpdateInheritances()
    {
        try
        {
            foreach (GleisInterface gleis in GetGleisElemente())
            {
                // ZustandVererben holds the record id of the heir track. Empty text means the
                // track has none.
                if (gleis.GetRecord().GetTextValue("ZustandVererben") != "")
                {
                    GleisInterface erbe = GetGleisById(gleis.GetRecord().GetTextValue("ZustandVererben"));

                    if (erbe != null)
                    {
                        // Links both ways. The track is put into the heir's first empty entry at
                        // its entrance, or else its exit. Only if that succeeds is the heir put
                        // into the track's own first empty entry.
                        if (UpdateInheritatedReferences(gleis, erbe, erbe.GetKoordinatenEingang()) ||
                            UpdateInheritatedReferences(gleis, erbe, erbe.GetKoordinatenAusgang()))
                        {
                            GleisEntry empty = GetEmptyReferenceRecord(gleis.GetKoordinatenEingang(), gleis);
                            empty ??= GetEmptyReferenceRecord(gleis.GetKoordinatenAusgang(), gleis);

                            empty?.Set(erbe);
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            Debug.WriteLine("Error: Fehler beim aktualisieren der Direktvererbungen!");
        }
    }

    private GleisEntry GetEmptyReferenceRecord((int? X, int? Y) koordinaten, GleisInterface find)
    {
        if (!KoordinatenListe.TryGetValue(koordinaten, out List<GleisEntry> list))
        {
            return null;
        }

        foreach (GleisEntry gleisEntry in list)
        {
            // An entry counts as empty when Get() returns null, and it must belong to the track
            // with find's record id.
            if (find.GetRecord().Id == gleisEntry.Gleis.GetRecord().Id && gleisEntry.Get() == null)
            {
                return gleisEntry;
            }
        }

        return null;
    }

    private bool UpdateInheritatedReferences(GleisInterface gleisElement, GleisInterface erbe,
        (int? X, int? Y) koordinaten)
    {
        GleisEntry empty = GetEmptyReferenceRecord(koordinaten, erbe);
        if (empty == null)
        {
            return false;
        }

        empty.Set(gleisElement);
        return true;
    }
    
    /// <summary>
    /// No-op by default. Subclasses override it to redraw their elements.
    /// </summary>
    public virtual void RefreshElements() {}

    public virtual bool IsEdit()
    {
        return false;
    }
}
