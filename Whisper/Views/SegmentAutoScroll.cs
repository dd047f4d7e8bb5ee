using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Whisper.Views;

/// <summary>
/// Keeps a segment list scrolled to the bottom when the user is already there, when an item is added.
/// The view-model signals each addition; every registered scroller checks whether it belongs to it.
/// </summary>
public static class SegmentAutoScroll
{
    /// Called by the view-model when an item is being added.
    internal static void addingItem(object vm) {
        // Iterates a snapshot taken through Net4Compat.list, so the table can change during the
        // loop.
        foreach (var kv in Net4Compat.list(weakTable)) {
            kv.Value.addingItem(vm);
        }
    }

    public static void setupView(ScrollViewer scrollViewer, Dispatcher dispatcher) {
        // The nearest ItemsControl ancestor is the owner; the view model is matched against its
        // DataContext.
        var parents = visualParents(scrollViewer).OfType<ItemsControl>();
        var owner = parents.FirstOrDefault();
        if (owner == null) {
            throw new ArgumentException("Expected a scroll viewer inside an ItemsControl");
        }
        var impl = new Impl(scrollViewer, owner, dispatcher);
        // The table holds owners weakly, so an entry goes away with its control; a second call for
        // the same owner keeps the first entry.
        Net4Compat.TryAdd(weakTable, owner, impl);
    }

    private static readonly ConditionalWeakTable<ItemsControl, Impl> weakTable = new();

    // Shared no-op, awaited at background priority to let the layout catch up.
    private static readonly Action inaction = () => { };

    private static bool atTheBottom(ScrollViewer scroll) {
        // Content that fits the viewport counts as at the bottom, so scrolling follows once it
        // overflows.
        if (scroll.ExtentHeight <= scroll.ViewportHeight) {
            return true;
        }
        // The half-pixel tolerance absorbs fractional offsets left by layout rounding.
        return Math.Abs(scroll.VerticalOffset - scroll.ScrollableHeight) < 0.5;
    }

    private static IEnumerable<DependencyObject> visualParents(DependencyObject obj) {
        while (true) {
            obj = VisualTreeHelper.GetParent(obj);
            if (obj == null) {
                break;
            }
            yield return obj;
        }
    }

    private sealed class Impl
    {
        private readonly ScrollViewer scroll;
        private readonly ItemsControl owner;
        private readonly Dispatcher dispatcher;
        private bool m_adding;

        public Impl(ScrollViewer scroll, ItemsControl owner, Dispatcher dispatcher) {
            this.scroll = scroll;
            this.owner = owner;
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Async void runs on the caller's dispatcher thread, so the m_adding flag needs no
        /// locking.
        /// </summary>
        public async void addingItem(object vm) { 
            // Each scroller hears every segment add, so filter to our own.
            if (owner.DataContext != vm) {
                return;
            }
            // Drop overlapping signals until the pending one has completed.
            if (m_adding) {
                return;
            }
            m_adding = true;
            try {
                // Check the position before the new item is laid out.
                bool bottom = atTheBottom(scroll);

                // Let the container size to its content before scrolling.
                await dispatcher.InvokeAsync(inaction, DispatcherPriority.Background);

                if (bottom) {
                    scroll.ScrollToBottom();
                }
            } finally {
                // Reset in finally, so a failure while scrolling does not block every later add.
                m_adding = false;
            }
        }
    }
}
