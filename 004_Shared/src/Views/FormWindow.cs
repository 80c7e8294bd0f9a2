using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Shared.Database;

namespace Shared
{
    public enum FormFeedback { Speichern, NichtGefunden }

    /// <summary>
    /// A window whose form fields (Form.Helper) bind to record[key]: DataContext is the window
    /// itself. ShowFeedback colours the window's background for two seconds.
    /// </summary>
    public class FormWindow : BaseWindow
    {
        public enum Icon { OK, Error }

        public Record record { get; set; }

        public FormWindow(Window owner) : base(owner)
        {
            DataContext = this;
        }

        /// <summary>
        /// 1 = green (done), 2 = yellow (waiting), 3 = red (error).
        /// </summary>
        public async void ShowFeedback(int status)
        {
            var target = Content as Panel;
            Brush original = target != null ? target.Background : Background;
            Brush brush = status switch
            {
                1 => Brushes.LightGreen,
                2 => Brushes.Yellow,
                3 => Brushes.LightCoral,
                _ => original
            };
            if (target != null) target.Background = brush; else Background = brush;
            await Task.Delay(2000);
            if (target != null) target.Background = original; else Background = original;
        }

        public void ShowFeedback(Icon icon)
        {
            ShowFeedback(icon == Icon.OK ? 1 : 3);
        }

        public void ShowFeedback(FormFeedback feedback)
        {
            ShowFeedback(feedback == FormFeedback.Speichern ? 1 : 3);
        }
    }
}
