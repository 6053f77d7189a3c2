using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;
using Vanara.PInvoke;
using static Vanara.PInvoke.DnsApi;

namespace HekLauncher.ViewModels
{
	public partial class GateFinderViewModel : ReactiveObject, IActivatableViewModel, IEnableLogger
	{
		private readonly ReadOnlyObservableCollection<FoundGate> _items;

		/// <inheritdoc/>
		public ViewModelActivator Activator { get; } = new();

		/// <summary>
		/// Gets the items.
		/// </summary>
		public ReadOnlyObservableCollection<FoundGate> Items => _items;

		/// <summary>
		/// Gets the refresh command.
		/// </summary>
		public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

		/// <summary>
		/// Gets or sets the selected item.
		/// </summary>
		[Reactive] public partial FoundGate? SelectedItem { get; set; }

		/// <summary>
		/// Keyed by IP address, so a controller announced twice replaces its entry instead of
		/// adding a duplicate.
		/// </summary>
		private readonly SourceCache<FoundGate, string> _itemsSource = new(x => x.IpAddress);

		/// <summary>
		/// Initializes a new instance of the <see cref="GateFinderViewModel"/> class.
		/// </summary>
		public GateFinderViewModel()
		{
			// Connect our backing source to observable collections.
			_itemsSource
				.Connect()
				.ObserveOn(RxApp.MainThreadScheduler)
				.Bind(out _items, BindingOptions.DefaultResetThreshold)
				.Subscribe();

			// After each scan the first found gate is selected, or null if none were found, which
			// disables the commands that depend on a selection.
			RefreshCommand = ReactiveCommand.CreateFromTask(ScanForGates);
			RefreshCommand.Subscribe(_ =>
			{
				SelectedItem = Items.Count > 0 ? Items.First() : null;
			});

			// A scan starts each time the view model is activated.
			this.WhenActivated(d => d(RefreshCommand.Execute().Subscribe()));
		}

		private async Task ScanForGates()
		{
			DNS_SERVICE_BROWSE_REQUEST request = new()
			{
				Version = 1u,
				QueryName = "_agisgate._tcp.local",
				pQueryContext = 0,
				Callback = new DNS_SERVICE_BROWSE_REQUEST.DNS_SERVICE_BROWSE_REQUEST_CALLBACK
				{
					pBrowseCallback = NotifyBrowseResult
				}
			};

			// Results arrive on NotifyBrowseResult; the scan simply waits a fixed 5 seconds and
			// then cancels, so gates answering later are missed.
			var result = DnsApi.DnsServiceBrowse(ref request, out var cancelHandle);
			if (result != Win32Error.DNS_REQUEST_PENDING)
			{
				System.Windows.MessageBox.Show(result.ToString(), "Whoops", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
				return;
			}
			await Task.Delay(TimeSpan.FromSeconds(5));

			// Don't really need to analyze this since we won't get any more calls to NotifyBrowseResult
			_ = DnsApi.DnsServiceBrowseCancel(ref cancelHandle);
			// Windows calls the callback until the browse is cancelled, so it must not be collected before.
			GC.KeepAlive(request.Callback.pBrowseCallback);
		}

		/// <summary>
		/// Called by the DNS browse with each result; ownsHandle lets the record list free the
		/// native records once it is released.
		/// </summary>
		private void NotifyBrowseResult(Win32Error Status, nint pQueryContext, nint pDnsRecord)
		{
			using SafeDnsRecordList list = new(pDnsRecord, ownsHandle: true);
			foreach (var record in list)
			{
				// Only A records are used, so a gate reachable only over IPv6 never appears.
				if (record.Data is DnsApi.DNS_A_DATA data)
					_itemsSource.AddOrUpdate(new FoundGate
					{
						Hostname = record.pName,
						IpAddress = data.IpAddress.ToString()
					});
			}

			Kernel32.SetEvent(hEvent: pQueryContext);
		}

		/// <summary>
		/// A struct, so SelectedItem is nullable and HasValue decides whether a gate is chosen.
		/// </summary>
		public struct FoundGate
		{
			public string IpAddress { get; set; }
			public string Hostname { get; set; }
			public override string ToString() => $"{IpAddress} ({Hostname})";
		}
	}
}
