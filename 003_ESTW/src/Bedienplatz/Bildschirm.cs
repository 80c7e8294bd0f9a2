/*
 * Shows one view at a time in a borderless black window sized from a Monitor record. The views are
 * built from a view type given by its name. CreateViews must run first: it resolves the type and
 * builds a view for each Lupe record. ShowOnBildSchirm then swaps the window content to the chosen
 * view's canvas and raises ViewChanged. Each status setter passes its message to every view and
 * reports whether any of them knew the element. GetRecord and GetMainCanvas follow whichever view
 * is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ESTW.Bedienplatz.Element.Status;
using ESTW.Bedienplatz.View;
using ESTW.Tool;
using Shared.Database;

namespace ESTW.Bedienplatz
{
    /// <summary>
    /// One borderless window per Monitor record, sized from the record. It holds one view (e.g. a
    /// BedienplatzLokal) for each Lupe record, shows one of them at a time and hands every status
    /// message to all its views.
    /// </summary>
    public class Bildschirm : Window, ILocalMessageHandler
    {
        private readonly Record _monitor;
        /// <summary>
        /// Views built so far, at most one per record type and id. GetOrCreateView fills this list
        /// and searches it from the start.
        /// </summary>
        private readonly List<AbstractElementbereich> _views = new();
        /// <summary>
        /// Null until ShowOnBildSchirm first succeeds. Until then GetRecord falls back to the
        /// monitor record and GetMainCanvas returns null.
        /// </summary>
        private AbstractElementbereich? _aktuelleView;
        /// <summary>
        /// Stays null when CreateViews has not run or could not resolve the name, and then no view
        /// is ever created.
        /// </summary>
        private Type? _viewTyp;

        /// <summary>
        /// Raised with ViewChangedEventArgs (monitor record, shown record).
        /// </summary>
        public event EventHandler ViewChanged;

        public Bildschirm(Record monitor)
        {
            _monitor = monitor;
            Title = monitor.GetTextValue("Name", "");
            // The views size their canvases from Width/Height, so they are set before CreateViews.
            Width = monitor.GetNumberValue("Width", 0);
            Height = monitor.GetNumberValue("Height", 0);
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            Background = Brushes.Black;
        }

        /// <summary>
        /// Creates a view of the given type (full type name) for every Lupe record.
        /// </summary>
        public async void CreateViews(string viewTyp)
        {
            // Type.GetType resolves a bare full name only in the calling assembly or the core
            // library; types in other assemblies need an assembly-qualified name.
            _viewTyp = Type.GetType(viewTyp);
            if (_viewTyp == null)
            {
                Debug.WriteLine("View " + viewTyp + " nicht gefunden!", "Bildschirm");
                return;
            }

            // As async void, the method returns to its caller at this await, so views may still be
            // missing when it returns. ShowOnBildSchirm then creates the one it needs.
            foreach (var lupe in (await Database.LoadRecords("Lupe")).Values)
            {
                GetOrCreateView(lupe);
            }
        }

        private AbstractElementbereich? GetOrCreateView(Record record)
        {
            var view = _views.FirstOrDefault(v => v.Record.Typ == record.Typ && v.Record.Id == record.Id);
            if (view == null && _viewTyp != null)
            {
                // The view type needs a public constructor taking this window and the record,
                // otherwise CreateInstance throws.
                view = (AbstractElementbereich)Activator.CreateInstance(_viewTyp, this, record)!;
                _views.Add(view);
            }

            return view;
        }

        public void ShowOnBildSchirm(Record bild)
        {
            if (bild == null) return;
            // Creates the view on demand, so a record not among the Lupe records loaded by
            // CreateViews still gets one.
            var view = GetOrCreateView(bild);
            if (view == null)
            {
                Debug.WriteLine("Keine Ansicht für " + bild.Typ + " " + bild.Id, "Bildschirm");
                return;
            }

            _aktuelleView = view;
            Content = view.GetMainCanvas();
            ViewChanged?.Invoke(this, new ViewChangedEventArgs(_monitor, bild));
        }

        public Record GetRecord()
        {
            return _aktuelleView?.GetRecord() ?? _monitor;
        }

        public Canvas GetMainCanvas()
        {
            return _aktuelleView?.GetMainCanvas();
        }

        /// <summary>
        /// True when any view knows the element.
        /// </summary>
        private bool AnViews(Func<ILocalMessageHandler, bool> action)
        {
            var gefunden = false;
            foreach (var handler in _views.OfType<ILocalMessageHandler>())
            {
                // Using |= instead of || keeps every view receiving the message after one has
                // already reported the element.
                gefunden |= action(handler);
            }

            return gefunden;
        }

        public bool SetStatusGleis(string element, GleisStatus status, int option = 0) => AnViews(h => h.SetStatusGleis(element, status, option));
        public bool SetZugnummer(string element, string zugnummer) => AnViews(h => h.SetZugnummer(element, zugnummer));
        public bool SetGleisGesperrt(string element, string text) => AnViews(h => h.SetGleisGesperrt(element, text));
        public bool SetUmgestellt(string element, bool umgestellt) => AnViews(h => h.SetUmgestellt(element, umgestellt));
        public bool SetFlankenschutz(string element, bool flankenschutz) => AnViews(h => h.SetFlankenschutz(element, flankenschutz));
        public bool SetUmstellenGesperrt(string element, bool gesperrt) => AnViews(h => h.SetUmstellenGesperrt(element, gesperrt));
        public bool SetSignalBild(string element, SignalStatus hauptsignalStatus, SignalStatus vorsignalStatus) => AnViews(h => h.SetSignalBild(element, hauptsignalStatus, vorsignalStatus));
        public bool SetSignalGesperrt(string element, bool gesperrt) => AnViews(h => h.SetSignalGesperrt(element, gesperrt));
        public bool SetBüStatus(string element, BÜStatus status) => AnViews(h => h.SetBüStatus(element, status));
        public bool SetAusgewaehlt(string element, AuswahlStatus typ, int option) => AnViews(h => h.SetAusgewaehlt(element, typ, option));
    }
}
