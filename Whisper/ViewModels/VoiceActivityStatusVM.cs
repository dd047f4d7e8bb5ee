/*
 * Shows a 64-bit voice activity bitmap in the GUI as 64 items, one per bit. onVoiceActivity can be
 * called from any thread: it stores the bitmap in a volatile field and posts a callback to the
 * dispatcher only when the value changed. The callback runs on the GUI thread and skips a value
 * that matches what it applied last. Each item raises PropertyChanged only when its own bit flips,
 * and all items share one event args instance.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Threading;
using Whisper.Capture;

namespace Whisper.ViewModels
{
	#nullable enable
	public sealed class VoiceActivityStatusVM
	{
		public sealed class Item : PropertyChangedBase
		{
			readonly ulong bit;

			internal Item( int index, bool rtl )
			{
				// For left-to-right text, item 0 maps to bit 63, so the highest bit is shown
				// first; with RTL, item i maps to bit i.
				if( !rtl ) index = 63 - index; // For user-friendly alignment, although not 100% correct for RTL languages.
				bit = (ulong)1 << index;
			}

			public bool active { get; private set; }

			internal void update( ulong bitmap, PropertyChangedEventArgs pcea )
			{
				bool act = ( bitmap & bit ) != 0;
				if( act != active )
				{
					active = act;
					Notify( pcea );
				}
			}
		}


		public Item[] items { get; }

		readonly PropertyChangedEventArgs changedEventArgs;
		readonly Action vadActivityCallback;
		readonly Dispatcher dispatcher;

		volatile nuint vadBitmapPending;
		nuint vadBitmapGui;

		private VoiceActivityStatusVM( Dispatcher dispatcher, bool rtl )
		{
			this.dispatcher = dispatcher;

			items = new Item[ 64 ];
			for( int i = 0; i < 64; i++ )
				items[i] = new Item( i, rtl );

			changedEventArgs = new PropertyChangedEventArgs( nameof( Item.active ) );

			vadActivityCallback = updateVadCallback;
		}

		public VoiceActivityStatusVM( Dispatcher dispatcher )
			: this( dispatcher, CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft )
		{
		}

		private void updateVadCallback()
		{
			nuint bitmap = vadBitmapPending;
			if( bitmap == vadBitmapGui ) return;

			vadBitmapGui = bitmap;

			foreach( Item item in items )
				item.update( bitmap, changedEventArgs );
		}

		public void onVoiceActivity( ulong bitmap )
		{
			// This is a checked conversion: in a process where nuint is 32 bits, a bitmap above
			// uint.MaxValue throws OverflowException.
			nuint newValue = checked( (nuint)bitmap );
			if( vadBitmapPending == newValue ) return;

			vadBitmapPending = newValue;
			dispatcher.BeginInvoke( vadActivityCallback );
		}

		internal void resetToIdle()
		{
			// Clears all items. Off the GUI thread the callback is posted even when the pending
			// value was already zero, and in that case the callback returns early.
			vadBitmapPending = 0;

			if( !dispatcher.CheckAccess() )
				dispatcher.BeginInvoke( vadActivityCallback );
			else
			{
				// We've been invoked in from the GUI thread and it's okay to invoke the logic directly
				updateVadCallback();
			}
		}

	}
}
