namespace ElriVan.Properties
{
	[global::System.Runtime.CompilerServices.CompilerGenerated]
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
	internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
	{
		public Settings()
		{
		}

		public static Settings GetDefault()
		{
			return ElriVan.Properties.Settings.defaultInstance;
		}

		private static Settings defaultInstance = (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());
	}
}
