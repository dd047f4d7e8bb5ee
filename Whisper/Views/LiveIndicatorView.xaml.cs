using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Whisper.ViewModels;

namespace Whisper.Views;

/// <summary>
/// Circular status indicator bound to a <see cref="LiveIndicatorVM"/>.
/// Size, stroke and per-state brushes are exposed as properties so the
/// same view can be restyled without changing code-behind.
/// </summary>
public partial class LiveIndicatorView : UserControl
{
    /// <summary>Default view model shown when the host hasn't bound one of its own.</summary>
    public sealed class IdleVM
    {
        /// <summary>
        /// Always Idle, so the circle stays in its inactive colour.
        /// </summary>
        public eLiveIndicatorStatus status { 
            get { return eLiveIndicatorStatus.Idle; } 
        }
        public IdleVM() { }
    }

    private readonly IdleVM idleViewModel;

    public LiveIndicatorView()
    {
        InitializeComponent();
        idleViewModel = new IdleVM();
        DataContextChanged += control_DataContextChanged;
        // Apply once for the initial DataContext, because the change event only fires on later
        // changes.
        onDataContextChanged(DataContext);
    }

    private void control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        onDataContextChanged(e.NewValue);
    }

    private void onDataContextChanged(object dataContext)
    {
        // For a real view model, clear the local value so the circle inherits this control's
        // DataContext again.
        if (dataContext is LiveIndicatorVM) {
            circle.ClearValue(FrameworkElement.DataContextProperty);
        } else {
            // Anything else, null included, gets the fixed idle model, so the status binding
            // always resolves.
            circle.DataContext = idleViewModel;
        }
    }

    /// <summary>Convenience: drives <c>Width</c>/<c>Height</c> together.</summary>
    public double diameter
    {
        get { return circle.Width; }
        // Setting one value keeps the circle round, so 12 gives a 12 by 12 circle.
        set {
            circle.Width = value;
            circle.Height = value;
        }
    }

    /// <summary>Pass-through to the underlying ellipse's stroke thickness.</summary>
    public double strokeThickness
    {
        get { return circle.StrokeThickness; }
        set { circle.StrokeThickness = value; }
    }

    /// <summary>Pass-through to the underlying ellipse's stroke brush.</summary>
    public Brush strokeBrush
    {
        get { return circle.Stroke; }
        set { circle.Stroke = value; }
    }

    private LiveIndicatorBrushConverter converter
    {
        // The converter is the instance declared in this control's resources, so the brush
        // properties below edit the one the binding uses.
        get { return (LiveIndicatorBrushConverter)this.Resources["brushConverter"]; }
    }

    /// <summary>Brush applied in the <see cref="eLiveIndicatorStatus.Idle"/> state.</summary>
    public Brush idle
    {
        get { return converter.IdleBrush; }
        // Changing a brush here does not refresh a binding that is already evaluated; it applies
        // from the next conversion.
        set { converter.IdleBrush = value; }
    }

    /// <summary>Brush applied during <see cref="eLiveIndicatorStatus.Blink1"/>.</summary>
    public Brush blink1
    {
        get { return converter.Blink1Brush; }
        set { converter.Blink1Brush = value; }
    }

    /// <summary>Brush applied during <see cref="eLiveIndicatorStatus.Blink2"/>.</summary>
    public Brush blink2
    {
        get { return converter.Blink2Brush; }
        set { converter.Blink2Brush = value; }
    }
}
