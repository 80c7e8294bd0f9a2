/*
 * Operator lupe with the Bedienplatz input area embedded on its input canvas. Left-clicking a
 * signal passes it to the shared EingabebereichValues to build a route command; a Sperrsignal
 * first switches the route kind to Rangierstrasse. Right-clicking an element opens its operating
 * context menu.
 */
using System.Windows;
using System.Windows.Controls;
using ESTW.Bedienplatz.Element;
using ESTW.Bedienplatz.Element.Lupe.Signal;
using ESTW.Bedienplatz.View.Eingabebereich;
using ESTW.Bedienplatz.View.Eingabebereich.Bedienplatz;
using Shared.Database;

namespace ESTW.Bedienplatz.View.Lupe;

public class BedienplatzLokal : AbstractBedienplatzLupe, ILocalMessageHandler, IServerMessageHandler {
    protected SignalInterface? SelectedSignal = null;
    private readonly ESTW.Bedienplatz.View.Eingabebereich.Bedienplatz.Eingabebereich _eingabebereich;

    public BedienplatzLokal(Bildschirm bildschirm, Record record) : base(bildschirm, record) {
        _eingabebereich = new ESTW.Bedienplatz.View.Eingabebereich.Bedienplatz.Eingabebereich(this);
        EingabeCanvas.Children.Add(_eingabebereich.GetCanvas());
    }

    protected override void ElementLeftClickCallback(Element.AbstractElement clicked, object sender,
        System.Windows.Input.MouseButtonEventArgs e) {
        // Non-signals are ignored, and the Rangierstrasse switch only takes effect while no start
        // signal is chosen.
        if (clicked is not SignalInterface) return;
        if (clicked is SperrSignal) {
            EingabebereichValues.GetInstance().SetFahrstrassenTyp(Element.Status.AuswahlStatus.Rangierstrasse);
        }
        EingabebereichValues.GetInstance().SetSignal(clicked);
    }

    protected override async void ElementRightClickCallback(Element.AbstractElement clicked, object sender, System.Windows.Input.MouseButtonEventArgs e) {

        // A track piece is replaced by its parent, so the menu comes from the owning element.
        if (clicked is Element.Lupe.Gleis.AbstractGleis gleis) {
            clicked = gleis.GetParent();
        }
        
        Tool.Debug.WriteLine("BPL ElementLeftClickCallback: " + clicked.GetElementName(false));

        // The menu is built asynchronously, then opened at the clicked control.
        ContextMenu tmp = await clicked.GetBedienenContextMenü();
        tmp.PlacementTarget = (UIElement)e.Source;
        tmp.IsOpen = true;
    }
}
