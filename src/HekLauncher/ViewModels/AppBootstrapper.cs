/*
 * Acts as the app's routing screen: it registers its view models and views with the Splat
 * resolver, then navigates the router to the main view model. RegisterParts must run before the
 * navigation, because the resolver can only build MainViewModel once its factory is registered.
 */
using System;
using HekLauncher.Views;
using ReactiveUI;
using Splat;

namespace HekLauncher.ViewModels;
public class AppBootstrapper : ReactiveObject, IScreen
{
	/// <summary>
	/// Initializes a new instance of the <see cref="AppBootstrapper"/> class.
	/// </summary>
	public AppBootstrapper(IReadonlyDependencyResolver resolver = null, IMutableDependencyResolver dependencyResolver = null, RoutingState testRouter = null)
	{
		Router = testRouter ?? new RoutingState();

		resolver ??= Locator.Current;
		dependencyResolver ??= Locator.CurrentMutable;

		RegisterParts(dependencyResolver);
		// Subscribe is needed because a ReactiveCommand's Execute does nothing until its
		// observable is subscribed.
		Router.Navigate.Execute(resolver.GetService<MainViewModel>()).Subscribe();
	}

    /// <inheritdoc/>
    public RoutingState Router { get; }

    private void RegisterParts(IMutableDependencyResolver dependencyResolver)
	{
		Locator.CurrentMutable.InitializeSplat();
		Locator.CurrentMutable.InitializeReactiveUI();

		dependencyResolver.RegisterConstant<IScreen>(this);

		var locator = Locator.Current;
		dependencyResolver.Register<MainViewModel>(() => new MainViewModel(hostScreen: locator.GetService<IScreen>()));
		dependencyResolver.Register<IViewFor<MainViewModel>>(() => new MainView());
		dependencyResolver.Register<IViewFor<GateFinderViewModel>>(() => new GateFinderView());
	}
}
