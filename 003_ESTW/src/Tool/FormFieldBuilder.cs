/*
 * Builds labelled edit fields for a database record inside a StackPanel and keeps the record in
 * step with them. Each control stores the record in its Tag and the field key in its Name; radio
 * buttons use the group name as key and their Name as the value. Shared handlers write the
 * control's value into that field and save the record, and an optional callback then runs with the
 * same record. The Bereich and Lupe variants first load their records to build the combo items,
 * then pass them to AddComboxBox.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using static System.Net.Mime.MediaTypeNames;

namespace ESTW.Tool
{
    public static class FormFieldBuilder
    {

        /// <summary>
        /// The label and combo box are appended only after the Bereich records have loaded. Fields
        /// added synchronously right after this call therefore appear above them. Because the
        /// method is async void, the caller cannot await it or catch a load error.
        /// </summary>
        public static async void AddComboxBoxBereich(this StackPanel container, Shared.Database.Record record, Action<object, Shared.Database.Record>? callback = null)
        {

            var bereiche = await Shared.Database.Database.LoadRecords("Bereich");
            var items = new List<ComboBoxItem>();
            foreach (var bereich in bereiche.Values)
            {
                // The display text is the Name field. The Tag holds the record id, which is the
                // value stored in the edited record.
                var item = new ComboBoxItem
                {
                    Content = bereich.GetTextValue("Name"),
                    Tag = bereich.Id
                };
                items.Add(item);
            }
            AddComboxBox(container, record, "Bereich", "Bereich", items, callback);
        }

        public static async void AddComboxBoxLupe(StackPanel container, Shared.Database.Record record, Action<object, Shared.Database.Record>? callback = null)
        {

            var items = new List<ComboBoxItem>();
            var lupen = await Shared.Database.Database.LoadRecords("Lupe");
            foreach (var bereich in lupen.Values)
            {
                var item = new ComboBoxItem
                {
                    Content = bereich.GetTextValue("Name"),
                    Tag = bereich.Id
                };
                items.Add(item);
            }
            AddComboxBox(container, record, "Lupe", "Lupe", items, callback);
        }

        /// <summary>
        /// name is both the control Name and the key that is read from and written to the record.
        /// </summary>
        public static ComboBox AddComboxBox(StackPanel container, Shared.Database.Record record, string name, string labelText, List<ComboBoxItem> items, Action<object, Shared.Database.Record>? callback = null)
        {

            var label = new Label
            {
                Content = labelText + ":"
            };

            var cb_selectbereich = new ComboBox
            {
                Name = name,
                Margin = new Thickness(5),
                Width = 250,
                Tag = record
            };
            // The save handler is attached before the callback, so the callback sees a record that
            // is already updated and saved.
            cb_selectbereich.SelectionChanged += SettingsCombobox_SelectionChanged;
            if (callback != null)
            {
                cb_selectbereich.SelectionChanged += (sender, e) =>
                {
                    var cb = (ComboBox)sender;
                    callback(sender, (Shared.Database.Record)cb.Tag);
                };
            }

            // Handlers are attached before items are added, so selecting the matching item raises
            // SelectionChanged during construction. The record is then saved again with its own
            // value and the callback runs once. Items match by Tag text, so Tag "B1" is selected
            // when the field holds "B1"; with no match nothing is selected.
            foreach (var item in items)
            {
                cb_selectbereich.Items.Add(item);
                if (item.Tag.ToString() == record.GetTextValue(name))
                {
                    cb_selectbereich.SelectedItem = item;
                }
            }

            container.Children.Add(label);
            container.Children.Add(cb_selectbereich);
            return cb_selectbereich;
        }

        public static TextBox AddTextBox(this StackPanel container, Shared.Database.Record record, string name, string labelText, Action<object, Shared.Database.Record>? callback = null)
        {
            var label = new Label
            {
                Content = labelText + ":"
            };
            var textbox = new TextBox
            {
                Name = name,
                Text = record.GetTextValue(name),
                Margin = new Thickness(5),
                Width = 250,
                Tag = record
            };
            // Saves on every loss of focus, whether or not the text changed.
            textbox.LostFocus += SettingsTextbox_Lost;
            if (callback != null)
            {
                textbox.LostFocus += (sender, e) =>
                {
                    var tb = (TextBox)sender;
                    callback(sender, (Shared.Database.Record)tb.Tag);
                };
            }
            container.Children.Add(label);
            container.Children.Add(textbox);
            return textbox;
        }

        public static void AddCheckBox(this StackPanel container, Shared.Database.Record record, string name, string labelText, Action<object, Shared.Database.Record>? callback = null)
        {
            var checkbox = new CheckBox
            {
                Content = labelText,
                Name = name,
                Margin = new Thickness(5),
                IsChecked = record.GetBoolValue(name),
                Tag = record
            };
            // Click is raised by user clicks, not by the IsChecked value set in the initializer,
            // so building the box does not save.
            checkbox.Click += SettingsCheckbox_Click;
            if (callback != null)
            {
                checkbox.Click += (sender, e) =>
                {
                    var cb = (CheckBox)sender;
                    callback(sender, (Shared.Database.Record)cb.Tag);
                };
            }
            container.Children.Add(checkbox);
        }

        public static void AddRadioOption(StackPanel container, Shared.Database.Record record, string name, string value, string labelText, string defaultValue = "", Action<object, Shared.Database.Record>? callback = null)
        {
            // Buttons that share name form one group. Each button's Name holds its own value and
            // starts checked when the record's text for name (with defaultValue passed along)
            // equals that value.
            var radioButton = new RadioButton
            {
                Content = labelText,
                Name = value,
                Margin = new Thickness(5),
                GroupName = name,
                IsChecked = record.GetTextValue(name, defaultValue) == value,
                Tag = record
            };
            // IsChecked is set before this handler is attached, so building the button does not
            // write to the record. Only later checks store the button's value under the group
            // name.
            radioButton.Checked += SettingsRadio_Checked;
            if (callback != null)
            {
                radioButton.Checked += (sender, e) =>
                {
                    var rb = (RadioButton)sender;
                    callback(sender, (Shared.Database.Record)rb.Tag);
                };
            }


            container.Children.Add(radioButton);
        }

        private static void SettingsCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Debug.WriteLine("SettingsCombobox_SelectionChanged");
            var cb = (ComboBox)sender;
            ((Shared.Database.Record)(cb.Tag)).SetValue(cb.Name, ((ComboBoxItem)cb.SelectedItem).Tag.ToString()!);
            Shared.Database.Database.SaveRecord((Shared.Database.Record)cb.Tag);

        }

        public static void SettingsTextbox_Lost(object sender, RoutedEventArgs e)
        {
            Debug.WriteLine("SettingsTextbox_Lost");
            var tb = (TextBox)sender;
            ((Shared.Database.Record)tb.Tag).SetValue(tb.Name, tb.Text);
            Shared.Database.Database.SaveRecord((Shared.Database.Record)tb.Tag);
        }

        public static void SettingsCheckbox_Click(object sender, RoutedEventArgs e)
        {
            Debug.WriteLine("SettingsCheckbox_Click");
            var btn = (CheckBox)sender;
            ((Shared.Database.Record)btn.Tag).SetValue(btn.Name, btn.IsChecked!.Value);
            Shared.Database.Database.SaveRecord((Shared.Database.Record)btn.Tag);
        }

        private static void SettingsRadio_Checked(object sender, RoutedEventArgs e)
        {
            var rb = (RadioButton)sender;
            Debug.WriteLine("SettingsRadio_Checked: Set " + rb.GroupName + " to " + rb.Name);
            ((Shared.Database.Record)rb.Tag).SetValue(rb.GroupName, rb.Name);
            Shared.Database.Database.SaveRecord((Shared.Database.Record)rb.Tag);
        }
    }
}
