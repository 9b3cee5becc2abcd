// Stand-in for the AutoUpdater.NET package, which no registry here serves: only what UpdateForm
// uses. It reads a feed <item><version>…</version><url>…</url></item> and offers a newer version.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
	public enum RemindLaterFormat
	{
		// Each value is its unit's length in minutes.
		Days = 1440
	}

	public static class AutoUpdater
	{
		// The prompt has no skip choice and no choice of interval; neither is offered while these are false.
		public static bool ShowSkipButton { get; set; }

		public static bool LetUserSelectRemindLater { get; set; }

		public static RemindLaterFormat RemindLaterTimeSpan { get; set; }

		public static int RemindLaterAt { get; set; }

		public static void Start(string appCast, Assembly myAssembly)
		{
			if (string.IsNullOrEmpty(appCast))
			{
				return;
			}
			// A test host may have no entry assembly: the feed is still read, but nothing is offered.
			AssemblyName program = (myAssembly ?? Assembly.GetEntryAssembly())?.GetName();
			string remindFile = program == null ? null : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AutoUpdater", program.Name + ".remind");
			if (File.Exists(remindFile) && DateTime.Parse(File.ReadAllText(remindFile), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) > DateTime.UtcNow)
			{
				return;
			}
			SynchronizationContext context = SynchronizationContext.Current;
			Task.Run(() =>
			{
				XElement item;
				Version version;
				try
				{
					using (WebClient client = new WebClient())
					{
						item = XElement.Parse(client.DownloadString(appCast));
					}
					version = new Version((string)item.Element("version"));
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("AutoUpdater: cannot read " + appCast + ": " + e.Message);
					return;
				}
				if (program != null && version > program.Version)
				{
					context.Post(state => AutoUpdater.Offer(program.Version, version, (string)item.Element("url"), remindFile), null);
				}
			});
		}

		private static void Offer(Version current, Version version, string url, string remindFile)
		{
			string question = "Version " + version + " is available; this is " + current + ". Update now?\nNo: remind me in " + AutoUpdater.RemindLaterAt + " " + AutoUpdater.RemindLaterTimeSpan + ".";
			if (MessageBox.Show(question, "Update", MessageBoxButtons.YesNo) != DialogResult.Yes)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(remindFile));
				File.WriteAllText(remindFile, DateTime.UtcNow.AddMinutes(AutoUpdater.RemindLaterAt * (int)AutoUpdater.RemindLaterTimeSpan).ToString("o"));
				return;
			}
			string installer = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(url).LocalPath));
			try
			{
				using (WebClient client = new WebClient())
				{
					client.DownloadFile(url, installer);
				}
				Process.Start(installer);
			}
			catch (Exception e)
			{
				MessageBox.Show("The update cannot be started: " + e.Message, "Update");
				return;
			}
			Environment.Exit(0);
		}
	}
}
