/*
 * Represents the CD half of a double slip switch as its own selectable element, while the switch
 * state itself lives in a parent DKWeiche. SetParent must run before any Set method, since each
 * one forwards to that parent and would hit a null reference otherwise. GetElementName builds the
 * displayed name from the record's area and name fields, with a CD suffix.
 */
using ESTW.Bedienplatz.Element.Status;
using ESTW.Bedienplatz.View.Lupe;
using Shared.Database;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ESTW.Bedienplatz.Element.Lupe.Gleis
{
    public class DKWeicheCD : AbstractWeiche, WeicheInterface, GleisInterface
    {
        /// <summary>
        /// Parent switch that receives every forwarded state change; it stays null until SetParent
        /// is called.
        /// </summary>
        private DKWeiche _parent;

        public DKWeicheCD(Record record) : base(record)
        {
        }

        public DKWeicheCD(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null, ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb)
        {
            // Only this constructor registers the element with the given Lupe; the record-only
            // constructor does not.
            lupe.AddElement(this);
        }

        public void SetParent(DKWeiche parent)
        {
            _parent = parent;
        }
        public override void Remove()
        {
            
        }

        public override void Redraw()
        {
            
        }

        public void UpdateNachbarn(bool debug = false)
        {
            
        }

        public void ResetNachbarn(bool debug = false)
        {
            
        }

        public void UpdateKoordinaten(bool debug = false)
        {
            
        }

        public override (int?, int?) GetKoordinatenEingang()
        {
            return (0, 0);
        }

        public override (int?, int?) GetKoordinatenAusgang()
        {
            return (0, 0);
        }

        public List<GleisInterface> GetNachbarn(List<GleisInterface>? tmp = null, bool fuerMarkierung = false)
        {
            return tmp!;
        }

        public void ApplyAusgewaehlt(Record record)
        {
            
        }

        public void ApplyStatus(GleisStatus status)
        {
            
        }

        public void ApplyGesperrt(string sperrtext)
        {
            
        }

        public override async Task<string> GetElementName(bool useIdWhenEmpty = false)
        {
            // A name is built only when both Bereich and Name are non-empty. For example, a
            // Bereich record with Nummer "12" and Name "5" gives "12W5CD". If the Bereich record
            // fails to load, the null-conditional yields null, which concatenates as empty, giving
            // "W5CD".
            if (Record.GetTextValue("Bereich", "") != "" && Record.GetTextValue("Name", "") != "")
            {
                return (await Database.LoadRecord("Bereich", Record.GetTextValue("Bereich", ""), false))?.GetTextValue("Nummer", "")
                    + "W" + Record.GetTextValue("Name", "")
                    + "CD";
            }
            else if (useIdWhenEmpty)
            {
                // Fallback from type and id, e.g. type "X" with id 7 gives "X#7CD".
                return Record.Typ + "#" + Record.Id + "CD";
            }
            else
            {
                return "";
            }
        }

        public void SetUmgestellt(bool umgestellt)
        {
            // The parent stores the state through its CD-specific setter, so this half keeps no
            // flag of its own.
            _parent.SetUmgestelltCD(umgestellt);
        }

        public void SetFlankenschutz(bool flankenschutz)
        {
            _parent.SetFlankenschutzCD(flankenschutz);
        }

        public void SetUmstellenGesperrt(bool gesperrt)
        {
            _parent.SetUmstellenGesperrtCD(gesperrt);
        }

        public void SetStatus(GleisStatus status)
        {
            // The status is passed on together with a fixed second argument of 0.
            _parent.SetStatus(status, 0);
        }

        public void SetGesperrt(string sperrtext)
        {
            _parent.SetGesperrt(sperrtext);
        }
    }
}
