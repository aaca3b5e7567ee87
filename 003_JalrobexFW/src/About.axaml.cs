using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System.Reflection;

namespace Jalrobex.FW;

public partial class About : Window
{
    public About()
    {
        InitializeComponent();
        this.Version.Content = "Version: " + AssemblyVersion;
        this.Copyright.Content = AssemblyCopyright ?? "";

    }

    /// <summary>
    /// The body calls the parameterless Window.Close overload rather than this handler, because the
    /// argument lists differ.
    /// </summary>
    void Close(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private string AssemblyVersion
    {
        get
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }

    private string AssemblyCopyright
    {
        get
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            if (attributes.Length == 0)
            {
                return "";
            }
            return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
        }
    }
}
