/*
 * Code-behind that forwards each button click to the ModelConfigVM held in the DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Whisper.ViewModels;

namespace Whisper.Views;

public partial class ModelConfigView : UserControl
{
    public ModelConfigView()
    {
        InitializeComponent();
    }

    private ModelConfigVM viewModel {
        get {
            // A DataContext of any other type makes this cast throw.
            return (ModelConfigVM)this.DataContext;
        }
    }

    private void loadModel_click(object sender, RoutedEventArgs e)
    {
        this.viewModel.actLoadModel();
    }

    private void download_Click(object sender, RoutedEventArgs e)
    {
        // A mouse click passes false. Activation while the pointer isn't over the button, or from
        // a sender that isn't a Button, passes true.
        bool direct = (sender as Button)?.IsMouseOver ?? false;
        this.viewModel.modelPicker.downloader.launch(!direct);
    }

    private void gpuPrefs_click(object sender, RoutedEventArgs e)
    {
        this.viewModel.actGpuPrefs();
    }

    private void cancel_click(object sender, RoutedEventArgs e)
    {
        this.viewModel.actCancel();
    }

    private void update_click(object sender, RoutedEventArgs e)
    {
        this.viewModel.checkForUpdates();
    }
}
