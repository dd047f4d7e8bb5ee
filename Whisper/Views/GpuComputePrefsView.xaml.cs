/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Whisper.Views;

public partial class GpuComputePrefsView : UserControl
{
    public GpuComputePrefsView()
    {
        InitializeComponent();
    }
}
