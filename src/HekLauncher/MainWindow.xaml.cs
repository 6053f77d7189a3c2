/*
 * Builds the app bootstrapper when the window is created and makes it the data context, so the
 * window's bindings resolve against it.
 */
using System.Windows;
using System.Windows.Controls;
using HekLauncher.ViewModels;

namespace HekLauncher;
/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();

		AppBootstrapper = new AppBootstrapper();

		DataContext = AppBootstrapper;
    }

    public AppBootstrapper AppBootstrapper { get; protected set; }
}
