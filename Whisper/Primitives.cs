/*
 * Declares the shared vocabulary between the .NET app and a native transcription engine reached
 * through ComLight: byte-sized enums, bit-flag masks, COM interfaces and callback delegates.
 * Interfaces marked ToNative are native objects called from .NET, and ToManaged ones are
 * implemented in .NET and called back by native code. iWhisperFactory.loadModel yields an
 * iWhisperTranscribe, whose transcribeFile, captureAudio and gameChatSession report results
 * through iTextSinkInterop, iCaptureSink and iGameChatSink. Plain managed interfaces such as
 * iTextSink, iTextProgressSink and the ViewModels ones carry the same kind of events in .NET
 * types.
 */
using ComLight;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Whisper
{
    /// <summary>
    /// Values run in sequence from Tiny = 0, so Base is 1 and Turbo is 5; the byte base type keeps
    /// each value one byte wide.
    /// </summary>
    public enum eModelSize : byte
    {
        Tiny = 0,
        Base,         //default
        Small,
        Medium,
        Large,
        Turbo
    }

    /// <summary>
    /// Only two explicit values, 0 and 1, so the enum behaves like a boolean stored in a byte.
    /// </summary>
    public enum eTensorCompression : byte
    {
        Uncompressed = 0,
        Compressed = 1
    }

    /// <summary>
    /// Each member is its own bit, so tactics combine with OR: UseVoiceActivity | VadSegments gives
    /// 3, and adding SplitLongSegments gives 19; the highest bit, 64, still fits the byte base
    /// type.
    /// </summary>
    [Flags]
    [SuppressMessage("Naming", "CA1717:Only FlagsAttribute enums should have plural names")]
    public enum eTranscribeTactic : byte
    {
        UseVoiceActivity = 1 << 0,       //limit to speech only, technically first bit cannot be disabled
        VadSegments = 1 << 1,            //limit to speech only, create segments around speech window(s)
        WordFilters = 1 << 2,
        WordsUnfiltered = 1 << 3,        //create segments from none widows (for debug only purposes)
        SplitLongSegments = 1 << 4,      //Split acquired segments(combined windows) into several iff segment dutation is long
        ClearPrompsAcrossSlices = 1 << 5,//Starting every new speech window, clear accumulated prompt
        TemporalFallback = 1 << 6        //Failsafe against hallucinating when language changes mid-way
    }

    /// <summary>
    /// Values rise from Empty = 0 to Speech = 4, each later state meaning the window got further
    /// through detection.
    /// </summary>
    public enum WindowStatus : byte
    {
        /// <summary>
        /// Description texts are display strings that can be read back through reflection or
        /// TypeDescriptor; they do not change the numeric values.
        /// </summary>
        [Description("Empty state")]
        Empty = 0, //no voice start/end markers (may also happen due to worker thread crash)

        [Description("No voice detected")]
        NoVoice,   //no voice found

        [Description("No speech recognized")]
        NoSpeech,  //voice found, nothing is speech-like

        [Description("Speech rejected by quality checks")]
        FilteredSpeech, //voice found, detected speech-like noice but, then, speech window got filtered by various quality checks

        [Description("Speech detected")]
        Speech     //voice found, detected speech-like nopise and nothing else have gone wrong
    }

    /// <summary>
    /// A word's status is a bit mask of every reason it was flagged, e.g. ZeroDuration | TextVAD =
    /// 9; only a value of 0 means no reason was found.
    /// </summary>
    [Flags]
    [SuppressMessage("Naming", "CA1717:Only FlagsAttribute enums should have plural names")]
    public enum WordStatus : byte
    {
        /// <summary>
        /// Good takes no explicit value, so it is 0, the empty mask.
        /// </summary>
        Good,

        [Description("zero duration")]
        ZeroDuration = 1 << 0,

        [Description("low text probability")]
        TextProbability = 1 << 1,

        [Description("low tokens probability")]
        TokensProbability = 1 << 2,

        [Description("text voice activity")]
        TextVAD = 1 << 3,

        [Description("tokens voice activity")]
        TokensVAD = 1 << 4,

        [Description("combined rule")]
        CombinedRule = 1 << 5,
    }

    public enum eTask : byte
    {
        Transcribe = 0,
        Translate
    }

    /// <summary>
    /// Modifiers combine as bits: Control | Shift = 6, Alt | Control | Win = 11.
    /// </summary>
    [Flags]
    [SuppressMessage("Naming", "CA1717:Only FlagsAttribute enums should have plural names")]
    public enum eKeyModifiers : uint
    {
        //These bit values correspond to MOD_ALT, MOD_CONTROL etc
        Alt = 1,
        Control = 2,
        Shift = 4,
        Win = 8,
    }

    /// <summary>
    /// Each field owns one bit of a uint mask, so several can be set at once, e.g. Temperatures |
    /// InitialPrompt = 0x21; DecodingOptions at bit 13 is the highest used.
    /// </summary>
    [Flags]
    [SuppressMessage("Naming", "CA1717:Only FlagsAttribute enums should have plural names")]
    enum eOptionsField : uint
    {
        Temperatures                    = 1 << 0,
        CompressionRatioThreshold       = 1 << 1,
        LogprobThreshold                = 1 << 2,
        NoSpeechThreshold               = 1 << 3,
        ConditionOnPreviousText         = 1 << 4,
        InitialPrompt                   = 1 << 5,
        CarryInitialPrompt              = 1 << 6,
        WordTimestamps                  = 1 << 7,
        PrependPunctuations             = 1 << 8,
        AppendPunctuations              = 1 << 9,
        HallucinationSilenceThreshold   = 1 << 10,
        ClipTimestamps                  = 1 << 11,
        DebugFlags                      = 1 << 12,
        DecodingOptions                 = 1 << 13
    }

    /// <summary>
    /// Same one-bit-per-field layout as eOptionsField, e.g. BeamSize | Patience = 0x0C.
    /// </summary>
    [Flags]
    [SuppressMessage("Naming", "CA1717:Only FlagsAttribute enums should have plural names")]
    enum eDecodingOptionsField : uint
    {
        SampleLen                       = 1 << 0,
        BestOf                          = 1 << 1,
        BeamSize                        = 1 << 2,
        Patience                        = 1 << 3,
        LengthPenalty                   = 1 << 4,
        Prompt                          = 1 << 5,
        Prefix                          = 1 << 6,
        SuppressNonSpeechTokens         = 1 << 7,
        SuppressCustom                  = 1 << 8,
        SuppressBlank                   = 1 << 9,
        WithoutTimestamps               = 1 << 10,
        MaxInitialTimestamp             = 1 << 11,
        UnicodeFilter                   = 1 << 12           //transient option for debug
    }

    /// <summary>
    /// Flags fit the ushort base type because the highest used bit is 11; None = 0 turns every
    /// category off, and Segments | ProfilerSummary = 0x401 enables two.
    /// </summary>
    [Flags]
    [SuppressMessage("Naming", "CA1717:Only FlagsAttribute enums should have plural names")]
    public enum eDebugLoggingFlags : ushort
    {
        None                            = 0,
        Segments                        = 1 << 0,           //logs segments
        SeekAndDecode                   = 1 << 1,           //result of Whisper seek algorithm
        DecodedTokens                   = 1 << 2,           //logs Whisper text tokens+
        SegmentTokens                   = 1 << 3,           //logs Whisper tokens embedded in segments
        PromptTokens                    = 1 << 4,           //logs current prompt tokens, varies with each decode() iteration
        BeamCandidates                  = 1 << 5,           //verbose log with list of candidates at every beam step 
        DecodedLiveTokens               = 1 << 6,           //logs Whisper tokens normalized to TICKS_PER_SECOND, unfiltered
        LiveTokensMerging               = 1 << 7,           //verbose log on how the tokens got merged
        PromptAndResults                = 1 << 8,           //inline prompt and results in Whisper log
        BeamCandidatesSummary           = 1 << 9,           //summary log with list of candidates at every beam step 
        ProfilerSummary                 = 1 << 10,          //logs timings of GPU compute shaders execution
        TokenTimes                      = 1 << 11           //log token times (used to detect non-monotonic tokens)
    }

    /// <summary>
    /// Managed-side counterpart of iTextSinkInterop: segment and track lists arrive as .NET
    /// collections and the language id as a string rather than a pointer-and-count pair and a uint.
    /// </summary>
    [SuppressMessage("Design", "CA1040:Avoid empty interfaces")]
    public interface iTextSink
    {
        bool shouldCancel();
        void onNewText(IReadOnlyList<Segment> segments);
        void onAudioInfo(iAudioTrack audioTrack, iFileProgress fileProgress);
        void onSpokenLanguage(string id, string name);
        int selectAudioTrack(iAudioTrack[] tracks);
    };

    /// <summary>
    /// COM dispatches these methods by their position in declaration order, so the members after
    /// the divider must stay after the earlier ones; inserting or reordering would shift the slots
    /// the native caller uses.
    /// </summary>
    [ComInterface("1f9e61c5-8b86-4b5c-915a-d898f6db051c", eMarshalDirection.ToManaged)]
    public interface iTextSinkInterop
    {
        bool shouldCancel();
        /// <summary>
        /// segments points at segmentsCount consecutive Segment values in native memory; they must
        /// be copied or read before the call returns, as nothing here keeps the memory alive.
        /// </summary>
        void onNewText(IntPtr segments, int segmentsCount);     //Segment[]

        void onAudioInfo
        (
            in AudioTrackInterop audioTrack,
            iFileProgress fileProgress
        );

        /// <summary>
        /// Only the name is marshalled as a UTF-16 string; the id arrives as a raw uint.
        /// </summary>
        void onSpokenLanguage(
            uint id, 
            [MarshalAs(UnmanagedType.LPWStr)] string name);

        /// <summary>
        /// RetValIndex(0) makes the managed return value come from the native method's output
        /// argument rather than from its status code; the same applies to each method marked this
        /// way below.
        /// </summary>
        [RetValIndex(0)]
        int selectAudioTrack(IntPtr tracks, int tracksCount);           //iAudioTrack[]

        //--------- additional members, not from the first interface version ---------

        void onFileBegin(
            long duration);

        void onWindowBegin(
            long begin,
            long end);

        void onWindowEnd(
            long end);
    };

    /// <summary>
    /// Takes TimeSpan values where iTextSinkInterop's matching methods take raw long values.
    /// </summary>
    [SuppressMessage("Design", "CA1040:Avoid empty interfaces")]
    public interface iTextProgressSink
    {
        void onFileBegin(TimeSpan duration);
        void onWindowBegin(TimeSpan begin, TimeSpan end);
        void onWindowEnd(TimeSpan end);
    }

    /// <summary>
    /// Native object held from .NET; as with the other ToNative interfaces here, Dispose releases
    /// the managed wrapper's reference to it.
    /// </summary>
    [ComInterface("75e93cbd-2e28-49dd-866b-5e7cdea5f449", eMarshalDirection.ToNative)]
    public interface iFileProgress : IDisposable
    {
        void renderBitmap(IntPtr pixels, int length, int stride, in ProgressBitmapColours colours);
        int getUpdateSequence();
    };

    [SuppressMessage("Design", "CA1040:Avoid empty interfaces")]
    public interface iAudioTrack
    {
        string name { get; }
        string language { get; }                //BCP-47 language code

        string codec { get; }

        int sampleRate { get; }
        byte channels { get; }
        int stream { get; }
    }

    /// <summary>
    /// ClassFactory marks this as the interface native code hands out to create the engine;
    /// loadModel returns the iWhisperTranscribe that carries all later work.
    /// </summary>
    [ComInterface("c57bbabc-f8dd-42c9-89b7-ba9ed939bf17", eMarshalDirection.ToNative)]
    [ClassFactory]
    public interface iWhisperFactory : IDisposable
    {
        void listGraphicAdapters(iGraphicAdaptersSink sink);
        [RetValIndex(0)] Licensing.LicenseType checkLicense();
        [RetValIndex(0)] iWhisperTranscribe loadModel(in WhisperOptions options);
        /// <summary>
        /// events is passed as a raw pointer and host as a UTF-16 string; the timeout is a plain
        /// int.
        /// </summary>
        void connectToServer([MarshalAs(UnmanagedType.LPWStr)] string host, IntPtr events, int timeout);
    }

    [ComInterface("2457b019-8e9e-4c5b-ba0c-d9b993fbd206", eMarshalDirection.ToNative)]
    [SuppressMessage("Design", "CA1040:Avoid empty interfaces")]
    public interface iWhisperTranscribe : IDisposable
    {
        [RetValIndex(0)] ModelVersion getModelVersion();
        /// <summary>
        /// pv defaults to IntPtr.Zero and matches the IntPtr last parameter of
        /// pfnSupportedLanguage.
        /// </summary>
        void supportedLanguages(pfnSupportedLanguage pfn, IntPtr pv = default);

        void transcribeFile(in InputFileOptions fileOptions, [MarshalAs(UnmanagedType.LPWStr)] string path,
                      iTextSinkInterop sink, IntPtr options);

        void listCaptureDevices(iCaptureDeviceSink sink);

        void captureAudio
        (
            in CaptureOptions options,
            iCaptureSink sink
        );

        [RetValIndex(0)]
        iGameChatSession gameChatSession
        (
            iGameChatSink sink,
            in sGameChatOptions options,
            IntPtr /*iWhisperTranscribe*/ transcribe
        );

        /// <summary>
        /// The duration comes back as a long through the out parameter, while track details come
        /// through pfn, which also receives an IntPtr context parameter like the one passed here.
        /// </summary>
        void audioFileInfo
        (
            [MarshalAs(UnmanagedType.LPWStr)] string path,
            out long duration,
            [MarshalAs(UnmanagedType.FunctionPtr)] pfnAudioTracks pfn,
            IntPtr context
        );

        [RetValIndex(0)] Stats.iPerformanceStats performanceStats();
        [RetValIndex(0)] Options.iDebugOptions debugOptions();
    }

    /// <summary>
    /// An implementation sized by resize(count) can only store setItem indices 0 to count-1, e.g.
    /// resize(3) allows 0, 1 and 2.
    /// </summary>
    [ComInterface("6472928e-55c8-470b-9532-987604fef079", eMarshalDirection.ToManaged)]
    public interface iCaptureDeviceSink
    {
        void resize(int count);
        void setItem(int idx, in CaptureDevice dev);
    }

    [ComInterface("29558d49-2032-47e4-b024-e7b5210a7f0d", eMarshalDirection.ToManaged)]
    public interface iCaptureSink
    {
        bool shouldCancel();
        void onNewText(in LiveCapturePointers pointers);
        void onVoiceActivity(ulong bitmap);
        void latencyInfo(in LatencyInfo info);
        void gpuUtilisation(float percentage);
        void transcribeTime(long ticks);

        [RetValIndex(0)] Capture.iLiveTokensFilter liveFilter();
    }

    [ComInterface("2804ba8a-3d8e-4fe6-b9db-36b2e97cd230", eMarshalDirection.ToNative)]
    public interface iGameChatSession : IDisposable
    {
        bool speechToText();
    }

    [ComInterface("0f8b119a-c63e-49ad-8086-b2f910b32976", eMarshalDirection.ToManaged)]
    public interface iGameChatSink
    {
        void stateChanged(eGameChatState newState, [MarshalAs(UnmanagedType.LPWStr)] string why);
        void onNewText(in GameChatPointers pointers);
    }

    [ComInterface("d85d70b3-4def-4bfb-9d3e-7e1b58500240", eMarshalDirection.ToManaged)]
    public interface iGraphicAdaptersSink
    {
        void resize(int count);

        //Unicode string
        void setItem(int idx, [MarshalAs(UnmanagedType.LPWStr)] string name);
    }

    /// <summary>
    /// Values run from NoSession = 0 to Failed = 5; Description texts give the status line wording.
    /// </summary>
    public enum eGameChatState : byte
    {
        [Description("No live session")]
        NoSession = 0,

        [Description("Idle")]
        Idle,

        [Description("Detecting voice")]
        WaitingForVoice,

        [Description("Recording")]
        Recording,

        [Description("Transcribing")]
        Transcribing,

        [Description("Chat session ended abnormally")]
        Failed
    };

    /// <summary>
    /// Numbering differs from WindowStatus: Speech is 0 here but 4 there, and NoVoice is 1 in both,
    /// so casting one enum to the other does not map states correctly.
    /// </summary>
    public enum eGameChatTextStatus : byte
    {
        [Description("Speech detected")]     
        Speech = 0,

        [Description("No voice detected")]
        NoVoice = 1,

        [Description("No speech recognized")]   
        NoSpeech = 2,

        [Description("Speech rejected by quality checks")] 
        FilteredSpeech = 3    //voice found, detected speech-like noice but, then, speech window got filtered by various quality checks
    };

    public interface iDictationHotkey
    {
        void handleHotKey();
        void hotkeyDeviceLost();
    }

    public interface iDictationHotkeyWindow
    {
        object window { get; }
    }

    /// <summary>
    /// The nullable return lets an implementation return no value at all, which is distinct from
    /// returning IntPtr.Zero.
    /// </summary>
    public interface iWindowMessageHook
    {
        IntPtr? windowMessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);
    }

    /// <summary>
    /// Both strings are marshalled as UTF-16; this delegate carries no UnmanagedFunctionPointer
    /// attribute, so it uses the runtime's default calling convention for delegates.
    /// </summary>
    public delegate int pfnSupportedLanguage([MarshalAs(UnmanagedType.LPWStr)] string id,
        [MarshalAs(UnmanagedType.LPWStr)] string name, IntPtr pv);

    /// <summary>
    /// As with every delegate handed to native code as a function pointer, the delegate object must
    /// stay referenced for as long as native code may call it, or the garbage collector can reclaim
    /// it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int pfnProgressCallback(double val);

    /// <summary>
    /// tracks points at tracksCount native entries; context is an IntPtr given to the callback as
    /// its last argument.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int pfnAudioTracks(IntPtr tracks, int tracksCount, IntPtr context);
}
namespace Whisper.Options
{
    /// <summary>
    /// Auto = 0, so a zeroed options value selects automatic detection.
    /// </summary>
    public enum GraphicsAdapterType : byte
    {
        [Description("Detect automatically")] Auto = 0,
        [Description("Integrated graphics")] Integrated,
        [Description("Discrete graphics")] Discrete
    }

    /// <summary>
    /// Non-default values put the major version in the high hex digit and the minor in the low one:
    /// 0x62 is 6.2 and 0x50 is 5.0; 0 means the highest the device supports.
    /// </summary>
    [SuppressMessage("Naming", "CA1720:Identifier contains type name")]
    public enum ShaderModel : byte
    {
        [Description("Maximum supported")] Default = 0,
        [Description("Shader model 5.0")] SM50 = 0x50,
        [Description("Shader model 6.2")] SM62 = 0x62,
    }

    public enum AmdFp16Bitcast : byte
    {
        [Description("Enabled for AMD GPUs")] Auto = 0,
        [Description("Enabled for all GPUs")] Enabled,
        [Description("Disabled")] Disabled
    }

    /// <summary>
    /// Paths are passed as UTF-16 strings; setLoggingFlags takes the eDebugLoggingFlags mask
    /// declared above.
    /// </summary>
    [ComInterface("017ad644-840e-40af-a3ef-59308e984647", eMarshalDirection.ToNative)]
    public interface iDebugOptions : IDisposable
    {
        void setLoggingFlags(eDebugLoggingFlags flags);

        void saveLiveAudio
        (
            [MarshalAs(UnmanagedType.LPWStr)] string completeAudio,
            [MarshalAs(UnmanagedType.LPWStr)] string folderWindowDumps,
            bool keepSilence
        );

        void saveLiveWindows([MarshalAs(UnmanagedType.LPWStr)] string path);
    };
}
namespace Whisper.Stats
{
    /// <summary>
    /// Callers pull MemoryStats with getMemoryStats, or register an iPerformanceStatsListener to be
    /// called through statsUpdated.
    /// </summary>
    [ComInterface("ea1741ba-e871-4988-bffc-ee620003d2c0", eMarshalDirection.ToNative)]
    public interface iPerformanceStats : IDisposable
    {
        [RetValIndex(0)] MemoryStats getMemoryStats();
        void setListener(iPerformanceStatsListener listener);
    };

    [ComInterface("74f077e7-c31a-407f-9f71-c4cfc0f9b4db", eMarshalDirection.ToManaged)]
    public interface iPerformanceStatsListener
    {
        void statsUpdated(in MemoryStats stats);
    };
}
namespace Whisper.Capture
{
    [ComInterface("97d043fe-9342-42ca-8b8f-7d47a2bab77c", eMarshalDirection.ToManaged)]
    public interface iLiveTokensFilter
    {
        [RetValIndex(0)] LiveTokensFilters getFilters();
    }
}

namespace Whisper.Licensing
{
    public enum LicenseLocation : byte
    {
        [Description("all users")] Machine = 1,
        [Description("current user")] User
    }

    /// <summary>
    /// Fields are internal and readonly, so code outside the assembly cannot read them and nothing
    /// can assign them after construction.
    /// </summary>
    public readonly struct sLicenseDetails
    {
        internal readonly int statusCode;
        internal readonly LicenseInfo license;
    }

    /// <summary>
    /// SizeParamIndex = 1 makes the marshaller take the array length from the second argument, so
    /// length = 3 yields a three-element array.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int pfnListLicenses([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)]
        LicenseDetails[] arr, int length, IntPtr pv);
}
namespace Whisper.ViewModels
{
    /// <summary>
    /// Empty = 0 is the default for a new or zeroed value.
    /// </summary>
    public enum eLiveCaptureState : byte
    {
        Empty = 0,
        Idle,
        Capture
    }

    public enum eLiveIndicatorStatus : byte
    {
        Idle = 0,
        Blink1,
        Blink2
    }

    //This interface is a subset of iLiveSegmentsProvider
    public interface iLiveSegmentPrefs
    {
        SegmentViewPrefs load();
        void save(in SegmentViewPrefs viewPrefs);
    }

    public interface iLiveCaptureSession : IDisposable
    {
        Task task { get; }
    }

    public interface iChatSession : IDisposable
    {
        bool speechToText();
        Task task { get; }
    }

    public interface iLiveTextObserver
    {
        void onNewText(Capture.LiveCaptureSpans spans);
    }

    /// <summary>
    /// Extends INotifyPropertyChanged, so an owner can raise change events for transcribeEnabled.
    /// </summary>
    public interface iOptionsOwner : INotifyPropertyChanged
    {
        bool transcribeEnabled { get; }
        void optionsClosed();
    }

    public interface iOptionsWindow : IDisposable
    {
        OptionsModel currentOptions { get; }
        bool changedMade { get; }

        void saveCurrent();
        void bringToFront();
    }

    /// <summary>
    /// None = 0 leaves highlighting off by default; other values pick which probability or voice
    /// activity measure drives the highlight.
    /// </summary>
    public enum eWordHighlight : byte
    {
        [Description("Disable highlighting")]   None,           
        [Description("Text tokens probability")] ProbsText,
        [Description("All tokens probability")] ProbsTokens,
        [Description("Text tokens VAD")] VoiceText,
        [Description("All tokens VAD")] VoiceTokens
    }

    /// <summary>
    /// Adds write access to the filters that iLiveTokensFilter only reads through getFilters.
    /// </summary>
    public interface iLiveTokensFilterSource : Capture.iLiveTokensFilter
    {
        void update(in Capture.LiveTokensFilters filters);

        //reset to default filters, opposite to update()
        Capture.LiveTokensFilters reset();
    }
}
namespace Whisper.Transcribe
{
    /// <summary>
    /// Gives each word's text in three forms: a string, a UTF-8 span for short synchronous reads,
    /// and UTF-8 memory that can be kept on the heap or across awaits where a span cannot.
    /// </summary>
    interface iSegmentWords
    {
        /// <summary>
        /// Times are looked up by a relative argument named rel, as a TimeSpan or as a frame count,
        /// while the text methods take an index.
        /// </summary>
        TimeSpan time(int rel);
        int framesTime(int rel);

        string text(int index);
        ReadOnlySpan<byte> utf8Span(int index);
        ReadOnlyMemory<byte> utf8Memory(int index);

        bool isLastWord(int index);
    }
}
