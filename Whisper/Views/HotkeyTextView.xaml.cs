/*
 * Renders a HotkeyText view model as inline runs in one text block and an optional device label in
 * another. The text is rebuilt once on construction and again on every DataContext change. Symbol
 * slices are drawn in the Segoe MDL2 Assets icon font, centred on the baseline. Any other
 * DataContext leaves both blocks empty and hides the device label.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Whisper.ViewModels;

namespace Whisper.Views;

public partial class HotkeyTextView : UserControl
{
    private readonly FontFamily segoeAssets;

    public HotkeyTextView()
    {
        this.InitializeComponent();
        this.segoeAssets = new FontFamily("Segoe MDL2 Assets");
        // Subscribing here handles later DataContext changes, while the explicit call below covers
        // any context already present when the constructor runs.
        this.DataContextChanged += control_DataContextChanged;
        makeText(this.DataContext);
    }

    private void control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        makeText(e.NewValue);
    }

    private void makeText(object dataContext)
    {
        InlineCollection inlines = tbText.Inlines;
        // Clearing first keeps a rebuild from appending to the previous model's runs.
        inlines.Clear();
        tbDevice.Text = string.Empty;
        HotkeyText vm = dataContext as HotkeyText;
        if (vm == null) {
            tbDevice.Visibility = Visibility.Collapsed;
            return;
        }
        foreach (HotkeyText.Slice slice in vm.slices) {
            Run run = new(slice.text);
            if (slice.isSymbol) {
                run.FontFamily = segoeAssets;
                run.BaselineAlignment = BaselineAlignment.Center;
            }
            inlines.Add(run);
        }
        if (vm.device != null) {
            tbDevice.Text = vm.device;
            tbDevice.Visibility = Visibility.Visible;
        } else {
            tbDevice.Visibility = Visibility.Collapsed;
        }
    }
}
