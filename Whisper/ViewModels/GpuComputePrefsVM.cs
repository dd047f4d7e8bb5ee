/*
 * View model for the GPU compute preferences: adapter, backend, adapter type, queue length,
 * performance mode, shader model, AMD FP16 bitcast and wave intrinsics. The constructor first
 * takes the first item of most lists, then overrides each choice that loadComputePrefs finds
 * stored. The backend, shader model and wave setters are coupled: Direct3D11 or SM50 disables the
 * wave and bitcast options, and wave intrinsics disable the bitcast. Values hidden this way are
 * kept in the saved* fields so they can return later. savePreferences writes the state back; reset
 * restores the defaults and refreshes every binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Whisper.Options;

namespace Whisper.ViewModels {

public sealed class GpuComputePrefsVM : PropertyChangedBase {

    public GpuComputePrefsVM(RegistryKey key = null) {
        this.customKey = key;
        GraphicAdapterItem[] adapterItems = GraphicAdapterItem.list();
        this.adapterItems = adapterItems;
        // Indexing [0] throws if no graphic adapter is listed.
        this.selectedAdapter = adapterItems[0];

        m_backendItems = EnumItem<GpuBackend>.reflect();
        // The enable flags below are set directly, without going through updateBackend.
        m_backend = m_backendItems[0];

        enable12 = true;
        enableBitcasts = true;
        enableWave = true;

        m_adapterTypeItems = EnumItem<GraphicsAdapterType>.reflect();
        this.adapterType = m_adapterTypeItems[0];

        m_queueLength = c_defaultQueueLength;

        m_performanceModeItems = EnumItem<PerformanceMode>.reflect();
        this.performanceMode = performanceModeItems[0];

        m_shaderModelItems = EnumItem<ShaderModel>.reflect();
        m_shaderModel = m_shaderModelItems[0];

        // D3D12-specific:
        m_amdBitcastItems = EnumItem<AmdFp16Bitcast>.reflect();
        this.selectedAmdBitcast = amdBitcastItems[0];
        m_waveIntrinsics = false;

        WhisperOptions options = default;
        // When nothing is loaded, the defaults set above stay.
        bool loaded = WhisperPrefs.loadComputePrefs(ref options, key);
        if (!loaded)
            return;

        // Retrieve the saved options.

        GraphicAdapterItem adapter = adapterItems.FirstOrDefault(i => i.pref == options.graphicAdapter);
        // An adapter whose stored pref matches no listed adapter leaves the first adapter
        // selected.
        if (adapter != null)
            this.selectedAdapter = adapter;

        // Zero or negative keeps the default of 4. A positive value is stored here without
        // clampQueueLength.
        if (options.gpuQueueLength > 0) {
            m_queueLength = options.gpuQueueLength;
        }

        PrefsItem perfMode = performanceModeItems.FirstOrDefault(i => ((EnumItem<PerformanceMode>)i).value == options.performanceMode);
        if (perfMode != null)
            this.performanceMode = perfMode;

        // The bitcast is restored before wave intrinsics. That way, turning wave on through the
        // property makes updateWave stash this bitcast in savedBitcast.
        EnumItem<AmdFp16Bitcast> bitcast = m_amdBitcastItems.FirstOrDefault(i => i.value == options.amdFp16Bitcast);
        if (bitcast != null)
            this.selectedAmdBitcast = bitcast;

        // Only a stored true is applied, through the property, so updateWave runs.
        if (options.useWaveIntrinsics) {
            this.waveIntrinsics = options.useWaveIntrinsics;
        }

        EnumItem<ShaderModel> shaderModel = m_shaderModelItems.FirstOrDefault(i => i.value == options.shaderModel);
        if (shaderModel != null) {
            // The setter runs updateShaderModel, which still sees the default backend, because the
            // backend is restored afterwards.
            this.selectedShaderModel = shaderModel;
        }

        EnumItem<GpuBackend> backend = m_backendItems.FirstOrDefault(i => i.value == options.gpuBackend);
        if (backend != null && backend.value != m_backend.value) {
            // Going through the setter runs updateBackend. That re-derives the enable flags and
            // clamps the queue length for the loaded backend.
            selectedBackend = backend;
        }

        EnumItem<GraphicsAdapterType> adapterType = m_adapterTypeItems.FirstOrDefault(i => i.value == options.adapterType);
        if (adapterType != null) {
            this.adapterType = adapterType;
        }
    }

    public GraphicAdapterItem[] adapterItems { get; }
    public GraphicAdapterItem   selectedAdapter { get; set; }


    private readonly EnumItem<GpuBackend>[] m_backendItems;
    private          EnumItem<GpuBackend> m_backend;

    public PrefsItem[] backendItems => m_backendItems;
    public PrefsItem selectedBackend {
        get => m_backend;
        set {
            var oldBackend = m_backend.value;
            m_backend = (EnumItem<GpuBackend>)value;
            var newBackend = m_backend.value;

            // Selecting an item with the same backend value only swaps the reference and runs
            // nothing.
            if (oldBackend != newBackend) {
                updateBackend(newBackend);
            }
        }
    }

    private bool m_showAdvanced;
    
    public bool showAdvanced {
        get => m_showAdvanced;
        set {
            m_showAdvanced = value;
            // Only expanderTitle is announced; the title text follows m_showAdvanced.
            this.NotifyOfPropertyChange(nameof(expanderTitle));
        }
    }
    
    public string expanderTitle => m_showAdvanced ? "Collapse advanced options" : "Expand advanced options";


    private readonly EnumItem<GraphicsAdapterType>[] m_adapterTypeItems;
    
    public PrefsItem[] adapterTypeItems => m_adapterTypeItems;
    /// <summary>
    /// Plain auto-property, set without notification or side effects.
    /// </summary>
    public PrefsItem   adapterType { get; set; }

    #region Queue Length

    private int m_queueLength;
    private const int c_defaultQueueLength = 4;

    public string queueLength {
        get => m_queueLength.ToString();
        set => setQueueLength(value);
    }

    /// <summary>
    /// Unparsable or blank text resets the length to 4. A number goes through clampQueueLength;
    /// with Direct3D11, for example, its limits are 2 and 64.
    /// </summary>
    private void setQueueLength(string str) {
        int i;
        if (!string.IsNullOrWhiteSpace(str) && int.TryParse(str, out i)) {
            i = clampQueueLength(i);
            m_queueLength = i;
        } else {
            m_queueLength = c_defaultQueueLength;
        }
        
        // When the stored value's text differs from what was typed, for example "007" stored as 7
        // or an out-of-range number, the view is told to re-read it.
        if ((m_queueLength).ToString() != str)
            delayNotification(nameof(queueLength));
    }
    #endregion

    private readonly EnumItem<PerformanceMode>[] m_performanceModeItems;

    public PrefsItem[] performanceModeItems => m_performanceModeItems;
    public PrefsItem   performanceMode { get; set; }


    private readonly EnumItem<ShaderModel>[] m_shaderModelItems;
    private EnumItem<ShaderModel> m_shaderModel;

    public PrefsItem[] shaderModelItems => m_shaderModelItems;
    public PrefsItem selectedShaderModel {
        get => m_shaderModel;
        set {
            m_shaderModel = (EnumItem<ShaderModel>)value;
            // Runs on every set, even if the same item is chosen again.
            updateShaderModel(m_shaderModel.value);
        }
    }

    private readonly EnumItem<AmdFp16Bitcast>[] m_amdBitcastItems;
    
    public PrefsItem[] amdBitcastItems => m_amdBitcastItems;
    public PrefsItem selectedAmdBitcast { get; set; }


    private bool m_waveIntrinsics;

    public bool waveIntrinsics {
        get => m_waveIntrinsics;
        set {
            if (m_waveIntrinsics != value) {
                m_waveIntrinsics = value;
                updateWave(value);
            }
        }
    }

    /// <summary>
    /// These hold the shader model, bitcast and wave choices while the options are disabled, so
    /// re-enabling brings them back.
    /// </summary>
    private PrefsItem savedShaderModel;
    private PrefsItem savedBitcast;
    private bool savedWave;

    public bool enable12 {
        get;
        private set;
    }

    public bool enableBitcasts {
        get;
        private set;
    }
    public bool enableWave {
        get;
        private set;
    }

    private void updateBackend(GpuBackend backend)
    {
        if (backend == GpuBackend.Direct3D11)
        {
            enable12 = false;
            enableBitcasts = false;
            enableWave = false;
            
            savedShaderModel = m_shaderModel;
            // Forces SM50 into the field directly, so updateShaderModel does not run here.
            m_shaderModel = m_shaderModelItems.First(i => i.value == ShaderModel.SM50);
            
            // An earlier stash is kept, because the visible bitcast may already be null after wave
            // intrinsics cleared it.
            savedBitcast = savedBitcast ?? selectedAmdBitcast;
            selectedAmdBitcast = null;

            savedWave = waveIntrinsics;
            waveIntrinsics = false;
        }
        else {
            enable12 = true;

            // savedShaderModel is not cleared after it is restored.
            if (savedShaderModel != null)
                m_shaderModel = (EnumItem<ShaderModel>)savedShaderModel;
            
            // With SM50, wave intrinsics stay disabled and no stashed bitcast or wave value is
            // restored.
            var enable = m_shaderModel.value != ShaderModel.SM50;
            enableWave = enable;
            if (enable) {
                selectedAmdBitcast = savedBitcast;
                waveIntrinsics = savedWave;
            }

            // Example: Direct3D12, SM60, wave on gives enableWave true and enableBitcasts false.
            enableBitcasts = !waveIntrinsics && enable;
        }

        // The fields above were written directly, so every dependent binding is announced here.
        NotifyOfPropertyChange(nameof(selectedShaderModel));
        NotifyOfPropertyChange(nameof(enable12));
        NotifyOfPropertyChange(nameof(enableBitcasts));
        NotifyOfPropertyChange(nameof(enableWave));
        NotifyOfPropertyChange(nameof(selectedAmdBitcast));
        NotifyOfPropertyChange(nameof(waveIntrinsics));

        // For example, a queue length of 100 on Direct3D12 becomes 64 on a switch to Direct3D11.
        // Switching back does not bring back 100.
        int clampedQueueLength = clampQueueLength(m_queueLength);
        if (clampedQueueLength != m_queueLength) {
            m_queueLength = clampedQueueLength;
            NotifyOfPropertyChange(nameof(queueLength));
        }
    }

    /// <summary>
    /// Writes m_waveIntrinsics directly rather than through the property, so updateWave does not
    /// run from here.
    /// </summary>
    private void updateShaderModel(ShaderModel shaderModel)
    {
        if (shaderModel != ShaderModel.SM50 && m_backend.value == GpuBackend.Direct3D12) {
            enableWave = true;

            // A wave choice that is already on stays on; otherwise the stashed one returns.
            m_waveIntrinsics = m_waveIntrinsics || savedWave;

            // The bitcast comes back only while wave intrinsics are off, as updateWave keeps it.
            enableBitcasts = !m_waveIntrinsics;
            if (!m_waveIntrinsics)
                selectedAmdBitcast = savedBitcast ?? selectedAmdBitcast;
        }
        else {
            enableWave = false;

            savedWave = m_waveIntrinsics;
            m_waveIntrinsics = false;

            enableBitcasts = false;

            // A non-null visible bitcast replaces the stash; a null one leaves the previous stash
            // in place.
            savedBitcast = (EnumItem<AmdFp16Bitcast>)selectedAmdBitcast ?? savedBitcast;
            selectedAmdBitcast = null;
        }

        NotifyOfPropertyChange(nameof(enableBitcasts));
        NotifyOfPropertyChange(nameof(selectedAmdBitcast));

        NotifyOfPropertyChange(nameof(enableWave));
        NotifyOfPropertyChange(nameof(waveIntrinsics));
    }

    private void updateWave(bool enabled) {
        if (enabled) {
            enableBitcasts = false;
            savedBitcast = selectedAmdBitcast;
            selectedAmdBitcast = null;
        } else {
            // Only the backend is checked here, not the shader model.
            enableBitcasts = m_backend.value == GpuBackend.Direct3D12;
            if (this.selectedAmdBitcast == null)
                this.selectedAmdBitcast = savedBitcast;
        }
        
        NotifyOfPropertyChange(nameof(enableBitcasts));
        NotifyOfPropertyChange(nameof(selectedAmdBitcast));
    }

    /// <summary>
    /// Direct3D12 allows 1 to 128 and Direct3D11 allows 2 to 64. Any other backend throws
    /// ArgumentException, which propagates through clampQueueLength.
    /// </summary>
    private (int min, int max) queueLimit() => m_backend.value switch {
        GpuBackend.Direct3D12  => (1, 128),
        GpuBackend.Direct3D11  => (2, 64),
        _ => throw new ArgumentException()
    };

    private int clampQueueLength(int i) {
        (int min, int max) = queueLimit();
        return i.clamp(min, max);
    }

    /// <summary>
    /// Always returns true.
    /// </summary>
    internal bool savePreferences() {
        WhisperOptions o = new();
        o.graphicAdapter = this.selectedAdapter.pref;
        o.gpuQueueLength = m_queueLength;
        o.performanceMode = ((EnumItem<PerformanceMode>)this.performanceMode).value;
        o.gpuBackend = m_backend.value;
        o.shaderModel = m_shaderModel.value;
        o.useWaveIntrinsics = m_waveIntrinsics;
        // A bitcast cleared by disabling the option is saved as Auto.
        o.amdFp16Bitcast = ((EnumItem<AmdFp16Bitcast>)this.selectedAmdBitcast)?.value ?? AmdFp16Bitcast.Auto;
        o.adapterType = ((EnumItem<GraphicsAdapterType>)this.adapterType).value;

        WhisperPrefs.saveComputePrefs(o, customKey);
        return true;
    }

    /// <summary>
    /// Writes the fields directly, without the update* coupling. Refresh then makes the view
    /// re-read every property.
    /// </summary>
    internal void reset() {
        selectedAdapter = adapterItems[0];
        m_backend = m_backendItems[0];
        enable12  = true;
        enableBitcasts = true;
        enableWave = true;
        adapterType = m_adapterTypeItems[0];
        m_queueLength = c_defaultQueueLength;
        performanceMode = performanceModeItems[0];
        m_shaderModel = m_shaderModelItems[0];
        selectedAmdBitcast = amdBitcastItems[0];
        m_waveIntrinsics = false;
        savedBitcast = null;
        savedShaderModel = null;
        savedWave = false;
        this.Refresh();
    }

    /// <summary>
    /// Null means the default location, both for loading and for saving.
    /// </summary>
    private readonly RegistryKey customKey;
}

public sealed class GraphicAdapterItem {
    internal readonly string pref;
    private readonly string displayName;

    internal GraphicAdapterItem(string pref, string displayName) {
        this.pref = pref;
        this.displayName = displayName;
    }

    /// <summary>
    /// The first adapter with a given name uses that name as its pref. Later duplicates use their
    /// list index as pref and get a numbered display name. For example, A, B, A gives prefs "A",
    /// "B", "2" and display names "A", "B", "A #2".
    /// </summary>
    public static GraphicAdapterItem[] list() {
        string[] adapters = WhisperFactory.listGraphicAdapters();
        var ret = new GraphicAdapterItem[adapters.Length];
        var map = new Dictionary<string, int>(adapters.Length);
        for (int i = 0; i < adapters.Length; ++i) {
            string name = adapters[i];
            if (map.TryAdd(name, 1)) {
                ret[i] = new GraphicAdapterItem(name, name);
            } else {
                int count = map[name] + 1;
                map[name] = count;
                name = $"{name} #{count}";
                string pref = i.ToString();
                ret[i] = new GraphicAdapterItem(pref, name);
            }
        }
        return ret;
    }

    public override string ToString() => displayName;
}
}
