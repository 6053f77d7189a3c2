using System.Reactive.Linq;
using System.Windows;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;

namespace HekLauncher;
/// <summary>
///     Interaction logic for App.xaml
/// </summary>
public partial class App : System.Windows.Application
{
}
