/*
 * Loads and saves live token filters under parentKey, inside either the given key or
 * WhisperRegistry.key. If nothing loads, defaults are used. One object serves as both the filter
 * source and the filter.
 */
using Microsoft.Win32;

namespace Whisper.ViewModels {
    using Whisper.Capture;

    public sealed class LiveTokensFilterSource : iLiveTokensFilterSource, iLiveTokensFilter {
        public LiveTokensFilterSource(string parentKey, RegistryKey key = null) {
            this.parentKey = parentKey;
            this.customKey = key;
        }

        /// <summary>
        /// When tryLoad yields null, LiveTokensFilters.defaults() is returned instead.
        /// </summary>
        public LiveTokensFilters getFilters() => tryLoad() ?? LiveTokensFilters.defaults();
        LiveTokensFilters iLiveTokensFilter.getFilters() => this.getFilters();


        private LiveTokensFilters? tryLoad() {
            using RegistryKey key = (customKey ?? WhisperRegistry.key).OpenSubKey(parentKey, writable: false);
            return TokenFilterModel.tryLoad(key);
        }

        internal void save(in LiveTokensFilters filters) {
            using RegistryKey key = (customKey ?? WhisperRegistry.key).CreateSubKey(parentKey, writable: true);
            TokenFilterModel.save(in filters, key);
        }

        void iLiveTokensFilterSource.update(in LiveTokensFilters filters) => this.save(filters);

        /// <summary>
        /// Resets using LiveTokensDefaultFilter.defaultFilter and writes it, so later loads return
        /// these filters.
        /// </summary>
        LiveTokensFilters iLiveTokensFilterSource.reset() {
            var filters = LiveTokensDefaultFilter.defaultFilter.getFilters();
            save(in filters);
            return filters;
        }

        private readonly string parentKey;
        private readonly RegistryKey customKey;
    }
}
