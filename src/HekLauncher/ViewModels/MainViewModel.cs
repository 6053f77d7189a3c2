/*
 * Drives the main screen: it owns a gate finder, opens the selected gate's web page, picks an
 * update zip and pushes it to the gate. Update finds the one folder that holds
 * AutomaticHekControl.exe, uploads everything under it over SFTP into
 * /home/pi/AutomaticHekControl, and then restarts the user service over SSH with the same
 * credentials.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using Microsoft.Win32;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Renci.SshNet;
using Splat;

namespace HekLauncher.ViewModels;

public partial class MainViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger, IActivatableViewModel
{
	public ViewModelActivator Activator { get; }

	public MainViewModel(IScreen hostScreen)
	{
		Activator = new();
		Username = "pi";
		Password = string.Empty;

		HostScreen = hostScreen;
		GateFinder = new();

		// Enabled only while the gate finder has a selected gate.
		OpenControlPageCommand = ReactiveCommand.Create(
			OpenControlPage,
			this
				.WhenAnyValue(x => x.GateFinder.SelectedItem)
				.Select(x => x.HasValue)
		);
		SelectFileCommand = ReactiveCommand.Create(SelectFile);
		// CombineLatest yields the latest pair of flags and All requires both, so updating needs a
		// selected gate and a chosen file.
		UpdateCommand = ReactiveCommand.Create(Update, Observable.CombineLatest(
			this.WhenAnyValue(x => x.GateFinder.SelectedItem).Select(x => x.HasValue),
			this.WhenAnyValue(x => x.SelectedFile).Select(x => x != null)
		).Select(x => x.All(d => d)));

		void OpenControlPage()
		{
			// UseShellExecute lets the shell open the URL in the default browser, aimed at port
			// 5000 of the selected gate's address.
			Process.Start(new ProcessStartInfo($"http://{GateFinder.SelectedItem!.Value.IpAddress}:5000") { UseShellExecute = true });
		}
	}


	public string UrlPathSegment => string.Empty;
	public IScreen HostScreen { get; }

	public GateFinderViewModel GateFinder { get; }
	public ReactiveCommand<Unit, Unit> OpenControlPageCommand { get; private set; }
	public ReactiveCommand<Unit, Unit> SelectFileCommand { get; private set; }
	public ReactiveCommand<Unit, Unit> UpdateCommand { get; private set; }

	[Reactive] public partial string Username { get; set; }
	[Reactive] public partial string Password { get; set; }

	[Reactive] public partial FileInfo? SelectedFile { get; set; }

	private void SelectFile()
	{
		OpenFileDialog openFileDialog = new();
		openFileDialog.Filter = "Zip files (*.zip)|*.zip|All files (*.*)|*.*";
		openFileDialog.FilterIndex = 1;
		openFileDialog.Multiselect = false;

		if (openFileDialog.ShowDialog() == true)
		{
			SelectedFile = new FileInfo(openFileDialog.FileName);
		}
	}

	private void Update()
	{
		try
		{
			using var packageZip = ZipFile.OpenRead(SelectedFile.FullName);

			// Find the root folder of the update package
			string packageFolderRoot = string.Empty;
			bool foundRoot = false;
			foreach (var entry in packageZip.Entries)
			{
				if (entry.Name == "AutomaticHekControl.exe")
				{
					if (foundRoot) throw new Exception("This zip file contains multiple copies of the controll software");
					// The root is the path before the executable's name: for an entry
					// pkg/AutomaticHekControl.exe, IndexOf finds the name at 4, which gives pkg/;
					// at the zip's top level the root is empty.
					packageFolderRoot = entry.FullName.Substring(0, entry.FullName.IndexOf(entry.Name));
					foundRoot = true;
				}
			}
			if (!foundRoot) throw new Exception("This zip file contains no copies of the controll software");

			this.Log().Info("Update package root folder = {0}", packageFolderRoot);

			// Unpack the new files onto the Raspberry Pi
			using (var sftpClient = new SftpClient(GateFinder.SelectedItem!.Value.IpAddress, this.Username, this.Password))
			{
				sftpClient.Connect();
				sftpClient.ChangeDirectory("/home/pi");
				if (!sftpClient.Exists("AutomaticHekControl"))
				{
					this.Log().Info("Creating folder \"~\\AutomaticHekControl\"");
					sftpClient.CreateDirectory("AutomaticHekControl");
				}
				sftpClient.ChangeDirectory("AutomaticHekControl");

				foreach (var entry in packageZip.Entries)
				{
					// Only entries under the root are copied, so pkg/lib/a.dll becomes lib/a.dll
					// in the remote folder; an empty root matches every entry.
					if (entry.FullName.StartsWith(packageFolderRoot))
					{
						string relativePath = entry.FullName.Substring(packageFolderRoot.Length);
						// The root's own directory entry maps to an empty relative path, which is
						// the remote folder itself.
						if (entry.FullName == packageFolderRoot) continue; // We are at the package root dir, skip
						// Zip directory entries end with a slash and are created only when
						// missing, so a repeated update leaves existing folders in place.
						if (entry.FullName.EndsWith("/")) // Create directory 
						{
							if (!sftpClient.Exists(relativePath))
							{
								this.Log().Info("Creating folder {0}", relativePath);
								sftpClient.CreateDirectory(relativePath);
							}
						}
						else // Copy file
						{
							this.Log().Info("Copying {0} to {1}", entry.FullName, relativePath);
							using var entryStream = entry.Open();
							sftpClient.UploadFile(entryStream, relativePath);
						}
					}
				}
			}

			// Reload the software
			using (SshClient sshClient = new(GateFinder.SelectedItem!.Value.IpAddress, this.Username, this.Password))
			{
				sshClient.Connect();
				this.Log().Info("Restarting AutomaticHekControl.service");
				var restartCommand = sshClient.CreateCommand("systemctl --user restart AutomaticHekControl.service");
				restartCommand.Execute();
				// A non-zero exit status turns the command's error text into an exception, which
				// the catch below reports.
				if (restartCommand.ExitStatus != 0) throw new Exception(restartCommand.Error);
			}

			this.Log().Info("Update is done");
			MessageBox.Show("Update is done", "Done", MessageBoxButton.OK, MessageBoxImage.Information);
		}
		catch (Exception ex)
		{
			// Any failure ends the update and shows the full exception; uploads already done stay
			// in place.
			MessageBox.Show(ex.ToString(), "Whoops", MessageBoxButton.OK, MessageBoxImage.Error);
		}
	}
}
