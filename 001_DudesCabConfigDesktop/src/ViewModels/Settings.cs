using System;
using System.Collections.Generic;

namespace DudesCabConfig.ViewModels;

/// <summary>
/// User settings, saved as JSON by an ISettingsManager each time OnDirty is raised.
/// </summary>
public class Settings
{
    private string? _language;
    private bool _forceUpdate;

    public event Action<Settings>? OnDirty;

    /// <summary>Culture name of the translation, such as "fr-FR"; empty for the system one.</summary>
    public string? Language { get => _language; set => Set(ref _language, value); }

    /// <summary>Download every firmware, DirectOutput and languages again at the next start.</summary>
    public bool ForceUpdate { get => _forceUpdate; set => Set(ref _forceUpdate, value); }

    private void Set<T>(ref T field, T value)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return;
        field = value;
        OnDirty?.Invoke(this);
    }
}
