/*
 * Holds localized update and network texts as bindable string properties, filled by
 * LanguageFactory.FillInstance with this type and Prefix. Each property carries an English
 * DefaultValue and, mostly, a German attribute. One shared instance is created lazily and refilled
 * when G raises CurrentLanguageChanged, so views bound to it show the new texts. Each refill raises
 * PropertyChanged for every public instance property.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using AbSettings;

namespace AbApi
{
	public class LanguageStrings : INotifyPropertyChanged
	{
		public const string Prefix = "AbCore.AbApi.";
		
		private static LanguageStrings _instance;
		public static LanguageStrings Instance
		{
			get
			{
				// The first get builds the instance and subscribes to language changes. Later gets
				// return the cached object, so the subscription is made only on that first get.
				if (_instance == null)
				{
					ResetInstance();
					G.CurrentLanguageChanged += delegate { ResetInstance(); };
				}
				return _instance;
			}
			set
			{
				// Assigning an instance replaces the shared one and announces all its properties,
				// but does not subscribe to language changes.
				_instance = value;
				_instance.NotifyAllPropertyChanged();
			}
		}

		public static void ResetInstance()
		{
			_instance = _instance ?? new LanguageStrings(); // property does not work for eventual subclasses
			LanguageFactory.FillInstance(typeof(LanguageStrings), _instance, Prefix);
			_instance.NotifyAllPropertyChanged();
		}

		[DefaultValue("A critical error in the software requires an update. Do you want to update now?")]
		[German("Ein kritischer Fehler in dem Programm erfordert ein Update. Möchten Sie jetzt updaten?")]
		public string HardUpdate { get; set; }

		[DefaultValue("Do you want to ignore this update message in the future?")]
		[German("Wollen Sie diese Update-Nachricht in Zukunft ignorieren?")]
		public string HardUpdateIgnore { get; set; }

		[DefaultValue("Ensure that this program can access the internet, then click here to try again.")]
		[German("Bitte stellen Sie sicher, dass dieses Programm das Internet erreichen kann, klicken Sie dann auf 'Nochmal versuchen'")]
		public string EnsureInternetWorksThenTryAgain { get; set; }

		/// <summary>
		/// This text has no German attribute, unlike the others.
		/// </summary>
		[DefaultValue("Ignore this type of notification")]
		public string IgnoreThisTypeOfNotification { get; set; }

		[DefaultValue("New Version")]
		[German("Neue Version")]
		public string NeueVersion { get; set; }

		[German("Jetzt das Programm beenden und das Update herunterladen und installieren")]
		[DefaultValue("Close the program, download the update and install it")]
		public string InstallButtonTooltip { get; set; }

		[German("Update installieren")]
		[DefaultValue("Install")]
		public string InstallUpdate { get; set; }

		/// <summary>
		/// {0} is a format placeholder for the version to ignore.
		/// </summary>
		[DefaultValue("Ignore version {0} when automatically looking for updates")]
		[German("Version {0} ignorieren, wenn automatisch nach Updates gesucht wird")]
		public string IgnoreVersionXwhenLookingForAutoUpdates { get; set; }

		[DefaultValue("Please confirm")]
		[German("Bitte bestätigen Sie")]
		public string ConfirmAction { get; set; }

		[German("Browser öffnen, um die Datei aus dem Login-Bereich herunterzuladen")]
		[DefaultValue("Open a browser to download the file from login area")]
		public string DownloadFromLoginAreaTooltip { get; set; }

		[German("Zum Login-Bereich")]
		[DefaultValue("Go to web-login")]
		public string GoToWebLoginArea { get; set; }

		[DefaultValue("Language files were updated!")]
		[German("Die Sprachdateien wurde aktualisiert!")]
		public string LanguageFileUpdated { get; set; }

		[German("Problem beim Zugriff auf das Internet. Vielleicht ein Firewall-Problem?")]
		[DefaultValue("Problem accessing the internet - did you prevent access to the internet with a firewall?")]
		public string NetworkIssueText { get; set; }

		#region  INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged;

		void NotifyPropertyChanged(String info)
		{
			// When nothing is subscribed, no event is raised.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
		}

		void NotifyAllPropertyChanged()
		{
			foreach (var s in m_properties)
			{
				NotifyPropertyChanged(s);
			}
		}

		/// <summary>
		/// Built by reflection when each instance is created. It holds the names of all public
		/// instance properties of LanguageStrings, the list that NotifyAllPropertyChanged
		/// announces.
		/// </summary>
		public string[] m_properties = typeof(LanguageStrings).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).Select(item => item.Name).ToArray();
		#endregion
		public LanguageStrings()
		{
			// Every construction replaces the shared instance, including constructions made
			// outside ResetInstance.
			_instance = this; // to trigger corret fallback on current language
			LanguageFactory.FillInstance(typeof(LanguageStrings),this,Prefix);
		}
	}
}
