using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Jalrobex.FW;

public partial class Updates
{
    internal Label CurrentVersion;
    internal Label LatestVersion;
    internal Label FoundMessage;
    internal Button Download;

    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml) AvaloniaXamlLoader.Load(this);
        CurrentVersion = this.FindControl<Label>("CurrentVersion");
        LatestVersion = this.FindControl<Label>("LatestVersion");
        FoundMessage = this.FindControl<Label>("FoundMessage");
        Download = this.FindControl<Button>("Download");
    }
}
