/*
 * Renders one text segment view model into a TextBlock and re-renders it when the owning
 * collection's view preferences change. It tracks the current segment and whether the control is
 * loaded. It subscribes to a shared static SegmentViewPrefsDispatcher only while a segment is
 * present and the control is loaded. It unsubscribes on unload, or when the data context moves to
 * another segment.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Whisper.ViewModels;

using TextBlock = System.Windows.Controls.TextBlock;


namespace Whisper.Views
{
	public partial class SegmentView : UserControl, iSegmentViewPrefsUpdated
	{
		public SegmentView()
		{
			InitializeComponent();

			this.DataContextChanged += control_dataContextChanged;
			// Handles whatever DataContext exists now; later changes arrive through
			// DataContextChanged.
			dataContextChanged(this.DataContext as iTextSegmentVM);

			Loaded += control_Loaded;
			Unloaded += control_Unloaded;
		}

		private void subscribe(iTextSegmentVM segment)
		{
			prefUpdates.subscribe(segment.owner, this);
		}

		private void unsubscribe(iTextSegmentVM segment)
		{
			prefUpdates.unsubscribe(segment.owner, this);
		}

		private void control_Loaded(object sender, RoutedEventArgs e)
		{
			if(currentSegment!=null)
			{
				subscribe(currentSegment);
			}
			loaded = true;
		}

		private void control_Unloaded(object sender, RoutedEventArgs e)
		{
			if(currentSegment!=null)
			{
				unsubscribe(currentSegment);
			}
			loaded = false;
		}

		private void dataContextChanged(iTextSegmentVM segment)
		{
			// Same segment again: skips re-rendering and avoids subscribing twice.
			if(object.ReferenceEquals(currentSegment, segment))
			{
				return;
			}
			if(currentSegment != null)
			{
				if(loaded)
				{
					unsubscribe(currentSegment);
				}
				currentSegment = null;
			}
			currentSegment = segment;
			if(segment == null)
			{
				return;
			}

			segment.makeText(textBlock.Inlines, segment.owner.segmentViewPrefs);
			if(this.loaded)
			{
				subscribe(segment);
			}
		}

		private void control_dataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			dataContextChanged(e.NewValue as iTextSegmentVM);
		}

		/// <summary>
		/// Called by the dispatcher with the new prefs; it rebuilds the inlines of the current
		/// segment, or does nothing when there is none.
		/// </summary>
		void iSegmentViewPrefsUpdated.viewPrefsUpdated(iSegmentsCollection sink, SegmentViewPrefs prefs)
		{
			iTextSegmentVM item = currentSegment;
			if(item == null)
			{
				return;
			}
			item.makeText(textBlock.Inlines, prefs);
		}

		private static readonly SegmentViewPrefsDispatcher<SegmentView> prefUpdates = new SegmentViewPrefsDispatcher<SegmentView>();
		private iTextSegmentVM currentSegment;
		private bool loaded;
	}
}
