using Avalonia.Controls;

namespace DudesCabConfig;

public partial class SplashScreen : Window
{
    public SplashScreen()
    {
        InitializeComponent();
    }
}
