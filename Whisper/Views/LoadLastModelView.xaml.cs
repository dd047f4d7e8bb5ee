/*
 * Code-behind for a control whose title text is replaced through setMessage.
 */
using System.Windows.Controls;

namespace Whisper.Views;

public partial class LoadLastModelView : UserControl
{
    public LoadLastModelView()
    {
        this.InitializeComponent();
    }

    public void setMessage(string text)
    {
        this.tbTitle.Text = text;
    }
}
