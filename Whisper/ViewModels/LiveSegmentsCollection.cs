/*
 * Holds the captured speech segments shown by the UI, together with the preferences for rendering
 * them. Each incremental read from capture is rebuilt, under a lock, into one scratch
 * LiveCaptureText. That text goes first to the optional live-text observer and then to
 * addNewSegments. Two flags record whether any segment exists and whether any final one does, and
 * a change event fires only for a flag that flipped. Derived classes supply preference storage,
 * the thread check and how change events are invoked.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;

using Whisper.Capture;

namespace Whisper.ViewModels
{
	public abstract partial class LiveSegmentsCollection : INotifyPropertyChanged
		, iSegmentsCollection
	{
		public ObservableCollection<CapturedSegment> segments { get; } = new();
		private readonly LiveCaptureText captureText = new();
		private readonly object syncRoot = new();
		private readonly int maxOldSegments;

		private readonly PropertyChangedEventArgs pceaAnySegments = new(nameof(anySegments));
		private readonly PropertyChangedEventArgs pceaAnyFinalSegments = new(nameof(anyFinalSegments));

		[Flags]
		private enum ContentFlags : byte
		{
			AnySegments = 1<<0,
			AnyFinal = 1<<1,
		}

		private SegmentViewPrefs m_viewPrefs;
		public iLiveTextObserver liveTextObserver;

		public LiveSegmentsCollection(int maxOldSegments = 65536)
		{
			// The limit must lie between 1 and 65536 inclusive.
			if (maxOldSegments < 1 || maxOldSegments > 65536)
				throw new ArgumentOutOfRangeException();
			this.maxOldSegments = maxOldSegments;

			// liveSegmentPrefs is virtual and is read here in the constructor, so an override runs
			// before the derived class's own constructor body and may use only state that is
			// already set. When it returns null, the prefs keep their default value.
			var prefsAccess = liveSegmentPrefs;
			if (prefsAccess != null)
				m_viewPrefs = prefsAccess.load();
			segmentPrefsVm = new(this);
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected PropertyChangedEventHandler propertyChangedHandler => PropertyChanged;

		protected void raiseChanged(PropertyChangedEventArgs pcea)
		{
			// The handler is copied first, so a subscriber leaving between the null test and the
			// call cannot cause a null invocation.
			var handler = PropertyChanged;
			if (handler != null)
				raiseChanged(handler, pcea);
		}
		protected virtual void raiseChanged(PropertyChangedEventHandler handler, PropertyChangedEventArgs pcea)
			=> handler.Invoke(this, pcea);

		internal void clearCaptureText()
		{
			captureText.clear();
		}

		internal virtual void addNewSegments(LiveCaptureText newSegments)
		{
			addSegments(newSegments);
		}

		/// <summary>
		/// Add incremental reads from capture
		/// </summary>
		internal void onNewText(LiveCaptureSpans spans)
		{
			lock (syncRoot)
			{
				// The scratch text is cleared on every call, so it holds only the spans of this
				// read.
				captureText.clear();
				captureText.add(spans);
				notifyLiveObserver();
				addNewSegments(captureText);
			}
		}

#region View preferences

		/// <summary>
		/// Relevant prefs for text rendering
		/// </summary>
		public SegmentViewPrefs segmentViewPrefs
		{
			get => m_viewPrefs;
			internal set {
				// Setting an equal value raises no event and writes nothing to storage.
				if (value == m_viewPrefs)
					return;
				m_viewPrefs = value;
				viewPrefsUpdated?.Invoke(this, value);
				liveSegmentPrefs?.save(in value);
			}
		}
		public event Action<iSegmentsCollection,SegmentViewPrefs> viewPrefsUpdated;
		/// <summary>
		/// Persistence of <see cref="segmentViewPrefs"/>
		/// </summary>
		protected virtual iLiveSegmentPrefs liveSegmentPrefs => null;
		/// <summary>
		/// Whether the calling thread has access to this object
		/// </summary>
		protected virtual bool checkAccess() => true;

		/// <summary>
		/// Whether caller may manipulate this object
		/// </summary>
		internal bool guiThread => checkAccess();

		/// <summary>
		/// ViewModel bound to UI for managing display
		/// of captured speech.
		/// </summary>
		public LiveSegmentPrefsVM segmentPrefsVm { get; }

#endregion

		protected virtual void addingNewSegment()
		{
		}

		/// <summary>
		/// Notify registered observer of all captured words
		/// </summary>
		private void notifyLiveObserver()
		{
			var observer = liveTextObserver;
			if (observer is null)
				return;
			observer.onNewText(captureText.spans());
		}

		public bool anySegments => (m_flags & ContentFlags.AnySegments) != 0;
		public bool anyFinalSegments => (m_flags & ContentFlags.AnyFinal) != 0;

		private ContentFlags m_flags;

		public void clear()
		{
			segments.Clear();
			updateFlags();
		}

		private void updateFlags()
		{
			static ContentFlags computeFlags(System.Collections.Generic.IEnumerable<CapturedSegment> list)
			{
				byte flags = 0;
				foreach (var i in list)
				{
					flags |= (byte)ContentFlags.AnySegments;
					// Once a final segment is seen both bits are set, so the loop stops. For
					// [mutable, final] the flags become 3; for an empty list they are 0.
					if (!i.mutable)
					{
						flags |= (byte)ContentFlags.AnyFinal;
						break;
					}
				}
				return (ContentFlags)flags;
			}

			var val = computeFlags(segments);
			if (val == m_flags)
				return;
			// The XOR keeps only the bits that differ, so going from AnySegments alone to both
			// flags raises only the anyFinalSegments notification.
			var diff = val^m_flags;
			m_flags = val;
			if ((diff & ContentFlags.AnyFinal) != 0)
				raiseChanged(pceaAnyFinalSegments);
			if ((diff & ContentFlags.AnySegments) != 0)
				raiseChanged(pceaAnySegments);
		}

		/// <summary>
		/// Collect all final text from session
		/// </summary>
		public string collectFinalText()
		{
			var sb = new StringBuilder();
			foreach (var i in segments)
				i.collectFinalText(sb);
			return sb.ToString();
		}
	}
}
