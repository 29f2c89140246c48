/*
 * Application settings stored as appSettings key/value pairs in a config file at a given path. A
 * new instance starts as a copy of Default. Load then overwrites every public instance property
 * from the file by reflection and falls back to Default for absent keys. Save writes each property
 * back as text. The copy constructor lets a dialog edit a separate instance.
 */
using Talrenix.CUP;
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace ASX_Programming_Utility
{
	using Models;

	public class Settings
	{
		private readonly string path;

		/// <summary>
		/// Fallback values; its path stays null, so it only supplies values.
		/// </summary>
		public static readonly Settings Default = new Settings()
		{
			ProductionMode = true,
			AllowRS232 = false,
			UpgradeFilePath = @"\\fileserver.example\Departments\Manufacturing\ME\CNFIGKIT\32-0659-063",
			LogPath = @"\\fileserver.example\Departments\Manufacturing\Production\Test Results - QC\ASX Programming Utility",
		};

		/// <summary>
		/// Reopened on each access, so Load and Save each see the file as it is at that moment.
		/// </summary>
		private System.Configuration.Configuration Configuration => ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None);

		public bool ProductionMode { get; set; }
		public string UpgradeFilePath { get; set; }
		public string LogPath { get; set; }
		public bool AllowRS232 { get; set; }

		private Settings() => path = null;
		/// <summary>
		/// Takes every value from Default first, then binds the file path.
		/// </summary>
		public Settings(string path) : this(Default) => this.path = path;
		public Settings(Settings s)
		{
			path = s.path;
			ProductionMode = s.ProductionMode;
			UpgradeFilePath = s.UpgradeFilePath;
			LogPath = s.LogPath;
			AllowRS232 = s.AllowRS232;
		}

		public void Load()
		{
			var config = Configuration;
			// Any new public property must be string, bool, int or double, or Load throws for it
			// and the catch below skips it.
			foreach (var p in typeof(Settings).GetProperties(BindingFlags.Public | BindingFlags.Instance))
				try
				{
					// A key absent from the file yields null, which restores the Default value.
					var value = config.AppSettings.Settings[p.Name]?.Value;
					if (value != null)
					{
						if (p.PropertyType == typeof(string))
							p.SetValue(this, value);
						else if (p.PropertyType == typeof(bool))
							p.SetValue(this, bool.Parse(value));
						else if (p.PropertyType == typeof(int))
							p.SetValue(this, int.Parse(value));
						else if (p.PropertyType == typeof(double))
							p.SetValue(this, double.Parse(value));
						else
							throw new NotImplementedException(p.PropertyType.Name);
					}
					else
						p.SetValue(this, p.GetValue(Default));
				}
				catch { System.Diagnostics.Debug.WriteLine("error loading setting: {0}", p.Name); }
		}

		public void Save()
		{
			var config = Configuration;
			foreach (var p in typeof(Settings).GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				var key = p.Name;
				// Bools become "True" or "False", which bool.Parse in Load reads back.
				var value = p.GetValue(this).ToString();
				// Adds the key on first save, otherwise overwrites its existing value.
				if (!config.AppSettings.Settings.AllKeys.Contains(key))
					config.AppSettings.Settings.Add(key, value);
				else
					config.AppSettings.Settings[key].Value = value;
			}
			config.Save();
		}
	}
}
