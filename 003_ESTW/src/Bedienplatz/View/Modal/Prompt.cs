/*
 * Shows a small modal text-input dialog owned by the Bildschirm, with the given prompt text and a
 * prefilled text box. OK hands the current text to the callback and closes with DialogResult true.
 * Abbrechen closes with false and never calls the callback. ShowDialog blocks, so the callback has
 * run before the method returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ESTW.Bedienplatz.View.Modal;

public class Prompt
{
    public static void ShowDialog(Bildschirm bildschirm, string text, string title, string defaultValue, Action<string> callback)
    {
        Window window = new Window
        {
            Title = title,
            Width = 300,
            Height = 150,
            Owner = bildschirm,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            ShowInTaskbar = false,
            ResizeMode = ResizeMode.NoResize
        };

        StackPanel stackPanel = new StackPanel { Margin = new Thickness(10) };
        window.Content = stackPanel;

        TextBlock textBlock = new TextBlock { Text = text, Margin = new Thickness(0, 0, 0, 10) };
        stackPanel.Children.Add(textBlock);

        TextBox textBox = new TextBox { Text = defaultValue, Margin = new Thickness(0, 0, 0, 10) };
        stackPanel.Children.Add(textBox);

        StackPanel buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        
        Button okButton = new Button { Content = "OK", Width = 75, Margin = new Thickness(0, 0, 5, 0) };
        okButton.Click += (s, e) =>
        {
            // Invoked before the window closes. A null callback is allowed, and the dialog still
            // closes.
            callback?.Invoke(textBox.Text);
            window.DialogResult = true;
            window.Close();
        };

        Button cancelButton = new Button { Content = "Abbrechen", Width = 75 };
        cancelButton.Click += (s, e) =>
        {
            window.DialogResult = false;
            window.Close();
        };
        
        buttonPanel.Children.Add(okButton);
        buttonPanel.Children.Add(cancelButton);
        stackPanel.Children.Add(buttonPanel);

        // Blocks until OK, Abbrechen or the window's close button ends the dialog. Closing with
        // the button also skips the callback.
        window.ShowDialog();
    }
}
