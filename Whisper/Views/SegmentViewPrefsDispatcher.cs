using System.Runtime.CompilerServices;
using Whisper.ViewModels;

namespace Whisper.Views
{
	/// <summary>
	/// Dispatches the <see cref="iSegmentViewPrefsUpdated.viewPrefsUpdated"/> event.
	/// The dispatcher holds weak references to every sink, so it won't keep them alive.
	/// Typically there's just one sink, the collection VM.
	/// </summary>
	/// <remarks>
	/// This class exists to reduce code duplication, see <see cref="SegmentViewPrefsDispatcher{T}"/>.
	/// </remarks>
	internal sealed record ViewPrefsDispatcher
	{
		/// <summary>
		/// Reference-typed so the count can be changed in place through the value stored in the
		/// weak table.
		/// </summary>
		private sealed class SubscribeCounters
		{
			public int counter = 0;
		}

		private readonly ConditionalWeakTable<iSegmentViewPrefsUpdated, iSegmentsCollection> views = new();
		private readonly ConditionalWeakTable<iSegmentsCollection, SubscribeCounters> sinks = new();

		public void subscribe(iSegmentsCollection sink, iSegmentViewPrefsUpdated item)
		{
			// Only the first item for a sink hooks the event, so each sink event runs the relay
			// once however many views use it.
			var counters = sinks.GetOrCreateValue(sink);
			if (counters.counter==0)
				sink.viewPrefsUpdated += sink_viewPrefsUpdated;
			++counters.counter;
			// Each view maps to a single sink; re-subscribing a view to another sink replaces the
			// earlier entry.
			views.AddOrUpdate(item, sink);
		}

		/// <summary>
		/// Relay an event from <see cref="iSegmentsCollection.viewPrefsUpdated"/>
		/// to the individual views.
		/// </summary>
		private void sink_viewPrefsUpdated(iSegmentsCollection sink, SegmentViewPrefs newPrefs)
		{
			// Relays only to views whose recorded sink is the one that raised the event.
			foreach (var item in views.list())
			{
				if (ReferenceEquals(sink, item.Value))
				{
					item.Key.viewPrefsUpdated(sink, newPrefs);
				}
			}
		}

		/// <summary>
		/// Stop watching the given <paramref name="item"/>.
		/// </summary>
		public void unsubscribe(iSegmentsCollection sink, iSegmentViewPrefsUpdated item)
		{
			// The view entry is removed even when the counter checks below log a warning.
			views.Remove(item);
			if (sinks.TryGetValue(sink, out var counters))
			{
				if (counters.counter > 0)
				{
					--counters.counter;
					// The last unsubscribe unhooks the sink event and drops its counter so a later
					// subscribe hooks it again.
					if (counters.counter==0)
					{
						sink.viewPrefsUpdated -= sink_viewPrefsUpdated;
						sinks.Remove(sink);
					}
				}
				else
				{
					Cgml.Logger.Warning("SegmentPrefsUpdates.unsubscribe called too many times");
				}
			}
			else
			{
				Cgml.Logger.Warning("SegmentPrefsUpdates.unsubscribe called without subscribing first");
			}
		}
	}

	/// <summary>
	/// Dispatches the <see cref="iSegmentViewPrefsUpdated.viewPrefsUpdated"/> event.
	/// The dispatcher holds weak references to every sink, so it won't keep them alive.
	/// Typically there's just one sink, the collection VM.
	/// </summary>
	/// <typeparam name="T">
	/// Implementer of <see cref="iSegmentViewPrefsUpdated"/> to be registered.
	/// Must implement <see cref="object.ToString"/> so that it can be identified in the log or the debugger,
	/// because identity is how activation is tracked.
	/// </typeparam>
	public sealed class SegmentViewPrefsDispatcher<T> where T : class, iSegmentViewPrefsUpdated
	{
		private readonly ViewPrefsDispatcher impl = new();

		/// <summary>Request updates through <paramref name="item"/>.</summary>
		public void subscribe(iSegmentsCollection owner, T item) => impl.subscribe(owner, item);

		/// <summary>
		/// Stop watching the given <paramref name="item"/>.
		/// </summary>
		public void unsubscribe(iSegmentsCollection owner, T item) => impl.unsubscribe(owner, item);
	}
}
