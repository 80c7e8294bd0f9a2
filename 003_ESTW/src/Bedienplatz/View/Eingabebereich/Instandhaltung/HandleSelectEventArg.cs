/*
 * Passes the selected element to handlers and carries back a flag saying whether one of them
 * handled it.
 */
using ESTW.Bedienplatz.Element;

namespace ESTW.Bedienplatz.View.Eingabebereich.Instandhaltung {
    public class HandleSelectEventArg {

        public AbstractElement Element;
        public bool Handeled;

    }
}
