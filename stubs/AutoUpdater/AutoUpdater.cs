// Stand-in for the AutoUpdater.NET package, which no registry here serves: only what UpdateForm
// uses. It reads a feed <item><version>…</version><url>…</url></item> and offers a newer version.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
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
			// The check and its prompt run off the window's thread, so they neither block the window nor keep
			// it open: when it closes, the program ends and the prompt with it.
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
					AutoUpdater.Offer(program.Version, version, (string)item.Element("url"), remindFile);
				}
			});
		}

		private static void Offer(Version current, Version version, string url, string remindFile)
		{
			int answer = AutoUpdater.Ask("Version " + version + " is available; this is " + current + ". Update now, or be reminded in " + AutoUpdater.RemindLaterAt + " " + AutoUpdater.RemindLaterTimeSpan + "?", "Now", "Later");
			if (answer == 1)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(remindFile));
				File.WriteAllText(remindFile, DateTime.UtcNow.AddMinutes(AutoUpdater.RemindLaterAt * (int)AutoUpdater.RemindLaterTimeSpan).ToString("o"));
			}
			if (answer != 0)
			{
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
				AutoUpdater.Ask("The update cannot be started: " + e.Message, "OK");
				return;
			}
			Environment.Exit(0);
		}

		// Shows text with a button a choice and gives back the index of the one clicked, -1 if none. The
		// prompt is not modal, as a message box would be: that would keep the window from closing itself.
		private static int Ask(string text, params string[] choices)
		{
			int answer = -1;
			Form prompt = new Form { Text = "Update", ClientSize = new Size(440, 100), StartPosition = FormStartPosition.CenterScreen };
			prompt.Controls.Add(new Label { Text = text, Bounds = new Rectangle(10, 10, 420, 45) });
			for (int i = 0; i < choices.Length; i++)
			{
				int choice = i;
				Button button = new Button { Text = choices[i], Bounds = new Rectangle(10 + 90 * i, 65, 80, 25) };
				button.Click += (sender, e) =>
				{
					answer = choice;
					prompt.Close();
				};
				prompt.Controls.Add(button);
			}
			Application.Run(prompt);
			return answer;
		}
	}
}
