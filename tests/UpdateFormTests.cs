using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

// One class, so that the tests that write the settings file never run in parallel.
public class UpdateFormTests
{
	// The settings file and its key are named by the ids that StringResolver gives back as text.
	private const string SettingsFile = "-1557901970";

	[Fact]
	public void ShownWindowShowsTheVersionOfItsAssembly()
	{
		Assert.Equal(typeof(UpdateForm).Assembly.GetName().Version.ToString(), UpdateFormTests.Show(true));
	}

	[Fact]
	public void WindowLeftAloneClosesItselfAfterThirtySeconds()
	{
		Stopwatch watch = Stopwatch.StartNew();
		UpdateFormTests.Show(false);
		Assert.InRange(watch.Elapsed.TotalSeconds, 25, 45);
	}

	[Fact]
	public void WindowRequestsTheFeedAtTheConfiguredAddress()
	{
		Assert.Equal("/update.xml", UpdateFormTests.FeedRequest(true));
	}

	[Fact]
	public void WindowWithoutSettingsFileMakesNoRequest()
	{
		Assert.Null(UpdateFormTests.FeedRequest(false));
	}

	// Shows a new UpdateForm as Program does, on a thread of its own, and gives back the version label's
	// text, read once the form has loaded. closeOnLoad closes it then; else it is left to close itself.
	private static string Show(bool closeOnLoad)
	{
		string version = null;
		Exception error = null;
		Thread thread = new Thread(() =>
		{
			try
			{
				Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
				UpdateForm form = new UpdateForm();
				form.Load += (sender, e) =>
				{
					version = form.Controls[0].Text;
					if (closeOnLoad)
					{
						form.BeginInvoke(new Action(form.Close));
					}
				};
				Application.Run(form);
			}
			catch (Exception e)
			{
				error = e;
			}
		});
		thread.SetApartmentState(ApartmentState.STA);
		thread.Start();
		Assert.True(thread.Join(TimeSpan.FromSeconds(60)));
		Assert.Null(error);
		return version;
	}

	// Shows the window with or without a settings file that points at this test's own feed, and gives
	// back the path of the request that came, or null when none came.
	private static string FeedRequest(bool withSettings)
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(address);
		listener.Start();
		try
		{
			File.Delete(UpdateFormTests.SettingsFile);
			if (withSettings)
			{
				File.WriteAllText(UpdateFormTests.SettingsFile, "<configuration><appSettings><add key=\"-1557902008\" value=\"" + address + "update.xml\" /></appSettings></configuration>");
			}
			Task<HttpListenerContext> request = listener.GetContextAsync();
			Assert.Equal(typeof(UpdateForm).Assembly.GetName().Version.ToString(), UpdateFormTests.Show(true));
			if (!request.Wait(TimeSpan.FromSeconds(10)))
			{
				return null;
			}
			// A version lower than any, so that no prompt opens.
			using (StreamWriter writer = new StreamWriter(request.Result.Response.OutputStream))
			{
				writer.Write("<item><version>0.0</version><url>" + address + "setup.exe</url></item>");
			}
			return request.Result.Request.Url.AbsolutePath;
		}
		finally
		{
			File.Delete(UpdateFormTests.SettingsFile);
			listener.Close();
		}
	}
}
