/*
 * Exposes segment display preferences to the UI: the highlight mode, as one of the reflected enum
 * items, and whether filtered-out words are shown. Both properties read from and write through the
 * owner's segmentViewPrefs, replacing the whole value, so the owner raises its update event and
 * persists the change.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

using Whisper.Capture;

namespace Whisper.ViewModels
{
	public sealed class LiveSegmentPrefsVM : INotifyPropertyChanged
	{
		public LiveSegmentsCollection owner { get; }

		private static readonly EnumItem<eWordHighlight>[] s_highlightItems = EnumItem<eWordHighlight>.reflect();

		internal LiveSegmentPrefsVM(LiveSegmentsCollection owner)
		{
			this.owner = owner;
			// Starts with the first reflected item and keeps it when no item matches the stored
			// highlight value.
			m_highlight = s_highlightItems[0];
			var prefs = owner.segmentViewPrefs;
			var hi = prefs.wordHighlight;
			var item = s_highlightItems.FirstOrDefault(i => i.value == hi);
			if (item != null)
				m_highlight = item;
		}

		public PrefsItem[] highlightItems
		{
			get {
				return s_highlightItems;
			}
		}

		public PrefsItem selectedHighlightItem {
			set {
				// The value must be an item from highlightItems. It is stored before the
				// comparison, and PropertyChanged fires only when the preference actually changes.
				m_highlight = (EnumItem<eWordHighlight>)value;
				var prefs = owner.segmentViewPrefs;
				if (m_highlight.value == prefs.wordHighlight)
					return;
				prefs = new (m_highlight.value, prefs.showFilteredOut);
				owner.segmentViewPrefs = prefs;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(selectedHighlightItem)));
			}
			get => m_highlight;
		}
		private EnumItem<eWordHighlight> m_highlight;

		public bool showFilteredOut
		{
			get {
				return owner.segmentViewPrefs.showFilteredOut;
			}
			set {
				var prefs = owner.segmentViewPrefs;
				if (value == prefs.showFilteredOut)
					return;
				prefs = new(prefs.wordHighlight, value);
				owner.segmentViewPrefs = prefs;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(showFilteredOut)));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
