// Stand-in for the vendor's native GPU speech engine, which this repository doesn't have; it
// recognises no words. This file: WAV reading, voice detection by frame energy, string helpers.
#include "engine.h"
#include <algorithm>
#include <cerrno>
#include <cmath>
#include <cstdio>
#include <cstring>
#include <memory>

const Guid IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46 } };

bool Guid::operator==(const Guid& that) const
{
	return memcmp(this, &that, sizeof(Guid)) == 0;
}

std::atomic<int64_t> g_audioMemory{ 0 };

std::string utf8(const char16_t* s)
{
	std::string res;
	if(!s)
		return res;
	while(*s)
	{
		uint32_t c = *s++;
		if(c >= 0xD800 && c < 0xDC00 && *s >= 0xDC00 && *s < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (*s++ - 0xDC00);
		if(c < 0x80)
			res += (char)c;
		else if(c < 0x800)
		{
			res += (char)(0xC0 | (c >> 6));
			res += (char)(0x80 | (c & 0x3F));
		}
		else if(c < 0x10000)
		{
			res += (char)(0xE0 | (c >> 12));
			res += (char)(0x80 | ((c >> 6) & 0x3F));
			res += (char)(0x80 | (c & 0x3F));
		}
		else
		{
			res += (char)(0xF0 | (c >> 18));
			res += (char)(0x80 | ((c >> 12) & 0x3F));
			res += (char)(0x80 | ((c >> 6) & 0x3F));
			res += (char)(0x80 | (c & 0x3F));
		}
	}
	return res;
}

std::u16string utf16(const std::string& s)
{
	std::u16string res;
	for(size_t i = 0; i < s.size();)
	{
		uint8_t b = (uint8_t)s[i];
		int extra = b < 0x80 ? 0 : b < 0xE0 ? 1 : b < 0xF0 ? 2 : 3;
		uint32_t c = extra == 0 ? b : extra == 1 ? (b & 0x1F) : extra == 2 ? (b & 0x0F) : (b & 0x07);
		i++;
		for(int k = 0; k < extra && i < s.size(); k++, i++)
			c = (c << 6) | ((uint8_t)s[i] & 0x3F);
		if(c >= 0x10000)
		{
			c -= 0x10000;
			res += (char16_t)(0xD800 + (c >> 10));
			res += (char16_t)(0xDC00 + (c & 0x3FF));
		}
		else
			res += (char16_t)c;
	}
	return res;
}

HRESULT hresultFromErrno()
{
	switch(errno)
	{
	case ENOENT:
	case ENOTDIR:
		return E_FILE_NOT_FOUND;
	case EACCES:
	case EPERM:
		return E_ACCESS_DENIED;
	case ENOMEM:
		return E_OUTOFMEMORY;
	}
	return E_FAIL;
}

namespace
{
	struct FileCloser
	{
		void operator()(FILE* f) const { fclose(f); }
	};
	using File = std::unique_ptr<FILE, FileCloser>;

	uint32_t readU32(const uint8_t* p) { return p[0] | (p[1] << 8) | (p[2] << 16) | ((uint32_t)p[3] << 24); }
	uint16_t readU16(const uint8_t* p) { return (uint16_t)(p[0] | (p[1] << 8)); }

	// The format of a 16-bit PCM WAV file, and the position and size of its samples
	struct WavHeader
	{
		int sampleRate = 0, channels = 0;
		long dataOffset = 0;
		uint32_t dataBytes = 0;
	};

	HRESULT readHeader(FILE* f, WavHeader& wh)
	{
		uint8_t riff[12];
		if(fread(riff, 1, 12, f) != 12 || memcmp(riff, "RIFF", 4) != 0 || memcmp(riff + 8, "WAVE", 4) != 0)
			return E_BAD_FORMAT;
		bool haveFormat = false;
		while(true)
		{
			uint8_t chunk[8];
			if(fread(chunk, 1, 8, f) != 8)
				return E_BAD_FORMAT;
			uint32_t size = readU32(chunk + 4);
			if(memcmp(chunk, "fmt ", 4) == 0)
			{
				uint8_t fmt[16];
				if(size < 16 || fread(fmt, 1, 16, f) != 16)
					return E_BAD_FORMAT;
				uint16_t tag = readU16(fmt);
				// WAVE_FORMAT_PCM, or WAVE_FORMAT_EXTENSIBLE which 16-bit PCM files may use
				if((tag != 1 && tag != 0xFFFE) || readU16(fmt + 14) != 16)
					return E_BAD_FORMAT;
				wh.channels = readU16(fmt + 2);
				wh.sampleRate = (int)readU32(fmt + 4);
				if(wh.channels <= 0 || wh.sampleRate <= 0)
					return E_BAD_FORMAT;
				haveFormat = true;
				if(fseek(f, (long)((size + 1) & ~1u) - 16, SEEK_CUR) != 0)
					return E_BAD_FORMAT;
			}
			else if(memcmp(chunk, "data", 4) == 0)
			{
				if(!haveFormat)
					return E_BAD_FORMAT;
				wh.dataOffset = ftell(f);
				wh.dataBytes = size;
				return S_OK;
			}
			else if(fseek(f, (long)((size + 1) & ~1u), SEEK_CUR) != 0)
				return E_BAD_FORMAT;
		}
	}

	File openFile(const std::string& path, HRESULT& hr)
	{
		File f{ fopen(path.c_str(), "rb") };
		hr = f ? S_OK : hresultFromErrno();
		return f;
	}

	constexpr float voiceThreshold = 0.01f;	// -40 dB
}

bool isPcmWavFile(const std::string& path)
{
	HRESULT hr;
	File f = openFile(path, hr);
	WavHeader wh;
	return f && !failed(readHeader(f.get(), wh));
}

HRESULT Audio::load(const std::string& path)
{
	HRESULT hr;
	File f = openFile(path, hr);
	if(!f)
		return hr;
	WavHeader wh;
	hr = readHeader(f.get(), wh);
	if(failed(hr))
		return hr;
	sampleRate = wh.sampleRate;
	channels = wh.channels;

	// The data size of a file still being written may be 0 or too large: read what is there
	const size_t frameSamples = std::max(1, sampleRate / 100);
	const size_t frameValues = frameSamples * channels;
	std::vector<int16_t> buffer(frameValues);
	rms.clear();
	uint64_t totalSamples = 0;
	uint64_t remaining = wh.dataBytes ? wh.dataBytes / 2 : UINT64_MAX;
	while(remaining > 0)
	{
		size_t want = (size_t)std::min<uint64_t>(frameValues, remaining);
		size_t got = fread(buffer.data(), 2, want, f.get());
		size_t samples = got / channels;
		if(samples == 0)
			break;
		double sum = 0;
		for(size_t i = 0; i < samples; i++)
		{
			int mixed = 0;
			for(int c = 0; c < channels; c++)
				mixed += buffer[i * channels + c];
			double v = (double)mixed / (channels * 32768.0);
			sum += v * v;
		}
		rms.push_back((float)std::sqrt(sum / samples));
		totalSamples += samples;
		remaining -= got;
		if(got < want)
			break;
	}
	durationTicks = (int64_t)(totalSamples * ticksPerSecond / sampleRate);
	g_audioMemory -= m_accounted;
	m_accounted = (int64_t)memoryBytes();
	g_audioMemory += m_accounted;
	return S_OK;
}

bool Audio::voiced(int frame) const
{
	return rms[frame] > voiceThreshold;
}

float Audio::level(int frame) const
{
	float r = rms[frame];
	if(r <= 0)
		return 0;
	float db = 20 * std::log10(r);
	return std::clamp((db + 50) / 50, 0.0f, 1.0f);
}

float Audio::meanLevel(int begin, int end) const
{
	if(end <= begin)
		return 0;
	float sum = 0;
	for(int i = begin; i < end; i++)
		sum += level(i);
	return sum / (end - begin);
}

std::vector<Region> findRegions(const Audio& audio, int minFrames, int maxGap, int padBefore, int padAfter)
{
	std::vector<Region> runs;
	const int n = audio.frames();
	for(int i = 0; i < n;)
	{
		if(!audio.voiced(i))
		{
			i++;
			continue;
		}
		int begin = i;
		while(i < n && audio.voiced(i))
			i++;
		if(i - begin < minFrames)
			continue;
		if(!runs.empty() && begin - runs.back().end <= maxGap)
			runs.back().end = i;
		else
			runs.push_back({ begin, i });
	}

	std::vector<Region> res;
	for(Region r : runs)
	{
		r.begin = std::max(0, r.begin - padBefore);
		r.end = std::min(n, r.end + padAfter);
		if(!res.empty() && r.begin <= res.back().end)
			res.back().end = r.end;
		else
			res.push_back(r);
	}
	return res;
}

uint8_t applyFilters(const sLiveTokensFilters& filters, uint16_t duration, float probText, float probTokens, float voiceText, float voiceTokens)
{
	uint8_t status = 0;
	if((filters.flags & 16) && duration == 0)
		status |= wordZeroDuration;
	if((filters.flags & 1) && probText < filters.textProb)
		status |= wordTextProbability;
	if((filters.flags & 2) && probTokens < filters.tokensProb)
		status |= wordTokensProbability;
	if((filters.flags & 4) && voiceText < filters.textVad)
		status |= wordTextVAD;
	if((filters.flags & 8) && voiceTokens < filters.tokensVad)
		status |= wordTokensVAD;
	return status;
}
