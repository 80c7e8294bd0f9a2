/*
 * Base for elements drawn on a canvas from a database Record, each holding its rotation, optional
 * click callbacks and a selection state. Subclasses do the drawing through Redraw and Remove.
 * SetAusgewaehlt stores the selection and then calls Redraw, so drawing code reads Auswahl.
 * Context menus are built from MenuItemModel lists: an entry with a callback hands this element to
 * it, and an entry without one appends its title and the element name to the Eingabezeile.
 * GetElementName returns null here unless the Typ#Id form is asked for, so subclasses override it
 * to give real names.
 */
using ESTW.Bedienplatz.Element.Status;
using ESTW.UZ;
using ESTW.Tool;
using Shared.Database;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Threading;
using ESTW.Bedienplatz.View.Eingabebereich;

namespace ESTW.Bedienplatz.Element
{
    public abstract class AbstractElement
    {
#nullable enable
        /// <summary>
        /// Both constructors set this. The record-only constructor sets nothing else, which leaves
        /// Canvas null, Rotation zero and both callbacks null.
        /// </summary>
        public readonly Record Record;
        protected readonly Canvas Canvas;
        protected readonly int Rotation;
        protected readonly ElementLeftClickCallback? LeftClickCallback;
        protected readonly ElementRightClickCallback? RightClickCallback;
        protected AuswahlStatus Auswahl;
        /// <summary>
        /// The timer is only created here, with a 500 ms interval; nothing in this class starts it
        /// or attaches a Tick handler.
        /// </summary>
        protected readonly DispatcherTimer BlinkTimer = new DispatcherTimer {
            Interval = TimeSpan.FromMilliseconds(500)
        };

        public AbstractElement(Record record)
        {
            this.Record = record;
        }

        public AbstractElement(Canvas canvas, Record record, ElementLeftClickCallback? lcb = null, ElementRightClickCallback? rcb = null)
        {
            this.Record = record;
            // Rotation is read once from the record's "Rotation" field, so later changes to the
            // record do not reach this readonly value.
            this.Rotation = record.GetNumberValue("Rotation");
            this.Canvas = canvas;
            if(lcb!=null) {
                this.LeftClickCallback = lcb;
            }
            if(rcb!=null) {
                this.RightClickCallback = rcb;
            }
        }

        public Record GetRecord()
        {
            return this.Record;
        }

        /// <summary>
        /// Calculates position based on grid width
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        protected (int? X, int? Y) CalcRasterPosition(int x, int y)
        {
            // Converts a grid cell to pixels: cell (2, 3) becomes (2 * RasterSize, 3 *
            // RasterSize). Both parts of the tuple are always set, although they are typed
            // nullable.
            return (x * View.Lupe.AbstractLupe.RasterSize, y * View.Lupe.AbstractLupe.RasterSize);
        }

        public int GetRotation()
        {
            return this.Rotation;
        }

        public abstract void Remove();

        public abstract void Redraw();

        public virtual void UpdateBearbeitenContextMenue(ContextMenu contextMenu)
        {


        }

        /// <summary>
        /// Sets and returns a context menu item
        /// </summary>
        /// <param name="titel"></param>
        /// <param name="callback">optional callback, if not set callback writes (ADD,WA1#1234) to the eingabe zeile</param>
        /// <returns></returns>
        protected MenuItem GetContextMenüItem(string titel, Action<AbstractElement> callback = null)
        {
            MenuItem menuItem = new MenuItem
            {
                Header = titel,
                Tag = titel,
            };
            // With a callback, Tag is swapped from the title to this element, and the click passes
            // the element on. Without one, Tag keeps the title, which the other handler reads back
            // from the sender.
            if (callback != null)
            {
                menuItem.Tag = this;

                menuItem.Click += (object sender, RoutedEventArgs args) =>
                {
                    if (menuItem.Tag is AbstractElement element)
                    {
                        callback(element);
                    }
                };

            } else {
                menuItem.Click += async (object sender, RoutedEventArgs args) =>
                                {
                                    MenuItem item = (MenuItem)sender;

                                    // Builds "Titel,Name". While the base GetElementName returns
                                    // null, string concatenation treats null as empty, and the
                                    // line gets only "Titel,".
                                    EingabebereichValues.GetInstance().AppendEingabeZeile((string)item.Tag + "," + await this.GetElementName());
                                };
            }

            return menuItem;
        }

        protected MenuItem GetSubContextMenü(string title, List<MenuItemModel> items)
        {
            MenuItem subMenu = new MenuItem
            {
                Header = title
            };

            foreach (MenuItemModel item in items)
            {
                // Items keep the order of the list. A model with a null Callback gets the
                // Eingabezeile behaviour.
                subMenu.Items.Add(GetContextMenüItem(item.Text, item.Callback));
            }

            return subMenu;
        } 
    
    protected MenuItem GetMerkerMenü()
        {
            // Only MA has a callback. ME and ML fall back to appending "ME," or "ML," plus the
            // element name to the Eingabezeile.
            return GetSubContextMenü("Merker", new List<MenuItemModel> {
                new MenuItemModel("MA", async (element) => { MessageBox.Show("Merker anzeigen für " + await element.GetElementName()); }),
                new MenuItemModel("ME",null),
                new MenuItemModel("ML",null),
                });

        }

        public virtual async Task<ContextMenu> GetBedienenContextMenü()
        {
            ContextMenu contextMenu = new ContextMenu
            {
                Style = (Style)Application.Current.Resources["NoIconContextMenuStyle"]
            };

            // This disabled, highlighted first entry acts as a header that names the element;
            // overrides add their own entries below it.
            MenuItem menuItem = new MenuItem
            {
                Header = await this.GetElementName(),
                Background = Brushes.LightBlue,
                IsEnabled = false,
            };

            contextMenu.Items.Add(menuItem);

            return contextMenu;
        }

        public virtual StackPanel ShowEditForm(Record record)
        {
            StackPanel panel = new StackPanel
            {
                Margin = new Thickness(10),
            };

            return panel;
        }

        public virtual StackPanel GetFahrwegForm(Record record, Action<object, Record?>? callback = null)
        {
            StackPanel panel = new StackPanel
            {
                Margin = new Thickness(10),
            };

            return panel;
        }

        public virtual bool AllowDuplicateItems()
        {
            return false;
        }

        public virtual async Task<string?> GetElementName(bool useIdWhenEmpty = false)
        {
            // if the name should always default to the record in typ#id format, we don't have to 
            // query all the elements
            if(useIdWhenEmpty)
            {
                // For a record with Typ "WA1" and Id "1234", this yields "WA1#1234".
                return Record.Typ + "#" + Record.Id; 
            }

            return null;
        }

        /// <summary>
        /// Changes the element highlighting.
        /// </summary>
        /// <param name="ausgewaehltStatus">The new state of highlighting</param>
        public virtual void SetAusgewaehlt(AuswahlStatus ausgewaehltStatus, int option = 0)
        {
            // The option argument is not read in this base version; only the state is stored
            // before the redraw.
            this.Auswahl = ausgewaehltStatus;
            this.Redraw();
        }

        /// <summary>
        /// The base class ignores the receivers and the state.
        /// </summary>
        public virtual void SendZustand(ReceiverCollection receiver, Record aktuellerZustand) { }
#nullable restore
    }

    public class MenuItemModel
    {
        public MenuItemModel(string text, Action<AbstractElement> callback = null)
        {
            this.Text = text;
            this.Callback = callback;
        }

        public string Text { get; set; }

        public Action<AbstractElement> Callback { get; set; }
    }
}
