/*
 * Shows the voice activity panel only when its DataContext is a VoiceActivityStatusVM and
 * collapses it otherwise, checking again on every DataContext change. itemStyle swaps the items
 * control's template by looking up a resource named itemTemplate followed by the enum name.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Whisper.Views
{
	public partial class VoiceActivityStatusView : UserControl
	{
		public VoiceActivityStatusView()
		{
			InitializeComponent();

			this.DataContextChanged += control_DataContextChanged;
			collapseUnused(this.DataContext);

			// Going through the property setter applies the Default template at construction.
			this.itemStyle = eItemStyle.Default;
		}

		private void control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			collapseUnused(e.NewValue);
		}

		private void collapseUnused(object dataContext)
		{
			bool shouldShow = dataContext is Whisper.ViewModels.VoiceActivityStatusVM;
			this.Visibility = shouldShow ? Visibility.Visible : Visibility.Collapsed;
		}

		public eItemStyle itemStyle
		{
			get
			{
				return m_itemStyle;
			}
			set
			{
				// Example: Compact selects the resource "itemTemplateCompact".
				string resourceName = string.Format("itemTemplate{0}", value);
				this.itemsControl.ItemTemplate = (DataTemplate)this.Resources[resourceName];
				m_itemStyle = value;
			}
		}

		public enum eItemStyle : byte
		{
			Default, Compact
		}

		private eItemStyle m_itemStyle;
	}
}
