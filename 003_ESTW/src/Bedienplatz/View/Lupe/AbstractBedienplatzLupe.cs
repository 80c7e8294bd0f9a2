/*
 * Loads the "Lupenelement" child records of this view's record, draws each as an element, then
 * indexes the elements by full name and links track neighbours. Each Set method looks an element
 * up by full name, casts it to the kind it needs, applies the state and returns whether the name
 * was found. SetBüStatus is the exception and matches by type. InitializeElemente and
 * UpdateElementSpeicher are async void. The name index therefore fills only after their awaits
 * finish, and lookups made earlier return false.
 */
using ESTW.Bedienplatz.Element;
using ESTW.Bedienplatz.Element.Lupe.Gleis;
using ESTW.Bedienplatz.Element.Lupe.Misc;
using ESTW.Bedienplatz.Element.Lupe.Signal;
using ESTW.Tool;
using Shared;
using Shared.Database;
using ESTW.Bedienplatz.Element.Status;
using System.Collections.Generic;

namespace ESTW.Bedienplatz.View.Lupe;

public abstract class AbstractBedienplatzLupe : AbstractLupe, ILocalMessageHandler, IServerMessageHandler
{
    /// <summary>
    /// Maps each element's full name from GetElementName(true) to the element. Only
    /// UpdateElementSpeicher fills it, and nothing removes entries.
    /// </summary>
    private readonly Dictionary<string, AbstractElement> _elementeByName = new Dictionary<string, AbstractElement>();

    protected AbstractBedienplatzLupe(Bildschirm bildschirm, Record record) : base(bildschirm, record)
    {
    }

    protected override async void InitializeElemente()
    {
        // Any failure in loading, drawing or neighbour linking is written to debug output, because
        // an async void method has no caller to receive it.
        try
        {
            var elements = await Shared.Database.Database.LoadRecordsForParent("Lupenelement", Record.Id);

            foreach (Record childRecord in elements.Values)
            {
                var element = DrawRecord(childRecord);
                if (element != null)
                    Elemente.Add(element);
            }

            // Not awaited, so UpdateNachbarn starts while the name index may still be filling.
            UpdateElementSpeicher();
            UpdateNachbarn();
        }
        catch (System.Exception ex)
        {
            Debug.WriteLine(ex.Message + ex.StackTrace);
        }
    }

    private async void UpdateElementSpeicher()
    {
        // Names are awaited one by one in Elemente order. With a duplicate name, the element later
        // in the list wins.
        foreach (AbstractElement element in Elemente)
        {
            // A duplicate name replaces the earlier entry instead of throwing inside async void.
            _elementeByName[await element.GetElementName(true)] = element;
        }
    }

    protected AbstractElement GetElementFromFullName(string fullName)
    {
        if (_elementeByName.TryGetValue(fullName, out AbstractElement element))
        {
            return element;
        }

        return null;
    }
    
    public bool SetStatusGleis(string element, GleisStatus status, int option = 0)
    {
        // The name must belong to a track element. The direct cast accepts only AbstractGleis or
        // null, and null means the name is unknown.
        AbstractGleis gleisElement = (AbstractGleis)GetElementFromFullName(element);
        if (gleisElement != null)
        {
            gleisElement.SetStatus(status, option);
            return true;
        }

        return false;
    }
    
    public bool SetZugnummer(string element, string zugnummer)
    {
        AbstractGleis gleisElement = (AbstractGleis)GetElementFromFullName(element);
        if (gleisElement != null)
        {
            gleisElement.SetZugnummer(zugnummer);
            return true;
        }

        return false;
    }

    public bool SetGleisGesperrt(string element, string text)
    {
        AbstractGleis gleisElement = (AbstractGleis)GetElementFromFullName(element);
        if (gleisElement != null)
        {
            Debug.WriteLine("SetGleisGesperrt: " + text, "BedienplatzLokal");
            gleisElement.SetGesperrt(text);
            return true;
        }

        return false;
    }
    
    public bool SetUmgestellt(string element, bool umgestellt)
    {
        // The same rule applies to the switch setters: the named element must implement
        // WeicheInterface.
        WeicheInterface weichenElement = (WeicheInterface)GetElementFromFullName(element);
        if (weichenElement != null)
        {
            weichenElement.SetUmgestellt(umgestellt);
            return true;
        }

        return false;
    }
    
    public bool SetFlankenschutz(string element, bool flankenschutz)
    {
        WeicheInterface weichenElement = (WeicheInterface)GetElementFromFullName(element);
        if (weichenElement != null)
        {
            weichenElement.SetFlankenschutz(flankenschutz);
            return true;
        }

        return false;
    }
    
    public bool SetUmstellenGesperrt(string element, bool gesperrt)
    {
        WeicheInterface weichenElement = (WeicheInterface)GetElementFromFullName(element);
        if (weichenElement != null)
        {
            weichenElement.SetUmstellenGesperrt(gesperrt);
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Sets the main and distant signal aspects in one call on the named SignalInterface element.
    /// </summary>
    public bool SetSignalBild(string element, SignalStatus hauptsignalStatus, SignalStatus vorsignalStatus)
    {
        SignalInterface signal = (SignalInterface) GetElementFromFullName(element);
        if (signal != null)
        {
            signal.SetSignalbild(hauptsignalStatus, vorsignalStatus);
            return true;
        }

        return false;
    }
    
    public bool SetSignalGesperrt(string element, bool gesperrt)
    {
        var ss =(SignalInterface) GetElementFromFullName(element);
        if (ss != null)
        {
            ss.SetStellenGesperrt(gesperrt);
            return true;
        }

        return false;
    }

    public bool SetBüStatus(string element, BÜStatus status)
    {
        var found = false;

        // Unlike the other setters, this matches by type. Every Bahnübergang in Elemente gets the
        // status, and the result is true when there was at least one.
        foreach (var elem in Elemente)
        {
            if (elem is Bahnübergang)
            {
                ((Bahnübergang)elem).SetBüStatus(status);
                found = true;
            }
        }

        return found;
    }

    public bool SetAusgewaehlt(string element, AuswahlStatus typ, int option = 0)
    {
        // Works for any element kind, since no cast is needed. The option is passed through
        // unchanged.
        AbstractElement elem = GetElementFromFullName(element);
        if (elem != null)
        {
            elem.SetAusgewaehlt(typ, option);
            return true;
        }

        return false;
    }
}
