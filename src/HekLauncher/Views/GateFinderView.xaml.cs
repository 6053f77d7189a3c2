/*
 * Hosts a GateFinderViewModel; while the view is active it copies ViewModel into DataContext, and
 * deactivation disposes that binding.
 */
using System.Reactive.Disposables;
using HekLauncher.ViewModels;
using ReactiveUI;

namespace HekLauncher.Views;
/// <summary>
///     Interaction logic for GateFinderView.xaml
/// </summary>
public partial class GateFinderView : ReactiveUserControl<GateFinderViewModel>
{
    public GateFinderView()
    {
        InitializeComponent();

        this.WhenActivated(d => d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext)));
    }
}
