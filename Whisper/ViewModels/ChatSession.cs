/*
 * Binds a native game-chat session to the owning view model. The constructor creates the session
 * with this object as its sink; state changes and new text are forwarded to the owner. The task
 * completes when disposed, or faults when the session reports Failed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Whisper.ViewModels;

/// <summary>
/// Represents a single chat-recognition session.<br/>
/// This is a binding layer between <see cref="iGameChatSink"/> and <see cref="ChatCaptureTestVM"/>
/// </summary>
internal sealed class ChatSession : iChatSession, IDisposable, iGameChatSink {
	private readonly ChatCaptureTestVM owner;
	private iGameChatSession? chatSession;
	private readonly TaskCompletionSource<bool> taskSource;

	#region iChatSession
	Task iChatSession.task=>taskSource.Task;
	bool iChatSession.speechToText()
	{
		var sess=chatSession;
		return sess!=null && sess.speechToText();
	}
	#endregion

	#region constructor
	internal ChatSession(ChatCaptureTestVM owner,iWhisperTranscribe whisper,in GameChatOptions chat)
	{
		this.owner=owner;
		taskSource=new();
		chatSession=whisper.gameChatSession(this,chat);
	}
	#endregion

	void IDisposable.Dispose()
	{
		// Exchange makes a second Dispose see null, so the session is disposed once; TrySetResult
		// does nothing if the task already faulted.
		var session=Interlocked.Exchange(ref chatSession,null);
		session?.Dispose();
		taskSource.TrySetResult(true);
	}

	#region iGameChatSink
	void iGameChatSink.stateChanged(eGameChatState newState,string? why)
	{
		// Failed is not passed to the owner; it faults the task instead, using why as the message
		// when given.
		if ( newState!=eGameChatState.Failed )
			owner.stateChanged(newState,why);
		else
			taskSource.TrySetException(why==null ? new ApplicationException() : new ApplicationException(why) );
	}
	void iGameChatSink.onNewText(in GameChatPointers pointers)=>owner.onNewText((GameChatSpans)pointers);
	#endregion
}
