using System;
using System.IO;
using System.Security.Permissions;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

#if NETCOREAPP
using Microsoft.Extensions.Configuration;
#else
using System.Configuration;
#endif

namespace ComponentSpace.SAML2.Configuration
{
	/// <summary>
	/// Configuration changed event arguments.
	/// </summary>
	internal class ConfigurationChangedEventArgs : EventArgs
	{
		private string fileName;

		/// <summary>
		/// Constructs configuration change event arguments.
		/// </summary>
		/// <param name="fileName">The file name.</param>
		internal ConfigurationChangedEventArgs(string fileName)
		{
			this.fileName = fileName;
		}

		/// <summary>
		/// The file name.
		/// </summary>
		public string FileName
		{
			get{return fileName;}
		}
	}

	#region ConfigurationChangeMonitor class

	/// <summary>
	/// Monitors the SAML configuration file for changes and notifies interested listeners.
	/// </summary>
	internal class ConfigurationChangeMonitor : IDisposable
	{
		private static class AppSettings
		{
			public const string restartOnConfigurationChange = "restartOnConfigurationChange";
		}

		private FileSystemWatcher fileSystemWatcher;

		/// <summary>
		/// Occurs when the configuration file has changed.
		/// </summary>
		public event ConfigurationChangedEventHandler ConfigurationChanged;

		private void OnChanged(object source, FileSystemEventArgs e)
		{
			if (ConfigurationChanged != null)
			{
				ConfigurationChanged(this, new ConfigurationChangedEventArgs(e.FullPath));
			}
		}

		private void OnRenamed(object source, RenamedEventArgs e)
		{
			if (ConfigurationChanged != null)
			{
				ConfigurationChanged(this, new ConfigurationChangedEventArgs(e.FullPath));
			}
		}

		/// <summary>
		/// Creates a configuration change monitor.
		/// </summary>
		/// <param name="directoryName">The directory to monitor.</param>
		/// <returns>A configuration change monitor.</returns>
		public static ConfigurationChangeMonitor Create(string directoryName)
		{
			ConfigurationChangeMonitor result = null;

			try
			{
				result = new ConfigurationChangeMonitor(directoryName);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				Diagnostics.Verbose(exception);
				Diagnostics.Verbose("The configuration file change monitor couldn't be set up.");
			}
			
			return result;
		}

		/// <summary>
		/// Constructs a configuration change monitor.
		/// </summary>
		/// <param name="directoryName">The directory to monitor.</param>
		public ConfigurationChangeMonitor(string directoryName)
		{
			fileSystemWatcher = new FileSystemWatcher(directoryName);

			fileSystemWatcher.Changed += new FileSystemEventHandler(OnChanged);
			fileSystemWatcher.Created += new FileSystemEventHandler(OnChanged);
			fileSystemWatcher.Renamed += new RenamedEventHandler(OnRenamed);
		}

		/// <summary>
		/// Starts monitoring for changes to the configuration file.
		/// </summary>
		public void Start()
		{
			Diagnostics.Verbose("SAML configuration changes in the directory {0} are being monitored.", fileSystemWatcher.Path);
			fileSystemWatcher.EnableRaisingEvents = true;
		}

		/// <summary>
		/// Stops monitoring for changes to the configuration file.
		/// </summary>
		public void Stop()
		{
			Diagnostics.Verbose("SAML configuration changes in the directory {0} are no longer being monitored.", fileSystemWatcher.Path);
			fileSystemWatcher.EnableRaisingEvents = false;
		}
		
		/// <summary>
		/// Releases the resources.
		/// </summary>
		public void Dispose()
		{
			if (fileSystemWatcher != null)
			{
				fileSystemWatcher.Dispose();
			}
		}
	}
#endregion
}
