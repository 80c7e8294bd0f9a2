/*
 * Signature for handlers called when an element is left-clicked.
 */
namespace ESTW.Bedienplatz.Element
{
    public delegate void ElementLeftClickCallback(AbstractElement clicked, object sender, System.Windows.Input.MouseButtonEventArgs e);
}
