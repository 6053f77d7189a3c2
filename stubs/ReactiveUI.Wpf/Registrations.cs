// Stand-in for the ReactiveUI.WPF package, which the registry does not serve: the registrations
// that InitializeReactiveUI looks up by name in an assembly named ReactiveUI.Wpf.
using System.Reactive.Concurrency;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Splat;

namespace ReactiveUI.Wpf;

public class Registrations : IWantsToRegisterStuff
{
    public void Register(Action<Func<object>, Type> registerFunction)
    {
        // A unit-test runner keeps ReactiveUI's own scheduler.
        if (!ModeDetector.InUnitTestRunner())
        {
            UseDispatcher();
        }
    }

    // Kept apart so that WPF is loaded only where it runs.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void UseDispatcher() =>
        // Register runs on the UI thread, from the bootstrapper that the main window creates.
        RxApp.MainThreadScheduler = new SynchronizationContextScheduler(
            new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));
}
