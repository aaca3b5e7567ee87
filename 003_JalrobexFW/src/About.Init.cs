using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Jalrobex.FW;

public partial class About
{
    internal Label Version;
    internal Label Copyright;

    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml) AvaloniaXamlLoader.Load(this);
        Version = this.FindControl<Label>("Version");
        Copyright = this.FindControl<Label>("Copyright");
    }
}
