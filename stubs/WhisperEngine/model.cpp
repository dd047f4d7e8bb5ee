// Stand-in for the vendor's native GPU speech engine, which this repository doesn't have; it
// recognises no words. This file: iWhisperTranscribe, file transcription with its iFileProgress,
// capture devices and iPerformanceStats.
#include "engine.h"
#include <algorithm>
#include <cstdlib>
#include <dirent.h>
#include <iterator>
#include <mutex>
#include <strings.h>
#include <sys/stat.h>

const Guid iWhisperTranscribe::iid = { 0x2457b019, 0x8e9e, 0x4c5b, { 0xba, 0x0c, 0xd9, 0xb9, 0x93, 0xfb, 0xd2, 0x06 } };
const Guid iFileProgress::iid = { 0x75e93cbd, 0x2e28, 0x49dd, { 0x86, 0x6b, 0x5e, 0x7c, 0xde, 0xa5, 0xf4, 0x49 } };
const Guid iPerformanceStats::iid = { 0xea1741ba, 0xe871, 0x4988, { 0xbf, 0xfc, 0xee, 0x62, 0x00, 0x03, 0xd2, 0xc0 } };

namespace
{
	struct Language
	{
		const char16_t* id;
		const char16_t* name;
	};
	const Language s_languages[] =
	{
		{ u"en", u"English" },
		{ u"de", u"German" },
		{ u"es", u"Spanish" },
		{ u"fr", u"French" },
		{ u"it", u"Italian" },
		{ u"ja", u"Japanese" },
		{ u"pt", u"Portuguese" },
		{ u"zh", u"Chinese" },
	};

	// LanguageID: up to 4 ASCII characters, the first one in the lowest byte
	uint32_t packLanguage(const char16_t* id)
	{
		uint32_t res = 0;
		for(int i = 0; i < 4 && id[i]; i++)
			res |= (uint32_t)(id[i] & 0x7F) << (i * 8);
		return res;
	}

	uint32_t opaque(uint32_t rgb) { return rgb | 0xFF000000u; }

	uint32_t lerpColour(uint32_t a, uint32_t b, float t)
	{
		uint32_t res = 0xFF000000u;
		for(int shift = 0; shift < 24; shift += 8)
		{
			float ca = (float)((a >> shift) & 0xFF), cb = (float)((b >> shift) & 0xFF);
			res |= (uint32_t)(ca + (cb - ca) * t + 0.5f) << shift;
		}
		return res;
	}

	// over is 0xAARRGGBB; the result is opaque
	uint32_t blend(uint32_t base, uint32_t over)
	{
		float a = (over >> 24) / 255.0f;
		uint32_t res = 0xFF000000u;
		for(int shift = 0; shift < 24; shift += 8)
		{
			float cb = (float)((base >> shift) & 0xFF), co = (float)((over >> shift) & 0xFF);
			res |= (uint32_t)(co * a + cb * (1 - a) + 0.5f) << shift;
		}
		return res;
	}

	// 0xAARRGGBB to premultiplied alpha, the pixel format of the view's bitmap
	uint32_t premultiplied(uint32_t c)
	{
		uint32_t a = c >> 24;
		uint32_t res = a << 24;
		for(int shift = 0; shift < 24; shift += 8)
			res |= (((c >> shift) & 0xFF) * a / 255) << shift;
		return res;
	}

	// Progress of one file: its voice levels, the regions already transcribed and the current one.
	// It keeps the audio, so it works after transcribeFile returned, as long as someone holds it.
	class FileProgress : public ComObject<iFileProgress>
	{
	public:
		Audio audio;
		std::vector<Region> regions;
		std::atomic<int> completedFrames{ 0 }, windowBegin{ -1 }, windowEnd{ -1 }, regionsDone{ 0 };
		std::atomic<int32_t> sequence{ 0 };

		HRESULT renderBitmap(uint32_t* pixels, int32_t length, int32_t stride, const sProgressBitmapColours* colours) override
		{
			if(!pixels || !colours)
				return E_POINTER;
			if(length <= 0)
				return S_OK;
			if(stride < length * 4)
				return E_INVALIDARG;
			uint32_t* row0 = pixels;
			uint32_t* row1 = (uint32_t*)((uint8_t*)pixels + stride);
			const int n = audio.frames();
			const int completed = completedFrames, wb = windowBegin, we = windowEnd, done = regionsDone;
			for(int x = 0; x < length; x++)
			{
				int f0 = (int)((int64_t)x * n / length);
				int f1 = std::min(n, std::max(f0 + 1, (int)((int64_t)(x + 1) * n / length)));
				float v = 0;
				for(int f = f0; f < f1; f++)
					v = std::max(v, audio.level(f));
				const bool isCompleted = f1 <= completed;
				uint32_t voice = isCompleted ?
					lerpColour(colours->completedVoiceZero, colours->completedVoiceMax, v) :
					lerpColour(colours->voiceZero, colours->voiceMax, v);
				const bool inWindow = wb >= 0 && f0 < we && f1 > wb && !isCompleted;
				row0[x] = inWindow ? blend(voice, colours->currentWindowBackground) : voice;

				// The second row marks the text: the stand-in is sure of its region names
				bool text = false;
				for(int i = 0; i < done && !text; i++)
					text = f0 < regions[i].end && f1 > regions[i].begin;
				if(text)
					row1[x] = opaque(colours->tokenMaxProb);
				else
					row1[x] = inWindow ? premultiplied(colours->currentWindowBackground) : 0;
			}
			return S_OK;
		}

		int32_t getUpdateSequence() override
		{
			return sequence;
		}
	};

	class PerformanceStats : public ComObject<iPerformanceStats>
	{
		std::mutex m_lock;
		ComPtr<iPerformanceStatsListener> m_listener;
		const int64_t m_modelBytes;

		sMemoryStats figures() const
		{
			// No GPU: all memory is system memory, the model object and the audio the stand-in holds
			return sMemoryStats{ 0, 0, m_modelBytes + g_audioMemory.load() };
		}

	public:
		explicit PerformanceStats(int64_t modelBytes) : m_modelBytes(modelBytes) { }

		HRESULT getMemoryStats(sMemoryStats* result) override
		{
			if(!result)
				return E_POINTER;
			*result = figures();
			return S_OK;
		}

		HRESULT setListener(iPerformanceStatsListener* listener) override
		{
			ComPtr<iPerformanceStatsListener> replaced, added(listener);
			{
				std::lock_guard<std::mutex> lock(m_lock);
				replaced = m_listener;
				m_listener = added;
			}
			if(!listener)
				return S_OK;
			const sMemoryStats stats = figures();
			return listener->statsUpdated(&stats);
		}
	};

	class Model : public ComObject<iWhisperTranscribe>
	{
		const bool m_multilingual;
		// Live segment ids are never reused while the model is loaded
		std::atomic<int32_t> m_segmentIds{ 0 };

	public:
		explicit Model(bool multilingual) : m_multilingual(multilingual) { }

		HRESULT getModelVersion(sModelVersion* result) override
		{
			if(!result)
				return E_POINTER;
			result->multilingual = m_multilingual ? 1 : 0;
			return S_OK;
		}

		HRESULT supportedLanguages(pfnSupportedLanguage pfn, void* pv) override
		{
			if(!pfn)
				return E_POINTER;
			const size_t count = m_multilingual ? std::size(s_languages) : 1;
			for(size_t i = 0; i < count; i++)
			{
				HRESULT hr = pfn(s_languages[i].id, s_languages[i].name, pv);
				if(hr != S_OK)
					return failed(hr) ? hr : S_OK;
			}
			return S_OK;
		}

		HRESULT transcribeFile(const sInputFileOptions* fileOptions, const char16_t* path, iTextSinkInterop* sink, const void*) override
		{
			if(!fileOptions || !path || !sink)
				return E_POINTER;
			return guarded([&] { return transcribe(*fileOptions, utf8(path), sink); });
		}

		HRESULT listCaptureDevices(iCaptureDeviceSink* sink) override
		{
			if(!sink)
				return E_POINTER;
			return guarded([&] { return listDevices(sink); });
		}

		HRESULT captureAudio(const sCaptureOptions* options, iCaptureSink* sink) override
		{
			if(!options || !sink)
				return E_POINTER;
			return guarded([&] { return ::captureAudio(*options, sink, m_segmentIds); });
		}

		HRESULT gameChatSession(iGameChatSession** result, iGameChatSink* sink, const sGameChatOptions* options, iWhisperTranscribe*) override
		{
			if(!result || !sink || !options)
				return E_POINTER;
			*result = nullptr;
			return guarded([&] { return createChatSession(*options, sink, result); });
		}

		HRESULT audioFileInfo(const char16_t*, int64_t* duration, pfnAudioTracks, void*) override
		{
			if(duration)
				*duration = 0;
			return E_NOTIMPL;
		}

		HRESULT performanceStats(iPerformanceStats** result) override
		{
			if(!result)
				return E_POINTER;
			return guarded([&] {
				*result = new PerformanceStats(sizeof(Model));
				return S_OK;
			});
		}

		HRESULT debugOptions(IUnknown** result) override
		{
			if(result)
				*result = nullptr;
			return E_NOTIMPL;
		}

	private:
		// One segment for each voiced region; the text names the region
		HRESULT transcribe(const sInputFileOptions& fileOptions, const std::string& path, iTextSinkInterop* sink)
		{
			ComPtr<FileProgress> progress(new FileProgress(), false);
			const Audio& audio = progress->audio;
			HRESULT hr = progress->audio.load(path);
			if(failed(hr))
				return hr;
			const bool vad = (fileOptions.tactic & 1) != 0;
			progress->regions = findRegions(audio, 3, vad ? fileOptions.maxMidSilence / 10 : 30,
				vad ? fileOptions.silenceBefore / 10 : 0, vad ? fileOptions.silenceAfter / 10 : 0);
			const auto& regions = progress->regions;

			hr = sink->onFileBegin(audio.durationTicks);
			if(failed(hr))
				return hr;
			const sAudioTrack track{ u"", u"", u"PCM", audio.sampleRate, 1, (uint8_t)audio.channels };
			hr = sink->onAudioInfo(&track, progress.get());
			if(failed(hr))
				return hr;
			hr = sink->onSpokenLanguage(packLanguage(s_languages[0].id), s_languages[0].name);
			if(failed(hr))
				return hr;

			for(size_t i = 0; i < regions.size(); i++)
			{
				hr = sink->shouldCancel();
				if(failed(hr))
					return hr;
				if(hr == S_OK)
					return S_OK;
				const Region r = regions[i];
				const int64_t begin = r.begin * Audio::ticksPerFrame;
				const int64_t end = std::min(r.end * Audio::ticksPerFrame, audio.durationTicks);
				progress->windowBegin = r.begin;
				progress->windowEnd = r.end;
				progress->sequence++;
				hr = sink->onWindowBegin(begin, end);
				if(failed(hr))
					return hr;

				const std::string text = "[speech " + std::to_string(i + 1) + "]";
				const sSegment segment{ begin, end, text.c_str() };
				hr = sink->onNewText(&segment, 1);
				if(failed(hr))
					return hr;

				progress->regionsDone = (int)i + 1;
				progress->completedFrames = r.end;
				progress->windowBegin = -1;
				progress->sequence++;
				hr = sink->onWindowEnd(end);
				if(failed(hr))
					return hr;
			}
			progress->completedFrames = audio.frames();
			progress->sequence++;
			return sink->onWindowEnd(audio.durationTicks);
		}

		// The 16-bit PCM WAV files in the folder WHISPER_STANDIN_CAPTURE, sorted by name
		static HRESULT listDevices(iCaptureDeviceSink* sink)
		{
			std::vector<std::string> names;
			std::string folder;
			if(const char* env = getenv("WHISPER_STANDIN_CAPTURE"))
				folder = env;
			if(!folder.empty() && folder.back() != '/')
				folder += '/';
			if(DIR* dir = folder.empty() ? nullptr : opendir(folder.c_str()))
			{
				while(const dirent* de = readdir(dir))
				{
					const std::string name = de->d_name;
					if(name.size() > 4 && strcasecmp(name.c_str() + name.size() - 4, ".wav") == 0 && isPcmWavFile(folder + name))
						names.push_back(name);
				}
				closedir(dir);
			}
			std::sort(names.begin(), names.end());

			HRESULT hr = sink->resize((int32_t)names.size());
			for(size_t i = 0; i < names.size() && !failed(hr); i++)
			{
				const std::u16string displayName = utf16(names[i]), endpoint = utf16(folder + names[i]);
				// The first file is the default device for every role
				const uint8_t role = i == 0 ? (roleConsole | roleMultimedia | roleCommunications) : 0;
				const sCaptureDevice dev{ displayName.c_str(), endpoint.c_str(), role, 0 };
				hr = sink->setItem((int32_t)i, &dev);
			}
			return hr;
		}
	};
}

HRESULT createModel(const std::string& path, iWhisperTranscribe** result)
{
	const size_t slash = path.rfind('/');
	const std::string name = slash == std::string::npos ? path : path.substr(slash + 1);
	*result = new Model(name.find(".en") == std::string::npos);
	return S_OK;
}
