// Stand-in for the vendor's native GPU speech engine Whisper.amd64.dll, which this repository
// doesn't have. It recognises no words: it finds the voiced regions of 16-bit PCM WAV files by
// frame energy and names them. Interfaces and structures follow Primitives.cs, the *.delegates.cs
// files and the C# structs of Whisper/, in declaration order.
#pragma once
#include <atomic>
#include <cstddef>
#include <cstdint>
#include <new>
#include <string>
#include <utility>
#include <vector>

using HRESULT = int32_t;

constexpr HRESULT S_OK = 0;
constexpr HRESULT S_FALSE = 1;
constexpr HRESULT E_NOTIMPL = (HRESULT)0x80004001;
constexpr HRESULT E_NOINTERFACE = (HRESULT)0x80004002;
constexpr HRESULT E_POINTER = (HRESULT)0x80004003;
constexpr HRESULT E_FAIL = (HRESULT)0x80004005;
constexpr HRESULT E_OUTOFMEMORY = (HRESULT)0x8007000E;
constexpr HRESULT E_INVALIDARG = (HRESULT)0x80070057;
constexpr HRESULT CLASS_E_NOTLICENSED = (HRESULT)0x80040112;
// HRESULT_FROM_WIN32 of ERROR_FILE_NOT_FOUND, ERROR_ACCESS_DENIED, ERROR_BAD_FORMAT
constexpr HRESULT E_FILE_NOT_FOUND = (HRESULT)0x80070002;
constexpr HRESULT E_ACCESS_DENIED = (HRESULT)0x80070005;
constexpr HRESULT E_BAD_FORMAT = (HRESULT)0x8007000B;

inline bool failed(HRESULT hr) { return hr < 0; }

struct Guid
{
	uint32_t data1;
	uint16_t data2, data3;
	uint8_t data4[8];
	bool operator==(const Guid& that) const;
};

// ==== Structures, as the C# side lays them out ====

// 100-nanosecond ticks
constexpr int64_t ticksPerSecond = 10'000'000;

struct sSegment
{
	int64_t start, end;
	const char* text;	// UTF-8
};
static_assert(sizeof(sSegment) == 24);

struct sLiveTokensFilters
{
	uint32_t flags;	// eFilters: TextProb = 1, TokensProb = 2, TextVad = 4, TokensVad = 8, ZeroDuration = 16
	float textProb, tokensProb, textVad, tokensVad;
};
static_assert(sizeof(sLiveTokensFilters) == 20);

struct sInputFileOptions
{
	uint8_t tactic;	// eTranscribeTactic, UseVoiceActivity = 1
	uint8_t maxTemporalRetries;
	uint16_t silenceBefore, silenceAfter, maxMidSilence;	// milliseconds
	float voiceThresholdSeek, voiceThresholdFilter;
	sLiveTokensFilters wordFilters;
};
static_assert(sizeof(sInputFileOptions) == 36 && offsetof(sInputFileOptions, voiceThresholdSeek) == 8 && offsetof(sInputFileOptions, wordFilters) == 16);

struct sCaptureOptions
{
	const char16_t* deviceEndpoint;
	int64_t captureLatency, pastWindow;	// ticks
	float temperature;
	uint32_t language;
	uint8_t deviceBackend;
};
static_assert(sizeof(sCaptureOptions) == 40 && offsetof(sCaptureOptions, language) == 28 && offsetof(sCaptureOptions, deviceBackend) == 32);

using pfnLoadProgress = HRESULT (*)(double value);

struct sWhisperOptions
{
	const char16_t* modelPath;
	pfnLoadProgress loadProgressCallback;
	const char16_t* graphicAdapter;
	int32_t gpuQueueLength;
	uint8_t performanceMode, gpuBackend, shaderModel, useWaveIntrinsics, amdFp16Bitcast, adapterType;
};
static_assert(sizeof(sWhisperOptions) == 40 && offsetof(sWhisperOptions, gpuQueueLength) == 24 && offsetof(sWhisperOptions, adapterType) == 33);

struct sProgressBitmapColours
{
	uint32_t voiceZero, voiceMax, completedVoiceZero, completedVoiceMax, tokenZeroProb, tokenMaxProb, currentWindowBackground;
};
static_assert(sizeof(sProgressBitmapColours) == 28);

enum class eWindowStatus : uint8_t { Empty = 0, NoVoice, NoSpeech, FilteredSpeech, Speech };

struct sLatencyInfo
{
	int64_t latency;	// ticks
	eWindowStatus status;
};
static_assert(sizeof(sLatencyInfo) == 16 && offsetof(sLatencyInfo, status) == 8);

struct sModelVersion
{
	uint8_t multilingual;
};
static_assert(sizeof(sModelVersion) == 1);

// CaptureDeviceRole flags
constexpr uint8_t roleConsole = 1, roleMultimedia = 2, roleCommunications = 4;

struct sCaptureDevice
{
	const char16_t* displayName;
	const char16_t* endpoint;
	uint8_t role, backend;
};
static_assert(sizeof(sCaptureDevice) == 24 && offsetof(sCaptureDevice, role) == 16 && offsetof(sCaptureDevice, backend) == 17);

struct sAudioTrack
{
	const char16_t* name;
	const char16_t* language;	// BCP-47
	const char16_t* codec;
	int32_t sampleRate, stream;
	uint8_t channels;
};
static_assert(sizeof(sAudioTrack) == 40 && offsetof(sAudioTrack, sampleRate) == 24 && offsetof(sAudioTrack, channels) == 32);

struct sMemoryStats
{
	int64_t modelVideoMemory, bufferVideoMemory, systemMemory;	// bytes
};
static_assert(sizeof(sMemoryStats) == 24);

// GameChatFlags
constexpr uint8_t chatTranslate = 1, chatFilterWords = 2, chatDeliverTextOnly = 4;

struct sGameChatOptions
{
	const char16_t* deviceEndpoint;
	uint8_t deviceBackend, flags, voiceDetectionThreshold;
	uint32_t language;
	uint16_t minDuration, maxDuration, pastBuffer, maxStartSilence, maxMidSilence;	// milliseconds
	sLiveTokensFilters tokensFilters;
};
static_assert(sizeof(sGameChatOptions) == 48 && offsetof(sGameChatOptions, language) == 12 && offsetof(sGameChatOptions, minDuration) == 16 && offsetof(sGameChatOptions, tokensFilters) == 28);

// WordStatus flags, 0 = Good
constexpr uint8_t wordZeroDuration = 1, wordTextProbability = 2, wordTokensProbability = 4, wordTextVAD = 8, wordTokensVAD = 16;

struct sWordMetadata
{
	int32_t startText, endText;	// 10 ms units
	int32_t countTokens;
	float probabilityText, probabilityTokens;
	uint16_t durationText;	// 10 ms units
	uint8_t status, voiceText, voiceTokens;
};
static_assert(sizeof(sWordMetadata) == 28 && offsetof(sWordMetadata, durationText) == 20 && offsetof(sWordMetadata, voiceTokens) == 24);

struct sSegmentMetadata
{
	int32_t id, firstWord, countWords;
	uint8_t isMutable;
};
static_assert(sizeof(sSegmentMetadata) == 16 && offsetof(sSegmentMetadata, isMutable) == 12);

struct sLiveCapturePointers
{
	const uint8_t* textBlob;
	int32_t textLength;
	const int32_t* wordIndex;
	int32_t wordIndexLength;
	const sWordMetadata* words;
	int32_t countWords;
	const sSegmentMetadata* segments;
	int32_t countSegments;
};
static_assert(sizeof(sLiveCapturePointers) == 64 && offsetof(sLiveCapturePointers, segments) == 48);

struct sWordMetadataPacked
{
	uint16_t durationText;	// 10 ms units
	uint8_t countTokens, status, probabilityText, probabilityTokens, voiceText, voiceTokens;
};
static_assert(sizeof(sWordMetadataPacked) == 8 && alignof(sWordMetadataPacked) == 2);

struct sGameChatPointers
{
	const uint8_t* textBlob;
	int32_t textLength;
	const int32_t* wordIndex;
	int32_t wordIndexLength;
	const sWordMetadataPacked* words;
	int32_t countWords;
};
static_assert(sizeof(sGameChatPointers) == 48 && offsetof(sGameChatPointers, words) == 32);

enum class eGameChatState : uint8_t { NoSession = 0, Idle, WaitingForVoice, Recording, Transcribing, Failed };

// ==== Interfaces: a C++ class of pure virtual methods has the vtable of a COM interface ====

struct IUnknown
{
	virtual HRESULT QueryInterface(const Guid& iid, void** ppv) = 0;
	virtual uint32_t AddRef() = 0;
	virtual uint32_t Release() = 0;
};

// Implemented in managed code
struct iGraphicAdaptersSink : IUnknown
{
	virtual HRESULT resize(int32_t count) = 0;
	virtual HRESULT setItem(int32_t idx, const char16_t* name) = 0;
};

struct iCaptureDeviceSink : IUnknown
{
	virtual HRESULT resize(int32_t count) = 0;
	virtual HRESULT setItem(int32_t idx, const sCaptureDevice* dev) = 0;
};

struct iFileProgress;

// shouldCancel returns S_OK to ask for cancellation, S_FALSE to go on
struct iTextSinkInterop : IUnknown
{
	virtual HRESULT shouldCancel() = 0;
	virtual HRESULT onNewText(const sSegment* segments, int32_t count) = 0;
	virtual HRESULT onAudioInfo(const sAudioTrack* track, iFileProgress* progress) = 0;
	virtual HRESULT onSpokenLanguage(uint32_t id, const char16_t* name) = 0;
	virtual HRESULT selectAudioTrack(int32_t* result, const sAudioTrack* tracks, int32_t count) = 0;
	virtual HRESULT onFileBegin(int64_t duration) = 0;
	virtual HRESULT onWindowBegin(int64_t begin, int64_t end) = 0;
	virtual HRESULT onWindowEnd(int64_t end) = 0;
};

struct iLiveTokensFilter : IUnknown
{
	virtual HRESULT getFilters(sLiveTokensFilters* result) = 0;
};

struct iCaptureSink : IUnknown
{
	virtual HRESULT shouldCancel() = 0;
	virtual HRESULT onNewText(const sLiveCapturePointers* pointers) = 0;
	virtual HRESULT onVoiceActivity(uint64_t bitmap) = 0;
	virtual HRESULT latencyInfo(const sLatencyInfo* info) = 0;
	virtual HRESULT gpuUtilisation(float value) = 0;
	virtual HRESULT transcribeTime(int64_t ticks) = 0;
	virtual HRESULT liveFilter(iLiveTokensFilter** result) = 0;
};

// why: UTF-8, the default string marshalling of the C# delegate
struct iGameChatSink : IUnknown
{
	virtual HRESULT stateChanged(eGameChatState state, const char* why) = 0;
	virtual HRESULT onNewText(const sGameChatPointers* pointers) = 0;
};

struct iPerformanceStatsListener : IUnknown
{
	virtual HRESULT statsUpdated(const sMemoryStats* stats) = 0;
};

// Implemented here
struct iFileProgress : IUnknown
{
	static const Guid iid;
	virtual HRESULT renderBitmap(uint32_t* pixels, int32_t length, int32_t stride, const sProgressBitmapColours* colours) = 0;
	virtual int32_t getUpdateSequence() = 0;
};

struct iGameChatSession : IUnknown
{
	static const Guid iid;
	// S_OK when it started to listen, S_FALSE when busy
	virtual HRESULT speechToText() = 0;
};

struct iPerformanceStats : IUnknown
{
	static const Guid iid;
	virtual HRESULT getMemoryStats(sMemoryStats* result) = 0;
	virtual HRESULT setListener(iPerformanceStatsListener* listener) = 0;
};

using pfnSupportedLanguage = HRESULT (*)(const char16_t* id, const char16_t* name, void* pv);
using pfnAudioTracks = HRESULT (*)(const sAudioTrack* tracks, int32_t count, void* context);

struct iWhisperTranscribe : IUnknown
{
	static const Guid iid;
	virtual HRESULT getModelVersion(sModelVersion* result) = 0;
	virtual HRESULT supportedLanguages(pfnSupportedLanguage pfn, void* pv) = 0;
	virtual HRESULT transcribeFile(const sInputFileOptions* fileOptions, const char16_t* path, iTextSinkInterop* sink, const void* options) = 0;
	virtual HRESULT listCaptureDevices(iCaptureDeviceSink* sink) = 0;
	virtual HRESULT captureAudio(const sCaptureOptions* options, iCaptureSink* sink) = 0;
	virtual HRESULT gameChatSession(iGameChatSession** result, iGameChatSink* sink, const sGameChatOptions* options, iWhisperTranscribe* transcribe) = 0;
	virtual HRESULT audioFileInfo(const char16_t* path, int64_t* duration, pfnAudioTracks pfn, void* context) = 0;
	virtual HRESULT performanceStats(iPerformanceStats** result) = 0;
	virtual HRESULT debugOptions(IUnknown** result) = 0;
};

struct iWhisperFactory : IUnknown
{
	static const Guid iid;
	virtual HRESULT listGraphicAdapters(iGraphicAdaptersSink* sink) = 0;
	virtual HRESULT checkLicense(uint8_t* licenseType) = 0;
	virtual HRESULT loadModel(iWhisperTranscribe** result, const sWhisperOptions* options) = 0;
	virtual HRESULT connectToServer(const char* host, void* events, int32_t timeout) = 0;
};

extern const Guid IID_IUnknown;

// A heap object implementing interface I, with a real reference count; it starts with 1 reference.
template<class I>
class ComObject : public I
{
	std::atomic<uint32_t> m_refs{ 1 };

public:
	HRESULT QueryInterface(const Guid& iid, void** ppv) override
	{
		if(!ppv)
			return E_POINTER;
		if(iid == IID_IUnknown || iid == I::iid)
		{
			AddRef();
			*ppv = static_cast<I*>(this);
			return S_OK;
		}
		*ppv = nullptr;
		return E_NOINTERFACE;
	}
	uint32_t AddRef() override { return ++m_refs; }
	uint32_t Release() override
	{
		uint32_t r = --m_refs;
		if(r == 0)
			delete this;
		return r;
	}
	// Declared after the interface methods, so the destructor slots follow them in the vtable
	virtual ~ComObject() = default;
};

// Holds one reference of a COM object
template<class I>
class ComPtr
{
	I* p = nullptr;

public:
	ComPtr() = default;
	explicit ComPtr(I* ptr, bool addRef = true) : p(ptr) { if(p && addRef) p->AddRef(); }
	ComPtr(const ComPtr& that) : ComPtr(that.p) { }
	ComPtr& operator=(const ComPtr& that) { ComPtr tmp(that); std::swap(p, tmp.p); return *this; }
	~ComPtr() { if(p) p->Release(); }
	I* operator->() const { return p; }
	I* get() const { return p; }
	explicit operator bool() const { return p != nullptr; }
	I** put() { if(p) { p->Release(); p = nullptr; } return &p; }
};

// Runs f, turning C++ exceptions into HRESULT codes, so none crosses into managed code
template<class F>
HRESULT guarded(F&& f)
{
	try
	{
		return f();
	}
	catch(const std::bad_alloc&)
	{
		return E_OUTOFMEMORY;
	}
	catch(...)
	{
		return E_FAIL;
	}
}

// ==== Helpers, audio.cpp ====

std::string utf8(const char16_t* s);
std::u16string utf16(const std::string& s);
// HRESULT of the current errno, after a failed file operation
HRESULT hresultFromErrno();

// Bytes of audio data that the stand-in holds, for its memory figures
extern std::atomic<int64_t> g_audioMemory;

// A WAV file reduced to 10 ms frames: the stand-in keeps the energy of each frame, no samples.
struct Audio
{
	static constexpr int64_t ticksPerFrame = ticksPerSecond / 100;

	int sampleRate = 0;
	int channels = 0;
	int64_t durationTicks = 0;
	std::vector<float> rms;		// root mean square per frame, full scale = 1

	Audio() = default;
	Audio(const Audio&) = delete;
	~Audio() { g_audioMemory -= m_accounted; }
	HRESULT load(const std::string& path);
	int frames() const { return (int)rms.size(); }
	bool voiced(int frame) const;
	// Display level of a frame in 0..1, from -50 dB to 0 dB
	float level(int frame) const;
	float meanLevel(int begin, int end) const;
	size_t memoryBytes() const { return sizeof(*this) + rms.capacity() * sizeof(float); }

private:
	int64_t m_accounted = 0;
};

// Voiced region of frames, end exclusive
struct Region
{
	int begin, end;
};

// Runs of voiced frames at least minFrames long, merged across gaps of up to maxGap frames, then
// padded by padBefore and padAfter frames
std::vector<Region> findRegions(const Audio& audio, int minFrames, int maxGap, int padBefore, int padAfter);

bool isPcmWavFile(const std::string& path);

// Sets the WordStatus bits of the filters that reject the word
uint8_t applyFilters(const sLiveTokensFilters& filters, uint16_t duration, float probText, float probTokens, float voiceText, float voiceTokens);

// ==== model.cpp, live.cpp ====

HRESULT createModel(const std::string& path, iWhisperTranscribe** result);
// Plays the device's WAV file in real time; segmentIds is the model's counter of live segment ids
HRESULT captureAudio(const sCaptureOptions& options, iCaptureSink* sink, std::atomic<int32_t>& segmentIds);
HRESULT createChatSession(const sGameChatOptions& options, iGameChatSink* sink, iGameChatSession** result);
