/*
 * A small window shows the running assembly's version, reads an update URL from a mapped
 * configuration file and hands it to AutoUpdater.NET, then closes itself after 30 seconds.
 * InitializeComponent builds the labels, starts the form minimized and wires Load, where the
 * configuration read, the updater setup and the close timer run in that order.
 */
using AutoUpdaterDotNET;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

public sealed class UpdateForm : Form
{
	public UpdateForm()
	{
		this.InitializeComponent();
	}

	private void UpdateForm_Load(object sender, EventArgs e)
	{
		System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
		{
			ExeConfigFilename = StringResolver.GetString(-1557901970)
		}, ConfigurationUserLevel.None);
		// The null-conditional gives a null URL when the key is absent, and that value is passed
		// to AutoUpdater.Start unchanged.
		this.updateUrl = configuration.AppSettings.Settings[StringResolver.GetString(-1557902008)]?.Value;
		this.versionLabel.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
		// Hides the skip option and fixes the remind-later delay at two days instead of letting
		// the user choose.
		AutoUpdater.ShowSkipButton = false;
		AutoUpdater.LetUserSelectRemindLater = false;
		AutoUpdater.RemindLaterTimeSpan = RemindLaterFormat.Days;
		AutoUpdater.RemindLaterAt = 2;
		AutoUpdater.Start(this.updateUrl, null);
		this.versionLabel.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
		// Adding the timer to components lets Dispose release it along with the form.
		this.closeTimer = new Timer(this.components);
		this.closeTimer.Interval = 30000;
		this.closeTimer.Tick += this.CloseTimer_Tick;
		this.closeTimer.Start();
	}

	private void CloseTimer_Tick(object sender, EventArgs e)
	{
		this.closeTimer.Stop();
		this.Close();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.components = new Container();
		ComponentResourceManager resources = new ComponentResourceManager(typeof(UpdateForm));
		this.titleLabel = new Label();
		this.versionLabel = new Label();
		base.SuspendLayout();
		this.titleLabel.AutoSize = true;
		this.titleLabel.Font = new Font(StringResolver.GetString(-1557901985), 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
		this.titleLabel.Location = new Point(31, 47);
		this.titleLabel.Name = StringResolver.GetString(-1557902022);
		this.titleLabel.Size = new Size(267, 37);
		this.titleLabel.TabIndex = 0;
		this.titleLabel.Text = StringResolver.GetString(-1557902025);
		this.versionLabel.AutoSize = true;
		this.versionLabel.Font = new Font(StringResolver.GetString(-1557901985), 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
		this.versionLabel.ForeColor = Color.FromArgb(0, 192, 0);
		this.versionLabel.Location = new Point(316, 47);
		this.versionLabel.Name = StringResolver.GetString(-1557902050);
		this.versionLabel.Size = new Size(27, 37);
		this.versionLabel.TabIndex = 0;
		this.versionLabel.Text = StringResolver.GetString(-1557901842);
		base.AutoScaleDimensions = new SizeF(12f, 25f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new Size(582, 129);
		base.Controls.Add(this.versionLabel);
		base.Controls.Add(this.titleLabel);
		base.Icon = (Icon)resources.GetObject(StringResolver.GetString(-1557901850));
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = StringResolver.GetString(-1557901833);
		this.Text = StringResolver.GetString(-1557901863);
		base.WindowState = FormWindowState.Minimized;
		base.Load += this.UpdateForm_Load;
		base.ResumeLayout(false);
		base.PerformLayout();
	}

	private Timer closeTimer;

	private IContainer components;

	private Label titleLabel;

	private Label versionLabel;

	private string updateUrl = string.Empty;
}
