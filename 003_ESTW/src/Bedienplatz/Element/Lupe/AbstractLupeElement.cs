/*
 * Edit-form helpers for elements shown in a Lupe, where each added row holds a text box and an
 * "Element wählen" button. Clicking the button hides the current edit window and subscribes a
 * handler to the Lupe's OnElementSelected, so the next element picked in the Lupe fills the box.
 * The Vererben variant writes the picked element's Id and shows the edit window again. The other
 * variant writes the element's name into the record and saves the record itself.
 */
using ESTW.Bedienplatz.View.Lupe;
using ESTW.Tool;
using Shared;
using Shared.Database;
using System;
using System.Windows.Controls;

namespace ESTW.Bedienplatz.Element.Lupe
{
    /// <summary>
    /// Wrapper for editable elements in the Eingabebereich
    /// </summary>
    public abstract class AbstractLupeElement : AbstractElement
    {
        protected AbstractLupe Lupe;

        /// <summary>
        /// Holds the handler from this element's latest button click so that the next click can
        /// unsubscribe it. All select boxes of the element share this one field.
        /// </summary>
        private EventHandler<AbstractElement>? _pendingSelect;

        public AbstractLupeElement(Record record) : base(record) { }

        public AbstractLupeElement(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null, ElementRightClickCallback? rcb = null) : base(canvas, record, lcb, rcb)
        {
            Lupe = lupe;
        }

        protected void AddVerebenBox(StackPanel container, Record record, string name, string label)
        {
            // Declared before the call so that the lambda can capture the text box the call
            // returns. The handler only runs after a later selection, by which time the variable
            // is assigned.
            TextBox vererbenTmp = null;
            vererbenTmp = _AddSelectElementBox(container, record, name, label, (sender, abstractElement) =>
            {
                if (vererbenTmp != null)
                {
                    ((AbstractLupe)sender).CurrentEditWindow.Show();
                    vererbenTmp.Text = abstractElement.Record.Id;
                    // Passes the updated box to FormFieldBuilder.SettingsTextbox_Lost instead of
                    // saving the record here, as the other variant does.
                    FormFieldBuilder.SettingsTextbox_Lost(vererbenTmp, null);
                    Redraw();
                }
            });
        }

        protected void AddSelectElementBox(StackPanel container, Record record, string name, string label)
        {
            TextBox tmp = null;
            tmp = _AddSelectElementBox(container, record, name, label, async (sender, abstractElement) =>
            {
                if (tmp != null)
                {
                    // The async lambda runs as an async void handler. The record is changed and
                    // saved only after the name has been awaited.
                    tmp.Text = await abstractElement.GetElementName();
                    record.SetValue(name, tmp.Text);
                    Shared.Database.Database.SaveRecord(record);
                }
            });
        }

        private TextBox _AddSelectElementBox(StackPanel container, Record record, string name, string label, EventHandler<AbstractElement> callback)
        {
            StackPanel panel = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };
            TextBox textBox = FormFieldBuilder.AddTextBox(panel,
                                record,
                                name,
                                label
                            );
            textBox.Width = 80;

            Button button = new Button
            {
                Content = "Element wählen",
                Width = 100,
                Height = 20,
                Margin = new System.Windows.Thickness(2, 0, 0, 0),
                Tag = record,
            };
            button.Click += (sender, e) =>
            {
                // Each click replaces the handler of an earlier click that picked nothing, so one
                // selection runs only the last clicked field's handler.
                Lupe.OnElementSelected -= _pendingSelect;
                _pendingSelect = callback;
                Lupe.OnElementSelected += callback;

                if (Lupe != null)
                    Lupe.CurrentEditWindow?.Hide();
            };


            panel.Children.Add(button);
            container.Children.Add(panel);

            return textBox;
        }

        /// <summary>
        /// Has the (object, Record) shape of a form-change callback and only triggers a redraw.
        /// </summary>
        protected void EditFormChanged(object sender, Record record)
        {
            this.Redraw();
        }
    }
}
