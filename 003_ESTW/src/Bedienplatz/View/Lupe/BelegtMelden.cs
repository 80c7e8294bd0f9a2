using ESTW.Bedienplatz.Element;
using Shared.Database;
using ESTW.Tool;
using ESTW.Bedienplatz.View.Eingabebereich.Bedienplatz;

namespace ESTW.Bedienplatz.View.Lupe;


// Klasse für den Bedienplatz Belegt Melden
public class BelegtMelden : AbstractBedienplatzLupe, ILocalMessageHandler, IServerMessageHandler {
    
    // Konstruktor 
    public BelegtMelden(Bildschirm bildschirm, Record record) : base(bildschirm, record) {
    }
    
    // Initialisiert die Elemente
    protected override void InitializeElemente() {
        // The base setup runs first, then the client for this screen is created and handed to the
        // input area.
        base.InitializeElemente();
        _client = BelegtMeldenClient.GetInstance(Bildschirm);
        var eingabebereich = new ESTW.Bedienplatz.View.Eingabebereich.Instandhaltung.BelegtMelden(_client, Bildschirm);
        EingabeCanvas.Children.Add(eingabebereich.GetCanvas());
    }


    // Behandlung von Linksklick auf Element
    protected override void ElementLeftClickCallback(AbstractElement clicked, object sender, System.Windows.Input.MouseButtonEventArgs e) {
        // nichts machen
    }
    
    // Behandlung von Rechtsklick auf ein Element
    protected override void ElementRightClickCallback(AbstractElement clicked, object sender, System.Windows.Input.MouseButtonEventArgs e) {
        // nichts machen
    }
    
    // speichert den BelegtMeldenClient
    private BelegtMeldenClient _client;
}
