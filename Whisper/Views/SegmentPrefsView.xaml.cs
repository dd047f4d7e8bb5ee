/*
 * Code-behind whose clear button empties the segments of the view model's host.
 */
using System.Windows;
using System.Windows.Controls;
using Whisper.ViewModels;

namespace Whisper.Views;

public partial class SegmentPrefsView : UserControl
{
    public SegmentPrefsView()
    {
        InitializeComponent();
    }

    private void clear_Click(object sender, RoutedEventArgs e)
    {
        // Any other DataContext, including null, makes the click do nothing.
        if (!(DataContext is GameChatSegmentPrefsVM viewModel)) {
            return;
        }
        viewModel.host.clearSegments();
    }
}
