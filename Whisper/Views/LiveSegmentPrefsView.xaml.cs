/*
 * Code-behind for a control with clear, copy and save buttons that act on the transcript held by
 * the view model's owner. Copy and save both go through finalText, which shows a message box and
 * returns null when no text has been collected. Save then asks for a .txt path and writes the text
 * as UTF-8 with a byte-order mark. It reports failure or success in a message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Whisper.ViewModels;

namespace Whisper.Views;

public partial class LiveSegmentPrefsView : UserControl
{
    public LiveSegmentPrefsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Null when the DataContext isn't a LiveSegmentPrefsVM. The handlers reach the owner through
    /// null-conditional access, so clear does nothing and copy or save show the no-text message.
    /// </summary>
    private LiveSegmentPrefsVM viewModel {
        get { return this.DataContext as LiveSegmentPrefsVM; }
    }

    private void clear_Click(object sender, RoutedEventArgs e)
    {
        viewModel?.owner?.clear();
    }

    private string finalText(Window window)
    {
        string text = viewModel?.owner?.collectFinalText();
        if (string.IsNullOrEmpty(text)) {
            MessageBox.Show(window, "Please run a capture and transcribe some text", "No text available", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return null;
        }
        return text;
    }

    private void copy_Click(object sender, RoutedEventArgs e)
    {
        Window window = System.Windows.Window.GetWindow(this);
        string text = finalText(window);
        if (text == null) {
            return;
        }
        Clipboard.SetText(text);
    }

    private void save_Click(object sender, RoutedEventArgs e)
    {
        Window window = System.Windows.Window.GetWindow(this);
        string text = finalText(window);
        if (text == null) {
            return;
        }
        SaveFileDialog dialog = new SaveFileDialog();
        dialog.Title = "Select destination file";
        dialog.Filter = "Text files (*.txt)|*.txt";
        dialog.OverwritePrompt = true;
        // A cancelled dialog returns false, and a null result also counts as cancelled, so nothing
        // is written.
        if (!dialog.ShowDialog(window).GetValueOrDefault()) {
            return;
        }
        try {
            // Passing true makes the encoding write a UTF-8 byte-order mark at the start of the
            // file.
            System.Text.Encoding utf8 = new System.Text.UTF8Encoding(true);
            System.IO.File.WriteAllText(dialog.FileName, text, utf8);
        } catch (Exception ex) {
            string message = $"Unable to save the text\n{ex.Message}";
            MessageBox.Show(window, message, "Save unsuccessful", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            return;
        }
        string okMessage = $"Saved the text file:\n{dialog.FileName}";
        MessageBox.Show(window, okMessage, "Saved successfully", MessageBoxButton.OK, MessageBoxImage.Asterisk);
    }

    /// <summary>Show or hide the right-side button panel.</summary>
    public bool showClearButton
    {
        get { return this.rightButtons.Visibility == Visibility.Visible; }
        set { this.rightButtons.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
    }
}
