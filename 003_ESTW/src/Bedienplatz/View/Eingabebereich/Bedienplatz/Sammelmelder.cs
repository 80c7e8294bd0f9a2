/*
 * Shows a labelled row of Melder controls, each tied to one boolean property of a
 * SammelmelderValues object. Each Melder is stored in a dictionary under its key and subscribed
 * through PropertyChangedEventManager, filtered to its property name. A change therefore sets only
 * that Melder's Active state.
 */
using ESTW.Tool;
using Shared;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ESTW.Bedienplatz.View.Eingabebereich.Bedienplatz
{
    public class Sammelmelder : UserControl
    {
        private Dictionary<string, Melder> melder = new Dictionary<string, Melder>();
        private SammelmelderValues Values;
        private TextBlock label;
        private Canvas container;

        /// <summary>
        /// Super method for creating a new melder
        /// </summary>
        /// <param name="x"></param>
        /// <param name="key"></param>
        /// <param name="propertyName"></param>
        /// <param name="inactiveColor"></param>
        /// <param name="activeColor"></param>
        /// <returns></returns>
        private Melder GetNewMelder(int x, string key, string propertyName, SolidColorBrush inactiveColor, SolidColorBrush activeColor)
        {
            // A repeated key replaces the dictionary entry, but the earlier Melder stays in the
            // canvas and no longer receives changes.
            melder[key] = new Melder(key);
            // Each colour setter runs UpdateMelder. While Active is false, the Foreground takes
            // the inactive colour and no blink is registered.
            melder[key].InActiveColor = inactiveColor;
            melder[key].ActiveColor = activeColor;
            PropertyChangedEventManager.AddHandler(Values, OnMelderChanged, propertyName);
            container.Children.Add(melder[key]);
            Canvas.SetLeft(melder[key], x);
            return melder[key];
        }

        private void OnMelderChanged(object? sender, PropertyChangedEventArgs e)
        {
            SammelmelderValues values = (sender as SammelmelderValues) ?? Values;
            PropertyInfo? propertyInfo = values.GetType().GetProperty(e.PropertyName);
            // A property that is missing or not a bool makes the Melder inactive.
            bool newValue = (propertyInfo?.GetValue(values) as bool?) ?? false;
            Debug.WriteLine(e.PropertyName + ": " + propertyInfo?.GetValue(values)?.ToString(), "Sammelmelder.OnMelderChanged");

            // Looks up the Melder by property name, so each key passed to GetNewMelder must equal
            // its property name, as EV and WL do.
            melder[e.PropertyName].Active = newValue;
        }

        public Sammelmelder(string name, SammelmelderValues values)
        {
            Values = values;

            container = new Canvas();
            this.Content = container;

            label = new TextBlock
            {
                Text = name + ":",
                Foreground = Brushes.White,
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                FontFamily = App.FontFamily
            };
            container.Children.Add(label);

            // dynamic x layouting
            int baseX = 40;
            int blockOffset = 30;

            // The prefix increment places EV at 40 + 30 = 70 and WL at 70 + 30 = 100.
            GetNewMelder(baseX += blockOffset, "EV", "EV", Brushes.Green, Brushes.Yellow);
            GetNewMelder(baseX += blockOffset, "WL", "WL", Brushes.Transparent, Brushes.Yellow);
        }
    }
}
