/*
 * Builds WPF form rows at runtime. Each Add... method creates an input control and binds its value
 * two-way to the indexer path from GetBindingProperty. It then wraps the control with a label in a
 * Grid row, appends that row to the given Panel and returns the control so the caller can adjust
 * it further. Single-field rows go through CreateGridItem, while rows with a button go through
 * AddUIElementWithCallbackButton and Add3ColumnsLine. Get... methods build the bound control
 * without placing it anywhere. Dropdowns fed by dictionaries or records share a DataItem list that
 * starts with an empty-Id placeholder entry.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using Shared.Database;

namespace Shared.Form
{
    public class Helper
    {
        /// <summary>
        /// Created on the first GetInstance call and returned from then on; nothing in this class
        /// resets it.
        /// </summary>
        private static Helper? _instance;

        public static Helper GetInstance()
        {
            if (_instance == null)
            {
                _instance = new Helper();
            }
            return _instance;
        }

        /// <summary>
        /// Turns a field key into a binding path on an indexer of the DataContext, e.g. "Name"
        /// becomes record[Name], so every generated control binds to the record property of
        /// whatever object is the DataContext. Being virtual, a subclass can redirect every binding
        /// built here at once.
        /// </summary>
        public virtual string GetBindingProperty(string bindingProperty)
        {
            return $"record[{bindingProperty}]";
        }

        /// <summary>
        /// Lays out one labelled row: the label goes into the fixed 170-unit column and the element
        /// into the stretching column, with 8 units of space below the row. The row is appended to
        /// destination at once, so rows appear in call order; the returned GridItem gives the
        /// caller the row, the label and the element.
        /// </summary>
        public GridItem CreateGridItem(Panel destination, string labelText, UIElement element)
        {
            var grid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 8)
            };

            // Spaltendefinitionen für eine klare Struktur
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(170) }); // Feste Breite für Labels
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // Flexible Breite für Textfelder

            // Label erstellen
            var label = new Label
            {
                Content = labelText,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 0, 8, 0)
            };
            Grid.SetColumn(label, 0);
            grid.Children.Add(label);

            Grid.SetColumn(element, 1);
            grid.Children.Add(element);
            destination.Children.Add(grid);

            return new GridItem
            {
                Grid = grid,
                Label = label,
                Element = element
            };
        }

        /// <summary>
        /// The binding writes Text back to the record on every keystroke (PropertyChanged trigger)
        /// rather than on focus loss. multiLine lets Enter insert line breaks and shows a scrollbar
        /// only when needed; a height of 0 or less leaves the height to the layout.
        /// </summary>
        public TextBox AddTextField(Panel destination, string labelText, string bindingProperty, bool multiLine = false, int height = 0)
        {
            var textbox = new TextBox();
            textbox.SetBinding(TextBox.TextProperty, new Binding
            {
                Path = new PropertyPath(GetBindingProperty(bindingProperty)),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            if (multiLine)
            {
                textbox.AcceptsReturn = true;
                textbox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }

            if (height > 0 )
            {
                textbox.Height = height;
            }

            CreateGridItem(destination, labelText, textbox);
            return textbox;
        }

        /// <summary>
        /// Reuses AddTextField as a single-line box and filters what can be typed or pasted. With
        /// allowDecimal false, only digits and '-' pass. With allowDecimal true, digits, '-', '.'
        /// and ',' pass as long as the resulting text holds at most one '.' or ','. Each input
        /// event is checked on its own.
        /// </summary>
        public TextBox AddNumberField(Panel destination, string labelText, string bindingProperty, bool allowDecimal = false, int height = 0)
        {
            var textBox = AddTextField(destination, labelText, bindingProperty, false, height: height);

            // PreviewTextInput zur Validierung der Eingabe
            textBox.PreviewTextInput += (sender, e) =>
            {
                if (allowDecimal)
                {
                    // The decimal check needs the text already in the box so it can count
                    // separators that are present.
                    e.Handled = !IsValidDecimalInput(((TextBox)sender).Text, e.Text);
                }
                else
                {
                    // Für ganze Zahlen
                    e.Handled = !IsValidIntegerInput(e.Text);
                }
            };
            // Spaces are rejected at key level, separately from the text-input check above.
            textBox.PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.Space)
                {
                    e.Handled = true; // Unterdrückt Leerzeichen
                }
            };

            // Behandlung des Pastevorgangs
            DataObject.AddPastingHandler(textBox, (sender, e) =>
            {
                // Pasted text goes through the same rules as typed text; data that is not a
                // string, such as an image or a file list, cancels the paste.
                if (e.DataObject.GetDataPresent(typeof(string)))
                {
                    var pasteText = (string?)e.DataObject.GetData(typeof(string));

                    if (allowDecimal)
                    {
                        // Prüfe, ob der einzufügende Text und der aktuelle Text zusammen gültig sind
                        if (!IsValidDecimalInput(((TextBox)sender).Text, pasteText!))
                        {
                            e.CancelCommand(); // Abbrechen des Pastevorgangs, falls ungültig
                        }
                    }
                    else
                    {
                        // For integers only the pasted text is tested, since the integer rule does
                        // not depend on what is already in the box.
                        if (!IsValidIntegerInput(pasteText!))
                        {
                            e.CancelCommand(); // Abbrechen des Pastevorgangs, falls ungültig
                        }
                    }
                }
                else
                {
                    e.CancelCommand(); // Nicht-textuelle Daten werden nicht zugelassen
                }
            });

            return textBox;
        }

        /// <summary>
        /// Accepts one or more characters that are all digits or '-'; an empty string does not
        /// match. Example: "12" and "-" pass, "1.5" fails.
        /// </summary>
        private bool IsValidIntegerInput(string input)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(input, @"^[0-9-]+$");
        }

        /// <summary>
        /// Passes only when newText consists solely of digits, '.', ',' or '-' and currentText plus
        /// newText would contain at most one '.' or ','. Example: current "1,5" with new "3" gives
        /// "1,53" with one separator and passes; with new "." it gives "1,5." with two and fails; a
        /// letter fails the character test before any counting.
        /// </summary>
        private bool IsValidDecimalInput(string currentText, string newText)
        {
            // Kombiniere den aktuellen Text mit dem neuen Text, um den tatsächlichen Zustand des Textfelds zu simulieren
            string combinedText = currentText + newText;

            // Überprüfe, ob der kombinierte Text ein gültiges Dezimalformat hat
            if (System.Text.RegularExpressions.Regex.IsMatch(newText, @"^[0-9.,-]+$"))
            {
                // Zähle die Anzahl der Kommas oder Punkte im kombinierten Text
                int countDelimiters = combinedText.Count(c => c == '.' || c == ',');

                // Weniger als 2 sollte vorhanden sein, da Tausendertrennzeichen und Dezimaltrennzeichen nicht kombiniert werden dürfen
                return countDelimiters <= 1;
            }

            return false;
        }


        /// <summary>
        /// Puts three elements into one row whose columns are 170 units, the remaining width and 80
        /// units, then appends the row to destination. Unlike CreateGridItem it creates no label of
        /// its own, so the caller supplies the first element.
        /// </summary>
        public void Add3ColumnsLine(Panel destination, UIElement element1, UIElement element2, UIElement element3)
        {
            Grid grid = new Grid();
            grid.Margin = new Thickness(0, 0, 0, 8);

            // Spaltendefinitionen für eine klare Struktur
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(170) }); // Feste Breite für Labels
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // Flexible Breite für Textfelder
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) }); // Feste Breite für Buttons

            Grid.SetColumn(element1, 0);
            grid.Children.Add(element1);

            Grid.SetColumn(element2, 1);
            grid.Children.Add(element2);

            Grid.SetColumn(element3, 3);
            grid.Children.Add(element3);

            // Grid zum Panel hinzufügen
            destination.Children.Add(grid);
        }

        /// <summary>
        /// Builds a label, the given element and a button into one row via Add3ColumnsLine. The
        /// click handler hands the element, not the button, to callback so the callback can read or
        /// change the field itself; AddPathField and AddFilePathField use this to write the chosen
        /// path into their text box.
        /// </summary>
        public void AddUIElementWithCallbackButton(Panel destination, string labelText, UIElement element, string buttonText, Action<UIElement> callback)
        {
            // Label erstellen
            var label = new Label
            {
                Content = labelText,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };

            var button = new Button
            {
                Content = buttonText,
                Margin = new Thickness(8, 0, 0, 0),
                Padding = new Thickness(8, 0, 8, 0)
            };
            Grid.SetColumn(button, 2);

            button.Click += (s, e) =>
            {
                callback(element);
            };

            Add3ColumnsLine(destination, label, element, button);
        }

        /// <summary>
        /// Text box for a folder path with a browse button that opens a folder picker. Because the
        /// chosen folder is assigned to Text and Text is bound two-way, the selection reaches the
        /// record without further code.
        /// </summary>
        public TextBox AddPathField(Panel destination, string labelText, string bindingProperty)
        {
            TextBox textBox = new TextBox();
            textBox.SetBinding(TextBox.TextProperty, new Binding
            {
                Path = new PropertyPath(GetBindingProperty(bindingProperty)),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            AddUIElementWithCallbackButton(destination, labelText, textBox, "Durchsuchen...", (element) =>
            {
                var textBox = (TextBox)element;
                var dialog = new CommonOpenFileDialog
                {
                    Title = "Ordner auswählen",
                    IsFolderPicker = true,
                    EnsurePathExists = true,
                };
                // The picker starts in the current folder only when the text names an existing
                // directory; otherwise it opens in its default location.
                if (!string.IsNullOrWhiteSpace(textBox.Text) && Directory.Exists(textBox.Text))
                {
                    dialog.InitialDirectory = textBox.Text;
                }

                // Cancelling the dialog leaves the text as it was.
                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    textBox.Text = dialog.FileName;
                }
            });
            return textBox;
        }

        /// <summary>
        /// Same pattern as AddPathField, but the dialog picks one existing file, optionally limited
        /// to allowedExtensions.
        /// </summary>
        public TextBox AddFilePathField(
            Panel destination,
            string labelText,
            string bindingProperty,
            params string[] allowedExtensions)
        {
            TextBox textBox = new TextBox();
            textBox.SetBinding(TextBox.TextProperty, new Binding
            {
                Path = new PropertyPath(GetBindingProperty(bindingProperty)),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            AddUIElementWithCallbackButton(destination, labelText, textBox, "Durchsuchen...", (element) =>
            {
                var currentTextBox = (TextBox)element;
                var dialog = new CommonOpenFileDialog
                {
                    Title = "Datei auswählen",
                    IsFolderPicker = false,
                    EnsureFileExists = true,
                    EnsurePathExists = true,
                    Multiselect = false
                };

                // Zeige nur die angegebenen Dateitypen
                if (allowedExtensions != null && allowedExtensions.Length > 0)
                {
                    // Baue die Filter auf: mehrere Muster wie ["*.exe", "*.ahk"]
                    var patterns = allowedExtensions
                        .Where(e => !string.IsNullOrWhiteSpace(e))
                        .Select(e =>
                        {
                            // Normalizes each extension to a wildcard pattern: " exe" is trimmed
                            // to "exe", prefixed to ".exe" and returned as "*.exe"; ".exe" also
                            // becomes "*.exe".
                            var cleaned = e.Trim();
                            if (!cleaned.StartsWith("."))
                                cleaned = "." + cleaned;
                            return "*" + cleaned;
                        })
                        .ToList();

                    // patterns is empty when every entry was blank or whitespace; then no filter
                    // is added here and the fallback below applies.
                    if (patterns.Count > 0)
                    {
                        // For "exe" and "ahk" this yields the caption "Erlaubte Dateien (.exe,
                        // .ahk)" and the filter "*.exe;*.ahk".
                        var allowedList = "Erlaubte Dateien (" +
                            string.Join(", ", patterns.Select(p => p.Replace("*", ""))) + ")";

                        dialog.Filters.Add(new CommonFileDialogFilter(
                            allowedList,
                            string.Join(";", patterns)));
                    }
                }

                // Without any usable extension the dialog offers all files.
                if (dialog.Filters.Count == 0)
                {
                    dialog.Filters.Add(new CommonFileDialogFilter("Alle Dateien", "*.*"));
                }

                // Startverzeichnis:
                // - wenn aktueller Pfad eine Datei ist: deren Verzeichnis
                // - wenn es ein Verzeichnis ist: genau dieses
                if (!string.IsNullOrWhiteSpace(currentTextBox.Text))
                {
                    // Exceptions thrown while examining the path are swallowed, so a malformed
                    // path only costs the starting folder.
                    try
                    {
                        string? initialDir = null;

                        if (System.IO.File.Exists(currentTextBox.Text))
                        {
                            initialDir = Path.GetDirectoryName(currentTextBox.Text);
                        }
                        else if (Directory.Exists(currentTextBox.Text))
                        {
                            initialDir = currentTextBox.Text;
                        }

                        if (!string.IsNullOrWhiteSpace(initialDir))
                        {
                            dialog.InitialDirectory = initialDir;
                        }
                    }
                    catch
                    {
                        // Fehler bei ungültigen Pfaden ignorieren – dann öffnet der Dialog im Standard
                    }
                }

                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    currentTextBox.Text = dialog.FileName;
                }
            });

            return textBox;
        }


        /// <summary>
        /// Dropdown of plain strings with a button beside it. The selected string itself is bound
        /// to the record, and callback receives the ComboBox when the button is clicked.
        /// </summary>
        public ComboBox AddComboxBoxWithCallbackButton(
            Panel destination,
            string labelText,
            string bindingProperty,
            List<string> items,
            string buttonLabelText,
            Action<UIElement> callback)
        {
            // Die ComboBox erstellen
            var combobox = new ComboBox
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            combobox.SetBinding(Selector.SelectedValueProperty, new Binding
            {
                Path = new PropertyPath(GetBindingProperty(bindingProperty)),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            foreach (var item in items)
            {
                combobox.Items.Add(item);
            }

            AddUIElementWithCallbackButton(destination, labelText, combobox, buttonLabelText, callback);

            return combobox;
        }

        /// <summary>
        /// Builds a two-state check box bound to the record without placing it anywhere.
        /// NullableBoolConverter turns a missing or text value into true/false and writes back only
        /// a boolean or its text form.
        /// </summary>
        public CheckBox GetCheckBox(string bindingProperty)
        {
            var checkBox = new CheckBox
            {
                VerticalAlignment = VerticalAlignment.Center,
                // Setzen Sie IsThreeState auf false, da Sie eine Zwei-Zustands-Checkbox haben möchten
                IsThreeState = false
            };
            checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding
            {
                Path = new PropertyPath(GetBindingProperty(bindingProperty)),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                // Hinzufügen eines Konverters, um null-Werte in false zu konvertieren
                Converter = new NullableBoolConverter()
            });
            return checkBox;
        }

        /// <summary>
        /// Check box variant of GetCheckBox, placed in a labelled row.
        /// </summary>
        public CheckBox AddCheckBoxField(Panel destination, string labelText, string bindingProperty)
        {
            var checkBox = GetCheckBox(bindingProperty);
            CreateGridItem(destination, labelText, checkBox);
            return checkBox;
        }

        /// <summary>
        /// Creates an empty, unbound ComboBox already placed in a labelled row; each
        /// AddDropdownField overload then adds its own items, display and value paths, and binding.
        /// </summary>
        private ComboBox CreateDropdownField(Panel destination, string labelText)
        {
            var combobox = new ComboBox
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };

            CreateGridItem(destination, labelText, combobox);
            return combobox;
        }

        /// <summary>
        /// String-list dropdown: with no SelectedValuePath set, each string is both what is shown
        /// and what is stored in the record.
        /// </summary>
        public ComboBox AddDropdownField(Panel destination, string labelText, string bindingProperty, List<string> items)
        {
            var combobox = CreateDropdownField(destination, labelText);
            combobox.SetBinding(Selector.SelectedValueProperty, new Binding
            {
                Path = new PropertyPath(GetBindingProperty(bindingProperty)),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            foreach (var item in items)
            {
                combobox.Items.Add(item);
            }

            return combobox;
        }

        /// <summary>
        /// Same as the string-list AddDropdownField but not placed in a panel; here the items are
        /// added before the binding is set.
        /// </summary>
        public ComboBox GetComboBox(string bindingProperty, List<string> items)
        {
            var combobox = new ComboBox
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };

            foreach (var item in items)
            {
                combobox.Items.Add(item);
            }
            combobox.SetBinding(Selector.SelectedValueProperty, new Binding
            {
                Path = new PropertyPath(GetBindingProperty(bindingProperty)),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            return combobox;
        }

        /// <summary>
        /// Dictionary dropdown that is not placed in a panel. Keys become the stored Id and values
        /// the shown text, in dictionary enumeration order, after a leading placeholder entry whose
        /// Id is empty.
        /// </summary>
        public ComboBox GetComboBox(string bindingProperty, Dictionary<string, string> items)
        {
            var combobox = new ComboBox
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            combobox.DisplayMemberPath = "DisplayValue";
            combobox.SelectedValuePath = "Id";

            List<DataItem> sourceItems = new List<DataItem>();
            sourceItems.Add(new DataItem("", "Eintrag wählen"));

            foreach (var (Id, DisplayValue) in items)
            {
                sourceItems.Add(new DataItem(Id, DisplayValue));
            }
            combobox.ItemsSource = sourceItems;

            combobox.SetBinding(Selector.SelectedValueProperty, new Binding
            {
                Path = new PropertyPath(GetBindingProperty(bindingProperty)),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            // After binding, a record with no value (null or empty) selects the placeholder by its
            // empty Id, so the box shows "Eintrag wählen" instead of staying blank.
            if (combobox.SelectedValue == null || string.IsNullOrEmpty(combobox.SelectedValue.ToString()))
            {
                combobox.SelectedValue = "";
            }

            return combobox;
        }

        /// <summary>
        /// Placed counterpart of the dictionary GetComboBox, with the same placeholder and
        /// empty-value handling.
        /// </summary>
        public ComboBox AddDropdownField(Panel destination, string labelText, string bindingProperty, Dictionary<string, string> items)
        {
            var combobox = CreateDropdownField(destination, labelText);
            combobox.DisplayMemberPath = "DisplayValue";
            combobox.SelectedValuePath = "Id";

            List<DataItem> sourceItems = new List<DataItem>();
            sourceItems.Add(new DataItem("", "Eintrag wählen"));

            foreach (var (Id, DisplayValue) in items)
            {
                sourceItems.Add(new DataItem(Id, DisplayValue));
            }
            combobox.ItemsSource = sourceItems;

            combobox.SetBinding(Selector.SelectedValueProperty, new Binding
            {
                Path = new PropertyPath(GetBindingProperty(bindingProperty)),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            if (combobox.SelectedValue == null || string.IsNullOrEmpty(combobox.SelectedValue.ToString()))
            {
                combobox.SelectedValue = "";
            }

            return combobox;
        }
        /// <summary>
        /// Convenience overload that labels each record with the text of its DisplayField field
        /// (default "Name") as returned by GetTextValue.
        /// </summary>
        public ComboBox AddDropdownFieldFromDatabase(Panel destination, string labelText, string bindingProperty, Dictionary<string, Record> records, string DisplayField = "Name")
        {
            return AddDropdownFieldFromDatabase(destination, labelText, bindingProperty, records, (rec) =>
            {
                return rec.GetTextValue(DisplayField, "");
            });
        }
        /// <summary>
        /// Lists the records after the empty-Id placeholder, with record.Id as the stored value and
        /// callback's text as the label, so the bound field holds the Id of the chosen record.
        /// </summary>
        public ComboBox AddDropdownFieldFromDatabase(Panel destination, string labelText, string bindingProperty, Dictionary<string, Record> records, Func<Record, string> callback)
        {
            var combobox = CreateDropdownField(destination, labelText);
            combobox.DisplayMemberPath = "DisplayValue";
            combobox.SelectedValuePath = "Id";

            List<DataItem> sourceItems = new List<DataItem>();
            sourceItems.Add(new DataItem("", "Eintrag wählen"));

            foreach (var record in records.Values)
            {
                sourceItems.Add(new DataItem(record.Id, callback(record)));
            }
            combobox.ItemsSource = sourceItems;

            combobox.SetBinding(Selector.SelectedValueProperty, new Binding
            {
                Path = new PropertyPath(GetBindingProperty(bindingProperty)),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            if (combobox.SelectedValue == null || string.IsNullOrEmpty(combobox.SelectedValue.ToString()))
            {
                combobox.SelectedValue = "";
            }

            return combobox;
        }

        /// <summary>
        /// DropdownItem list: the record stores each item's Value and the box shows its
        /// DisplayName. The items go directly into Items rather than through ItemsSource.
        /// </summary>
        public ComboBox AddDropdownField(Panel destination, string labelText, string bindingProperty, List<DropdownItem> items)
        {
            var combobox = CreateDropdownField(destination, labelText);
            combobox.SetBinding(Selector.SelectedValueProperty, new Binding
            {
                Path = new PropertyPath(GetBindingProperty(bindingProperty)),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            combobox.SelectedValuePath = "Value";
            combobox.DisplayMemberPath = "DisplayName";

            foreach (var item in items)
            {
                combobox.Items.Add(item);
            }

            return combobox;
        }

        /// <summary>
        /// Read-only row: the bound value flows OneWay through a RelationConverter built from type
        /// and formatRecord, and whatever it returns becomes the label content, so nothing is ever
        /// written back to the record.
        /// </summary>
        public Label RelationField(Panel destination, string labelText, string bindingProperty, string type, Func<Record, string> formatRecord)
        {
            var label = new Label();

            label.SetBinding(ContentControl.ContentProperty, new Binding
            {
                Path = new PropertyPath(GetBindingProperty(bindingProperty)),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = new RelationConverter(type, formatRecord)
            });
            CreateGridItem(destination, labelText, label);
            return label;
        }
    }
}
