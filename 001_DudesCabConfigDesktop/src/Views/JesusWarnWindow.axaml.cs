using Avalonia.Controls;
using Avalonia.Interactivity;

namespace DudesCabConfig;

public partial class JesusWarnWindow : Window
{
    public JesusWarnWindow()
    {
        InitializeComponent();
    }

    private void OnClose(object? sender, RoutedEventArgs e) => Close();
}
