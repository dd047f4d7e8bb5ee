// Stand-in for the vendor's native GPU speech engine, which this repository doesn't have; it
// recognises no words. This file: the exported factory function and iWhisperFactory.
#include "engine.h"
#include <chrono>
#include <cstdlib>
#include <thread>
#include <sys/stat.h>

const Guid iWhisperFactory::iid = { 0xc57bbabc, 0xf8dd, 0x42c9, { 0x89, 0xb7, 0xba, 0x9e, 0xd9, 0x39, 0xbf, 0x17 } };

namespace
{
	// Names separated by '|' in WHISPER_STANDIN_ADAPTERS, one adapter when unset
	std::vector<std::u16string> adapterNames()
	{
		std::vector<std::u16string> res;
		const char* env = getenv("WHISPER_STANDIN_ADAPTERS");
		if(!env)
		{
			res.push_back(u"Stand-in graphics adapter");
			return res;
		}
		std::string s = env;
		size_t begin = 0;
		while(begin <= s.size())
		{
			size_t end = s.find('|', begin);
			if(end == std::string::npos)
				end = s.size();
			if(end > begin)
				res.push_back(utf16(s.substr(begin, end - begin)));
			begin = end + 1;
		}
		return res;
	}

	class Factory : public ComObject<iWhisperFactory>
	{
		HRESULT listGraphicAdapters(iGraphicAdaptersSink* sink) override
		{
			if(!sink)
				return E_POINTER;
			return guarded([&] {
				const auto names = adapterNames();
				HRESULT hr = sink->resize((int32_t)names.size());
				for(size_t i = 0; i < names.size() && !failed(hr); i++)
					hr = sink->setItem((int32_t)i, names[i].c_str());
				return hr;
			});
		}

		HRESULT checkLicense(uint8_t* licenseType) override
		{
			if(licenseType)
				*licenseType = 0;
			return CLASS_E_NOTLICENSED;
		}

		// Opens the model file and reports progress; there are no weights to read
		HRESULT loadModel(iWhisperTranscribe** result, const sWhisperOptions* options) override
		{
			if(!result || !options)
				return E_POINTER;
			*result = nullptr;
			if(!options->modelPath || !*options->modelPath)
				return E_INVALIDARG;
			return guarded([&] {
				const std::string path = utf8(options->modelPath);
				struct stat st;
				if(stat(path.c_str(), &st) != 0)
					return hresultFromErrno();
				if(!S_ISREG(st.st_mode))
					return E_INVALIDARG;
				FILE* f = fopen(path.c_str(), "rb");
				if(!f)
					return hresultFromErrno();
				fclose(f);

				if(options->loadProgressCallback)
				{
					for(int i = 0; i <= 4; i++)
					{
						if(i > 0)
							std::this_thread::sleep_for(std::chrono::milliseconds(20));
						HRESULT hr = options->loadProgressCallback(i / 4.0);
						if(failed(hr))
							return hr;
					}
				}
				return createModel(path, result);
			});
		}

		HRESULT connectToServer(const char*, void*, int32_t) override
		{
			return E_NOTIMPL;
		}
	};
}

extern "C" __attribute__((visibility("default"))) HRESULT createWhisperFactory(iWhisperFactory** result)
{
	if(!result)
		return E_POINTER;
	return guarded([&] {
		*result = new Factory();
		return S_OK;
	});
}
