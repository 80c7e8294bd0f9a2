/*
 * Window that shows one element's edit form, owned by and centred on the view's Bildschirm. When
 * loaded, it titles itself with the element's X / Y, replaces its content with an empty canvas,
 * and adds the form returned by ShowEditForm.
 */
using ESTW.Bedienplatz.Element;
using ESTW.Bedienplatz.View.Lupe;
using System.Windows;
using System.Windows.Controls;


namespace ESTW.Bedienplatz.View.Modal;

public partial class LupeElementBearbeiten
{
    private readonly AbstractElement _abstractElement;
    private readonly AbstractLupe _lupe;

    public LupeElementBearbeiten(AbstractLupe lupe, AbstractElement abstractElement)
    {
        _abstractElement = abstractElement;
        _lupe = lupe;

        this.Owner = _lupe.Bildschirm;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        Title = "Control " + _abstractElement.Record.GetTextValue("X", "") + " / " + _abstractElement.Record.GetTextValue("Y", "");
        // The form is added through _lupe.CurrentEditWindow, so it lands in this window only when
        // the caller stored this window there before it loaded.
        Content = new Canvas();
        ((Canvas)_lupe.CurrentEditWindow.Content).Children.Add(_abstractElement.ShowEditForm(_abstractElement.Record));
        InvalidateVisual();
        UpdateLayout();
        Show();
        Focus();
    }
}
