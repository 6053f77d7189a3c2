/*
 * Checks that a new AppBootstrapper's router holds a MainViewModel hosted by that bootstrapper,
 * and that the command CanExecute streams follow the selections: opening needs a selected gate,
 * and updating needs both a gate and a file.
 */
using HekLauncher.ViewModels;
using ReactiveUI;
using Xunit;

namespace HekLauncher.Tests;

public class MainViewModelTests
{
    [Fact]
    public void StartNavigatesToMainViewModelHostedByTheBootstrapper()
    {
        var bootstrapper = new AppBootstrapper();

        var main = Assert.IsType<MainViewModel>(bootstrapper.Router.GetCurrentViewModel());
        Assert.Same(bootstrapper, main.HostScreen);
    }

    [Fact]
    public void CommandsNeedAGateAndUpdateAlsoAFile()
    {
        var main = (MainViewModel)new AppBootstrapper().Router.GetCurrentViewModel()!;
        // Both flags start true, so the first asserts pass only if each CanExecute subscription
        // has already pushed false.
        bool canOpen = true, canUpdate = true;
        main.OpenControlPageCommand.CanExecute.Subscribe(x => canOpen = x);
        main.UpdateCommand.CanExecute.Subscribe(x => canUpdate = x);
        Assert.False(canOpen);
        Assert.False(canUpdate);

        main.SelectedFile = new FileInfo("update.zip");
        Assert.False(canOpen);
        Assert.False(canUpdate);

        main.GateFinder.SelectedItem = new GateFinderViewModel.FoundGate { IpAddress = "192.0.2.10", Hostname = "gate1.local" };
        Assert.True(canOpen);
        Assert.True(canUpdate);

        main.SelectedFile = null;
        Assert.True(canOpen);
        Assert.False(canUpdate);
    }
}
