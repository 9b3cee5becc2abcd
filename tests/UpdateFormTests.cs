using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class UpdateFormTests
{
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
}
