// Stand-in for the ReactiveUI.WPF package, which the registry does not serve: the view types
// that HekLauncher's views and windows use.
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ReactiveUI;

/// <summary>
/// A UserControl that is the view of a <typeparamref name="TViewModel"/>; it is active while loaded.
/// </summary>
public class ReactiveUserControl<TViewModel> : UserControl, IViewFor<TViewModel>, ICanActivate
    where TViewModel : class
{
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        nameof(ViewModel), typeof(TViewModel), typeof(ReactiveUserControl<TViewModel>), new PropertyMetadata(null));

    public ReactiveUserControl()
    {
        Activated = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => Loaded += h, h => Loaded -= h)
            .Select(_ => Unit.Default);
        Deactivated = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => Unloaded += h, h => Unloaded -= h)
            .Select(_ => Unit.Default);
    }

    public TViewModel? ViewModel
    {
        get => (TViewModel?)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (TViewModel?)value;
    }

    public IObservable<Unit> Activated { get; }

    public IObservable<Unit> Deactivated { get; }
}

/// <summary>
/// Shows the view of <see cref="Router"/>'s current view model.
/// </summary>
public class RoutedViewHost : ContentControl
{
    public static readonly DependencyProperty RouterProperty = DependencyProperty.Register(
        nameof(Router), typeof(RoutingState), typeof(RoutedViewHost),
        new PropertyMetadata(null, (d, e) => ((RoutedViewHost)d).Follow((RoutingState?)e.NewValue)));

    private IDisposable? _currentViewModel;

    public RoutingState? Router
    {
        get => (RoutingState?)GetValue(RouterProperty);
        set => SetValue(RouterProperty, value);
    }

    private void Follow(RoutingState? router)
    {
        _currentViewModel?.Dispose();
        _currentViewModel = router?.CurrentViewModel.Subscribe(viewModel => Content = ViewModelViewHost.ViewFor(viewModel));
    }
}

/// <summary>
/// Shows the view of <see cref="ViewModel"/>.
/// </summary>
public class ViewModelViewHost : ContentControl
{
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        nameof(ViewModel), typeof(object), typeof(ViewModelViewHost),
        new PropertyMetadata(null, (d, e) => ((ViewModelViewHost)d).Content = ViewFor(e.NewValue)));

    public object? ViewModel
    {
        get => GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    /// <summary>
    /// The view that the view locator finds for <paramref name="viewModel"/>, its ViewModel set before it is shown.
    /// </summary>
    internal static IViewFor? ViewFor(object? viewModel)
    {
        var view = viewModel is null ? null : ViewLocator.Current.ResolveView(viewModel);
        if (view is not null)
        {
            view.ViewModel = viewModel;
        }

        return view;
    }
}
