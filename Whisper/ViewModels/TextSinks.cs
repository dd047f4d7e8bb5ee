/*
 * TextSinkBase records the audio track and the spoken language, and turns each batch of segments
 * into view items. TextSinkProgress turns window callbacks into completed and pending fractions of
 * the file's duration. onFileBegin has to come before the window callbacks because it sets the
 * tick-to-fraction multiplier. Progress is kept under syncRoot and only grows, capped at 1, except
 * when resetProgress sets it. Notifications are skipped when there are no subscribers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace Whisper.ViewModels;

/// <summary>
/// Receives transcription callbacks, turns each Segment into a T, and hands each batch to the
/// subclass.
/// </summary>
public abstract class TextSinkBase<T> : TextSinkProgress, iTextSink
	where T : class
{
	/// <summary>
	/// One buffer is reused for every batch and cleared at the start of onNewText, so a subclass
	/// that keeps this list would see it refilled by the next batch.
	/// </summary>
	private readonly List<T> newSegments = new List<T>();
	public LanguageItem? spokenLanguage { get; private set; }
	void iTextSink.onAudioInfo(iAudioTrack track, iFileProgress fileProgress)
	{
		audioTrack = track;
		if (propertyChangedHandler != null)
			notifyChanged(new PropertyChangedEventArgs(nameof(audioTrack)));
		setFileProgress(fileProgress);
	}

	public iAudioTrack? audioTrack { get; private set; }

	void iTextSink.onSpokenLanguage(string lang, string name)
	{
		spokenLanguage = new LanguageItem(lang, name);
		if (propertyChangedHandler != null)
			notifyChanged(new PropertyChangedEventArgs(nameof(spokenLanguage)));
	}

	public ObservableCollection<T> segments { get; } = new ObservableCollection<T>();

	/// <summary>
	/// The default token never cancels; a subclass overrides it to allow cancelling.
	/// </summary>
	protected virtual CancellationToken cancelToken => CancellationToken.None;
	bool iTextSink.shouldCancel() => cancelToken.IsCancellationRequested;
	void iTextSink.onNewText(IReadOnlyList<Segment> segments)
	{
		newSegments.Clear();
		foreach (var segment in segments)
			newSegments.Add(createItem(segment));

		// Not under syncRoot: the subclass may wait for the UI thread, which takes it to read progress
		addNewSegments(newSegments);
	}

	/// <summary>
	/// Adds items to the observable collection one at a time, in order, so bindings get one change
	/// per item.
	/// </summary>
	protected void addSegments(IReadOnlyList<T> newSegments)
	{
		foreach (var seg in newSegments)
			segments.Add(seg);
	}

	int iTextSink.selectAudioTrack(iAudioTrack[] tracks) => selectAudioTrack(tracks);
	/// <summary>
	/// By default the first track, index 0, is chosen.
	/// </summary>
	protected virtual int selectAudioTrack(iAudioTrack[] tracks) => 0;
	protected abstract T createItem(in Segment segment);
	protected abstract void addNewSegments(IReadOnlyList<T> newSegments);
	protected virtual void setFileProgress(iFileProgress fileProgress) { }
}

public abstract class TextSinkProgress : INotifyPropertyChanged, iTextProgressSink
{
	public TranscribeProgress progress => getProgress();
	/// <summary>
	/// A single cached argument object is reused for every progress notification.
	/// </summary>
	private readonly PropertyChangedEventArgs pceaProgress = new PropertyChangedEventArgs(nameof(progress));
	private double timeMultiplier;
	private ProgressStruct m_progress;

	protected readonly object syncRoot = new object();
	public event PropertyChangedEventHandler? PropertyChanged;
	protected abstract void notifyChanged(PropertyChangedEventArgs eventArgs);
	protected PropertyChangedEventHandler? propertyChangedHandler => PropertyChanged;
	protected abstract bool checkAccess();

	/// <summary>
	/// Stores the reciprocal of the duration in ticks, so a window position times this value gives
	/// a fraction of the file; for a 10 s file, 5 s becomes 0.5.
	/// </summary>
	void iTextProgressSink.onFileBegin(TimeSpan duration)
		=> timeMultiplier = 1.0 / duration.Ticks;

	private TranscribeProgress getProgress()
	{
		ProgressStruct ps;
		lock (syncRoot)
			ps = m_progress;
		return new TranscribeProgress(ps.completed, ps.pending);
	}

	/// <summary>
	/// Merges with the stored values by maximum, then caps at 1. For example, stored (0.3, 0.5) and
	/// input (0.2, 0.6) give (0.3, 0.6).
	/// </summary>
	private void updateWithMax(double completed, double pending)
	{
		lock (syncRoot)
		{
			completed = System.Math.Max(completed, m_progress.completed);
			pending = System.Math.Max(pending, m_progress.pending);
			completed = System.Math.Min(completed, 1.0);
			pending = System.Math.Min(pending, 1.0);
			m_progress = new ProgressStruct(completed, pending);
		}
	}

	/// <summary>
	/// For a 10 s file, a window from 2 s to 5 s reports completed 0.2 and pending 0.5 before the
	/// max merge.
	/// </summary>
	void iTextProgressSink.onWindowBegin(TimeSpan begin, TimeSpan end)
	{
		double prgBegin, prgEnd;
		prgBegin = begin.Ticks;
		prgEnd = end.Ticks;
		prgBegin *= timeMultiplier;
		prgEnd *= timeMultiplier;
		updateWithMax(prgBegin, prgEnd);
		if (propertyChangedHandler != null)
			notifyChanged(pceaProgress);
	}

	void iTextProgressSink.onWindowEnd(TimeSpan end)
	{
		double timeDone = timeMultiplier * end.Ticks;
		// Passing 0 as pending lets the max keep the earlier pending value while completed moves
		// forward.
		updateWithMax(timeDone, 0.0);
		if (propertyChangedHandler != null)
			notifyChanged(pceaProgress);
	}

	/// <summary>
	/// Skips the max merge, so this is the only path that can lower progress, for example to zero
	/// before a new file.
	/// </summary>
	public void resetProgress(TranscribeProgress val)
	{
		var ps = new ProgressStruct(val.completed, val.pending);
		lock (syncRoot)
			m_progress = ps;
		if (propertyChangedHandler != null)
			notifyChanged(pceaProgress);
	}

	/// <summary>
	/// Copied whole under the lock, so readers always see completed and pending from the same
	/// update.
	/// </summary>
	private readonly struct ProgressStruct
	{
		public readonly double completed;
		public readonly double pending;

		public ProgressStruct(double completed, double pending)
		{
			this.completed = completed;
			this.pending = pending;
		}
	}
}
