// Stand-in for the vendor's native GPU speech engine, which this repository doesn't have; it
// recognises no words. This file: live capture and chat sessions, which play a capture device's
// WAV file in real time instead of recording.
#include "engine.h"
#include <algorithm>
#include <chrono>
#include <mutex>
#include <thread>

const Guid iGameChatSession::iid = { 0x2804ba8a, 0x3d8e, 0x4fe6, { 0xb9, 0xdb, 0x36, 0xb2, 0xe9, 0x7c, 0xd2, 0x30 } };

namespace
{
	using Clock = std::chrono::steady_clock;

	// Silence that ends a live region: 300 ms
	constexpr int hangFrames = 30;
	constexpr int minVoiceFrames = 3;

	int64_t ticksSince(Clock::time_point tp)
	{
		return std::chrono::duration_cast<std::chrono::nanoseconds>(Clock::now() - tp).count() / 100;
	}

	std::string regionName(int number)
	{
		return "[speech " + std::to_string(number) + "]";
	}

	// Live text of one capture: one segment per voiced region, with a word naming the region
	class LiveText
	{
		struct State
		{
			int32_t id = -1;
			int sentEnd = 0;
			bool final = false;
		};
		const Audio& m_audio;
		const std::vector<Region>& m_regions;
		const sLiveTokensFilters m_filters;
		std::atomic<int32_t>& m_ids;
		std::vector<State> m_state;

		std::string m_text;
		std::vector<int32_t> m_wordIndex;
		std::vector<sWordMetadata> m_words;
		std::vector<sSegmentMetadata> m_segments;

	public:
		LiveText(const Audio& audio, const std::vector<Region>& regions, const sLiveTokensFilters& filters, std::atomic<int32_t>& ids) :
			m_audio(audio), m_regions(regions), m_filters(filters), m_ids(ids), m_state(regions.size()) { }

		// Sends the segments that changed by frame now: a region still voiced goes as a mutable
		// segment, and as a final one once hangFrames of silence followed it, or with finalAll
		HRESULT send(iCaptureSink* sink, int now, bool finalAll)
		{
			m_text.clear();
			m_wordIndex.assign(1, 0);
			m_words.clear();
			m_segments.clear();
			for(size_t i = 0; i < m_regions.size() && m_regions[i].begin < now; i++)
			{
				State& st = m_state[i];
				if(st.final)
					continue;
				const Region r = m_regions[i];
				const int end = std::min(r.end, now);
				const bool final = finalAll || r.end + hangFrames <= now;
				if(!final && end == st.sentEnd)
					continue;
				if(st.id < 0)
					st.id = m_ids++;
				st.sentEnd = end;
				st.final = final;

				m_segments.push_back(sSegmentMetadata{ st.id, (int32_t)m_words.size(), 1, (uint8_t)(final ? 0 : 1) });
				m_text += " " + regionName((int)i + 1);
				m_wordIndex.push_back((int32_t)m_text.size());
				const uint16_t duration = (uint16_t)std::min(end - r.begin, 0xFFFF);
				const float voice = m_audio.meanLevel(r.begin, end);
				const uint8_t voiceByte = (uint8_t)(voice * 255 + 0.5f);
				const uint8_t status = applyFilters(m_filters, duration, 1, 1, voice, voice);
				m_words.push_back(sWordMetadata{ r.begin, end, 1, 1, 1, duration, status, voiceByte, voiceByte });
			}
			if(m_segments.empty())
				return S_OK;
			const sLiveCapturePointers lcp{
				(const uint8_t*)m_text.data(), (int32_t)m_text.size(),
				m_wordIndex.data(), (int32_t)m_wordIndex.size(),
				m_words.data(), (int32_t)m_words.size(),
				m_segments.data(), (int32_t)m_segments.size() };
			return sink->onNewText(&lcp);
		}
	};

	// Chat session over a device's WAV file: each speechToText call takes the file's next voiced
	// region, in a loop, and delivers its name as the chat text
	class ChatSession : public ComObject<iGameChatSession>
	{
		ComPtr<iGameChatSink> m_sink;
		sGameChatOptions m_options;
		Audio m_audio;
		std::vector<Region> m_regions;
		std::mutex m_lock;
		bool m_busy = false;
		size_t m_nextRegion = 0;
		int m_counter = 0;

	public:
		ChatSession(const sGameChatOptions& options, iGameChatSink* sink) : m_sink(sink), m_options(options)
		{
			m_options.deviceEndpoint = nullptr;
		}

		HRESULT load(const std::string& path)
		{
			HRESULT hr = m_audio.load(path);
			if(failed(hr))
				return hr;
			const int maxGap = m_options.maxMidSilence > 0 ? m_options.maxMidSilence / 10 : hangFrames;
			m_regions = findRegions(m_audio, minVoiceFrames, maxGap, 0, 0);
			return m_sink->stateChanged(eGameChatState::Idle, nullptr);
		}

		HRESULT speechToText() override
		{
			return guarded([&] {
				std::lock_guard<std::mutex> lock(m_lock);
				if(m_busy)
					return S_FALSE;
				m_busy = true;
				// The thread holds a reference, so the session lives until the thread is done
				AddRef();
				std::thread([this] {
					if(failed(listen()))
						m_sink->stateChanged(eGameChatState::Failed, "The chat sink failed");
					{
						std::lock_guard<std::mutex> lock(m_lock);
						m_busy = false;
					}
					Release();
				}).detach();
				return S_OK;
			});
		}

	private:
		HRESULT listen()
		{
			if(m_regions.empty())
				return m_sink->stateChanged(eGameChatState::Idle, "No voice in the audio file");
			HRESULT hr = m_sink->stateChanged(eGameChatState::WaitingForVoice, nullptr);
			if(failed(hr))
				return hr;
			std::this_thread::sleep_for(std::chrono::milliseconds(300));

			const Region r = m_regions[m_nextRegion];
			m_nextRegion = (m_nextRegion + 1) % m_regions.size();
			int frames = r.end - r.begin;
			if(m_options.maxDuration > 0)
				frames = std::min(frames, m_options.maxDuration / 10);
			hr = m_sink->stateChanged(eGameChatState::Recording, nullptr);
			if(failed(hr))
				return hr;
			std::this_thread::sleep_for(std::chrono::milliseconds(frames * 10));

			hr = m_sink->stateChanged(eGameChatState::Transcribing, nullptr);
			if(failed(hr))
				return hr;
			const std::string text = regionName(++m_counter);
			const int32_t wordIndex[2] = { 0, (int32_t)text.size() };
			const float voice = m_audio.meanLevel(r.begin, r.begin + frames);
			const uint8_t voiceByte = (uint8_t)(voice * 255 + 0.5f);
			const uint16_t duration = (uint16_t)std::min(frames, 0xFFFF);
			const uint8_t status = (m_options.flags & chatFilterWords) ?
				applyFilters(m_options.tokensFilters, duration, 1, 1, voice, voice) : 0;
			const sWordMetadataPacked word{ duration, 1, status, 255, 255, voiceByte, voiceByte };
			const bool words = !(m_options.flags & chatDeliverTextOnly);
			const sGameChatPointers gcp{
				(const uint8_t*)text.data(), (int32_t)text.size(),
				words ? wordIndex : nullptr, words ? 2 : 0,
				words ? &word : nullptr, words ? 1 : 0 };
			hr = m_sink->onNewText(&gcp);
			if(failed(hr))
				return hr;
			return m_sink->stateChanged(eGameChatState::Idle, nullptr);
		}
	};
}

HRESULT captureAudio(const sCaptureOptions& options, iCaptureSink* sink, std::atomic<int32_t>& segmentIds)
{
	if(!options.deviceEndpoint)
		return E_INVALIDARG;
	Audio audio;
	HRESULT hr = audio.load(utf8(options.deviceEndpoint));
	if(failed(hr))
		return hr;

	sLiveTokensFilters filters{};
	{
		ComPtr<iLiveTokensFilter> filter;
		hr = sink->liveFilter(filter.put());
		if(failed(hr))
			return hr;
		if(filter)
		{
			hr = filter->getFilters(&filters);
			if(failed(hr))
				return hr;
		}
	}

	const std::vector<Region> regions = findRegions(audio, minVoiceFrames, hangFrames, 0, 0);
	LiveText text(audio, regions, filters, segmentIds);
	const int n = audio.frames();
	const int chunk = options.captureLatency > 0 ?
		(int)std::clamp<int64_t>(options.captureLatency / Audio::ticksPerFrame, 1, 6000) : 50;
	const Clock::time_point started = Clock::now();
	uint64_t bitmap = 0;
	int t = 0;
	while(t < n)
	{
		hr = sink->shouldCancel();
		if(failed(hr))
			return hr;
		if(hr == S_OK)
			break;
		const int next = std::min(n, t + chunk);
		// The chunk's audio is there once its time has passed
		std::this_thread::sleep_until(started + std::chrono::milliseconds(next * 10));
		const Clock::time_point work = Clock::now();

		int voicedFrames = 0;
		for(int f = t; f < next; f++)
		{
			const bool v = audio.voiced(f);
			bitmap = (bitmap << 1) | (v ? 1 : 0);
			voicedFrames += v ? 1 : 0;
		}
		hr = sink->onVoiceActivity(bitmap);
		if(failed(hr))
			return hr;
		hr = text.send(sink, next, next == n);
		if(failed(hr))
			return hr;

		bool speech = false;
		for(const Region& r : regions)
			speech = speech || (r.begin < next && r.end > t);
		const int64_t ticks = ticksSince(work);
		const sLatencyInfo latency{ ticks, speech ? eWindowStatus::Speech : eWindowStatus::NoVoice };
		hr = sink->latencyInfo(&latency);
		if(!failed(hr))
			// No GPU: the share of voiced audio in the chunk stands for the load
			hr = sink->gpuUtilisation(0.5f * voicedFrames / (next - t));
		if(!failed(hr))
			hr = sink->transcribeTime(ticks);
		if(failed(hr))
			return hr;
		t = next;
	}
	// Cancelled: what was heard so far becomes final
	return t < n ? text.send(sink, t, true) : S_OK;
}

HRESULT createChatSession(const sGameChatOptions& options, iGameChatSink* sink, iGameChatSession** result)
{
	if(!options.deviceEndpoint)
		return E_INVALIDARG;
	ComPtr<ChatSession> session(new ChatSession(options, sink), false);
	HRESULT hr = session->load(utf8(options.deviceEndpoint));
	if(failed(hr))
		return hr;
	session->AddRef();
	*result = session.get();
	return S_OK;
}
