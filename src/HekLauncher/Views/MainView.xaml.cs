/*
 * Shows a MainViewModel; while active, each ViewModel change is copied into DataContext, and
 * deactivation disposes the binding.
 */
using System.Reactive.Disposables;
using HekLauncher.ViewModels;
using ReactiveUI;

namespace HekLauncher.Views;
/// <summary>
/// Interaction logic for MainView.xaml
/// </summary>
public partial class MainView : ReactiveUserControl<MainViewModel>
{
    public MainView()
    {
        InitializeComponent();

		this.WhenActivated(d => d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext)));
	}
}
