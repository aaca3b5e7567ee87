using System;
using System.Linq;
using ASCOM.Common;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;

namespace Jalrobex.FW;

/// <summary>
/// A small message window owned by the active window. Show returns at once, so callers may close
/// their own window right after.
/// </summary>
internal static class MessageBox
{
    /// <summary>Raised with the title and text of every box shown.</summary>
    internal static event Action<string, string> Shown;

    internal static void Show(string title, string message)
    {
        Logging.Log.LogInformation($"{title}: {message}");
        Shown?.Invoke(title, message);

        var ok = new Button { Content = "OK", HorizontalAlignment = HorizontalAlignment.Right };
        var box = new Window
        {
            Title = title,
            SizeToContent = SizeToContent.WidthAndHeight,
            MaxWidth = 500,
            CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Content = new StackPanel
            {
                Margin = new Thickness(12),
                Spacing = 8,
                Children = { new TextBlock { Text = message, TextWrapping = Avalonia.Media.TextWrapping.Wrap }, ok }
            }
        };
        ok.Click += (s, e) => box.Close();

        var windows = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Windows;
        var owner = windows?.FirstOrDefault(w => w.IsActive && w.IsVisible) ?? windows?.FirstOrDefault(w => w.IsVisible);
        if (owner != null) box.Show(owner);
        else box.Show();
    }
}
