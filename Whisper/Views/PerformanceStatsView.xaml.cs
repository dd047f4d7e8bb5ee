/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Whisper.Views;

public partial class PerformanceStatsView : UserControl
{
    public PerformanceStatsView()
    {
        this.InitializeComponent();
    }
}
