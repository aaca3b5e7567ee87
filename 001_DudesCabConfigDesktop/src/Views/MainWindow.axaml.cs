using Avalonia.Controls;

namespace DudesCabConfig;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
