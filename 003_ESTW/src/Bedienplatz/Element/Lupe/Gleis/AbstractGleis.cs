/*
 * Models a track piece that links to the neighbouring track at its entry and exit ends and spreads
 * state changes across the whole connected run. Neighbours are found in two passes. First
 * UpdateKoordinaten registers both end coordinates with the Lupe, then UpdateNachbarn looks those
 * coordinates up and links pairs. GetNachbarn walks the links recursively and collects the
 * connected set. SetStatus, SetGesperrt and SetAusgewaehlt push the new value to every member of
 * that set, the calling track included. ResetNachbarn clears the links before a fresh pass.
 */
using ESTW.Bedienplatz.Element.Status;
using ESTW.Bedienplatz.View.Lupe;
using ESTW.Tool;
using Shared.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace ESTW.Bedienplatz.Element.Lupe.Gleis {
	public abstract class AbstractGleis : AbstractLupeElement, GleisInterface {
		protected GleisStatus Status = GleisStatus.Unbekannt;
		protected string Zugnummer = "";
		protected string Sperrtext = "";

		/// <summary>
		/// Links to the adjacent track at each end; null until UpdateNachbarn finds a partner at
		/// that end's coordinate.
		/// </summary>
		public GleisInterface? NachbarEingang, NachbarAusgang;


		public AbstractGleis(Record record) : base(record) {
		}

		public AbstractGleis(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null, ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb) {
		}

		public abstract (int?, int?) GetKoordinatenEingang();
		public abstract (int?, int?) GetKoordinatenAusgang();

		/// <summary>
		/// Registers each end coordinate together with a setter and getter for the matching
		/// neighbour field, so another track that meets this end can later link itself in through
		/// UpdateNachbarn.
		/// </summary>
		public virtual void UpdateKoordinaten(bool debug = false) {
			Lupe?.AddGleisToKoordinatenListe(GetKoordinatenEingang(), new GleisEntry(this, s => NachbarEingang = s, () => NachbarEingang));
			Lupe?.AddGleisToKoordinatenListe(GetKoordinatenAusgang(), new GleisEntry(this, s => NachbarAusgang = s, () => NachbarAusgang));
		}

		public virtual void UpdateNachbarn(bool debug = false) {
			if (NachbarEingang == null) {
				// The lookup receives this track as well as the coordinate it looks for.
				var eingangPair = Lupe?.GetGleisCallbackByPosition(GetKoordinatenEingang(), this);

				// Links only when the entry found at the coordinate has a free slot: Set(this)
				// fills the other track's field for that end, and this track stores the other as
				// its own neighbour, so both sides point at each other.
				if (eingangPair != null && eingangPair.Get() == null) {
					eingangPair.Set(this);
					NachbarEingang = eingangPair.Gleis;
				} else {
					if (debug) Debug.WriteLine($"Eingang not Found on : {GetKoordinatenEingang().Item1}/{GetKoordinatenEingang().Item2}");
				}
			}

			if (NachbarAusgang == null) {
				var ausgangPair = Lupe?.GetGleisCallbackByPosition(GetKoordinatenAusgang(), this);
				if (ausgangPair != null && ausgangPair?.Get() == null) {
					ausgangPair.Set(this);
					NachbarAusgang = ausgangPair.Gleis;
				} else {
					if (debug) Debug.WriteLine($"Ausgang not Found on : {GetKoordinatenAusgang().Item1}/{GetKoordinatenAusgang().Item2}");
				}
			}
		}

		public virtual void ResetNachbarn(bool debug = false) {
			NachbarEingang = null;
			NachbarAusgang = null;
		}

		/// <summary>
		/// Matches on record Id, ignoring case, rather than on object identity; a null list counts
		/// as not containing the element.
		/// </summary>
		protected bool InList(List<GleisInterface>? tmp, GleisInterface element) {
			return tmp != null && tmp.Any(g => string.Equals(g.GetRecord().Id, element.GetRecord().Id, StringComparison.OrdinalIgnoreCase));
		}

		protected void AddEingang(List<GleisInterface> tmp, bool fuerAuswahl) {
			if (this.NachbarEingang == null) return;
			// The membership check happens before the recursive call, which stops the walk from
			// looping when tracks link back to one another.
			if (InList(tmp, this.NachbarEingang)) return;
			tmp?.Add(this.NachbarEingang);
			this.NachbarEingang.GetNachbarn(tmp, fuerAuswahl);
		}

		protected void AddAusgang(List<GleisInterface> tmp, bool fuerAuswahl) {
			if (this.NachbarAusgang == null) return;
			if (InList(tmp, this.NachbarAusgang)) return;
			tmp?.Add(this.NachbarAusgang);
			this.NachbarAusgang.GetNachbarn(tmp, fuerAuswahl);
		}

		/// <summary>
		/// Builds the connected set depth first: the entry side first, then this track if it is not
		/// already present, then the exit side. Each track appears once by Id, so calling it on any
		/// member of a run yields the same members.
		/// </summary>
		public virtual List<GleisInterface> GetNachbarn(List<GleisInterface>? tmp = null, bool fuerAuswahl = false) {
			tmp ??= new List<GleisInterface>();

			AddEingang(tmp, fuerAuswahl);

			if (!InList(tmp, this)) {
				tmp.Add(this);
			}

			AddAusgang(tmp, fuerAuswahl);

			return tmp;
		}

		/// <summary>
		/// Returns the first track in the connected set whose record has both Bereich and Name
		/// filled; the result is null if none qualifies or if that track is not an AbstractGleis.
		/// </summary>
		public AbstractGleis? GetParent() {
			foreach (var gleis in GetNachbarn(null)) {
				if (gleis.GetRecord().GetTextValue("Bereich", "") != "" && gleis.GetRecord().GetTextValue("Name", "") != "") {
					return gleis as AbstractGleis;
				}
			}

			return null;
		}

		public override async Task<string> GetElementName(bool useIdWhenEmpty = false) {
			if (Record.GetTextValue("Bereich", "") != "" && Record.GetTextValue("Name", "") != "") {
				var bereich = await Shared.Database.Database.LoadRecord("Bereich", Record.GetTextValue("Bereich", ""), false);
				// Example: a Bereich record with Nummer "12" and a track Name "3" gives "12G3". If
				// the Bereich record does not load, the null concatenates as empty and the result
				// is "G3".
				return bereich?.GetTextValue("Nummer", "") + "G" + Record.GetTextValue("Name", "");
			}

			if (useIdWhenEmpty)
				return Record.Typ + "#" + Record.Id.ToString();

			return "";
		}

		public void SetZugnummer(string zugnummer) {
			Zugnummer = zugnummer;
			Redraw();
		}

		public virtual void ApplyGesperrt(string sperrtext) {
			Debug.WriteLine("ApplyGesperrt: " + sperrtext, Record);
			this.Sperrtext = sperrtext;
			Redraw();
		}

		public void SetGesperrt(string sperrtext) {
			// GetNachbarn includes this track, so it receives ApplyGesperrt along with its
			// neighbours.
			foreach (var nachbar in GetNachbarn()) {
				nachbar.ApplyGesperrt(sperrtext);
			}
		}

		public virtual void ApplyStatus(GleisStatus status) {
			this.Status = status;
			Redraw();
		}

		public virtual void SetStatus(GleisStatus status, int option = 0) {
			// Tracks without track clear detection can only report Belegt; any other status is
			// turned into Unbekannt before it is spread.
			if (Record.GetBoolValue("KeineFreimeldeanlage") && status != GleisStatus.Belegt)
				status = GleisStatus.Unbekannt;
			this.Status = status;
			// The status is applied to every connected track, this one included, and each of them
			// redraws.
			foreach (var nachbar in GetNachbarn()) {
				nachbar.ApplyStatus(status);
			}
		}

		public GleisStatus GetStatus() {
			return Status;
		}

		public void ApplyAusgewaehlt(AuswahlStatus auswahlStatus) {
			Auswahl = auswahlStatus;
			Redraw();
		}

		public override void SetAusgewaehlt(AuswahlStatus auswahlStatus, int option = 0) {
			Auswahl = auswahlStatus;
			Redraw();
			// Each connected track must be an AbstractGleis, or the cast throws
			// InvalidCastException; this track is redrawn a second time here because it is also in
			// the set.
			foreach (var nachbar in GetNachbarn()) {
				((AbstractGleis)nachbar).ApplyAusgewaehlt(auswahlStatus);
			}
		}
	}
}
