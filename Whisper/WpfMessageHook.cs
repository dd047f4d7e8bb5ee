using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Interop;

namespace Whisper;

/// <summary>
/// Hook to Windows messages (before they're processed by application)
/// </summary>
public static class WpfMessageHook {
	/// <summary>
	/// Hook WPF window to WM_xxx messages.<br/>
	/// This allows to remotely manipulate with the window, and respond to various Windows events.
	/// </summary>
	public static void subscribe(Window window, iWindowMessageHook hook)
	{
		// One Subscriber per window; the table holds it weakly, so it goes away with the window
		// and needs no explicit cleanup.
		Subscriber setup = subscribers.GetValue(window, wnd => {
			return new Subscriber();
		});
		// The same hook object can be subscribed only once per window; a second call throws.
		if (!setup.hooks.Add(hook))
			throw new InvalidOperationException("Already subscribed");
		// The HwndSource hook is installed at most once per window; later subscribers only join
		// the set.
		if (setup.hooked)
			return;
		// create/hook HwndSource first time we connect to this window
		IntPtr hwnd = new WindowInteropHelper(window).Handle;
		// The window has no handle until SourceInitialized fires, so installing the hook is
		// deferred until then.
		if (hwnd == IntPtr.Zero) {
			window.SourceInitialized += window_SourceInitialized;
		} else {
			setup.sourceInitialised = true;
			if (!setup.hooked) {
				HwndSource.FromHwnd(hwnd).AddHook(setup.sourceHook);
				setup.hooked = true;
			}
		}
	}
	/// <summary>
	/// Stop hooking window message
	/// </summary>
	public static bool unsubscribe(Window window, iWindowMessageHook hook)
	{
		if (!subscribers.TryGetValue(window, out Subscriber setup))
			return false;
		// The HwndSource hook stays installed after the last unsubscribe; with an empty set it
		// reports every message as not handled.
		if (!setup.hooks.Remove(hook))
			return false;
		return true;
	}
	private static void window_SourceInitialized(object sender, EventArgs e)
	{
		Window window = (Window)sender;
		// The handler detaches itself; it is attached once for each hook subscribed before the
		// handle existed, and only the first installs the hook.
		window.SourceInitialized -= window_SourceInitialized;
		if (!subscribers.TryGetValue(window, out Subscriber sub) || sub.hooked)
			return;
		sub.sourceInitialised = true;
		HwndSource.FromHwnd(new WindowInteropHelper(window).Handle).AddHook(sub.sourceHook);
		sub.hooked = true;
	}

	private static readonly ConditionalWeakTable<Window, Subscriber> subscribers = new();

	[System.Diagnostics.CodeAnalysis.SuppressMessage("Code Quality", "IDE0051:Remove unused private members", Justification = "Code use delegation thru HwndSource object")]
	private sealed class Subscriber {
		public readonly HwndSourceHook sourceHook;
		public bool sourceInitialised;
		public bool hooked;
		public readonly HashSet<iWindowMessageHook> hooks = new();
		private readonly List<iWindowMessageHook> hooksList = new();

		public Subscriber() { sourceHook = new HwndSourceHook(hookFunc); }
		IntPtr hookFunc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// A nested call, made while a hook handles a message, copies into a list of its own,
			// so the outer loop's list stays as it is.
			List<iWindowMessageHook> list = hooksList.Count > 0 ? new() : hooksList;
			try {
				if (hooks.Count <= 0) {
					handled = false;
					return IntPtr.Zero;
				}

				// The set is copied before the loop, so a hook that subscribes or unsubscribes
				// while handling a message does not change the collection being enumerated.
				list.AddRange(hooks);
				foreach (iWindowMessageHook hook in list) {
					// The first hook returning a non-null value wins; later hooks never see that
					// message.
					IntPtr? res = hook.windowMessageHook(hwnd, msg, wParam, lParam);
					if (res != null) {
						handled = true;
						return res.Value;
					}
				}

				handled = false;
				return IntPtr.Zero;
			} catch (Exception x) {
				System.Diagnostics.Debug.Fail("Exception", x.ToString());
				handled = true;
				return IntPtr.Zero;
			} finally {
				// The buffer is cleared so it does not keep hook objects alive between messages.
				list.Clear();
			}
		}
	};
}
