/*
 * Receives callbacks from the capture engine and turns them into view-model state. New text goes
 * to the base segment collection, while latency, GPU load and inference time are stored and
 * announced through property-change events. A stop request is only a flag, returned whenever
 * shouldCancel is called. Volatile fields and Interlocked writes let these values be set from a
 * different thread than the one reading them. sessionStarting and sessionCompleted reset the
 * displayed values.
 */
using System;
using System.Threading;
using System.ComponentModel;

using Whisper.Capture;

namespace Whisper.ViewModels
{
	public abstract class LiveCaptureSink : LiveSegmentsCollection
		, iCaptureSink
	{
		public LiveCaptureSink(iLiveTokensFilter filters, int maxOldSegments = 65536)
			: base(maxOldSegments)
		{
			m_filters = filters;
			latencyInfo = new LatencyInfo();
		}

		/// <summary>
		/// Returns true, the value just assigned; nothing else happens here, and the flag is read
		/// only by shouldCancel.
		/// </summary>
		public bool stopSession() => m_cancel = true;

		private volatile bool m_cancel;
		private volatile float m_gpuUtilisation;
		private readonly iLiveTokensFilter m_filters;

		private readonly PropertyChangedEventArgs pceaLatency = new PropertyChangedEventArgs(nameof(latencyInfo));
		private readonly PropertyChangedEventArgs pceaGpuLoad = new PropertyChangedEventArgs(nameof(gpuUtilisation));
		private volatile string m_inferenceTime = "n/a";
		private readonly PropertyChangedEventArgs pceaInferenceTime = new PropertyChangedEventArgs(nameof(inferenceTime));

		bool iCaptureSink.shouldCancel() => m_cancel;

		void iCaptureSink.onNewText(in LiveCapturePointers lcp)
		{
			base.onNewText(lcp);
		}

		/// <summary>
		/// Voice activity reports are ignored.
		/// </summary>
		void iCaptureSink.onVoiceActivity(ulong bitmap)
		{
		}

		void iCaptureSink.latencyInfo(in Whisper.LatencyInfo info)
		{
			latencyInfo = new LatencyInfo(in info);
			raiseChanged(pceaLatency);
		}

		void iCaptureSink.gpuUtilisation(float percentage)
		{
			setGpuLoad(percentage);
		}

		void iCaptureSink.transcribeTime(long ticks)
		{
			setInferenceTime(ticks);
		}

		public LatencyInfo latencyInfo { get; private set; }

		/// <summary>
		/// Prepare VM for operations.
		/// </summary>
		protected void sessionStarting()
		{
			// @THREAD:GUI
			base.clearCaptureText();
			latencyInfo = new LatencyInfo();
			raiseChanged(pceaLatency);
		}

		protected void sessionCompleted()
		{
			// @THREAD:GUI
			setGpuLoad(0);
			setInferenceTime(0);
		}

		public float gpuUtilisation => m_gpuUtilisation;

		private void setGpuLoad(float percentage)
		{
			Interlocked.Exchange(ref m_gpuUtilisation, percentage);
			raiseChanged(pceaGpuLoad);
		}

		public string inferenceTime => m_inferenceTime;

		private void setInferenceTime(long ticks)
		{
			string text;
			// Zero or negative ticks mean no measurement; otherwise 15,000,000 ticks gives 1.50s.
			if (ticks > 0)
			{
				var t = TimeSpan.FromTicks(ticks).TotalSeconds;
				text = $"{t:F2}s";
			}
			else
			{
				text = "n/a";
			}
			Interlocked.Exchange(ref m_inferenceTime, text);
			raiseChanged(pceaInferenceTime);
		}

		iLiveTokensFilter iCaptureSink.liveFilter() => m_filters;
	}
}
