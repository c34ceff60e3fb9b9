namespace GaldaVio.Properties {

	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

		private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

		public static Settings Default {
			get { return defaultInstance; }
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("")]
		public string ServerConfiguration {
			get { return ((string)(this["ServerConfiguration"])); }
			set { this["ServerConfiguration"] = value; }
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("-1")]
		public int WindowPositionLeft {
			get { return ((int)(this["WindowPositionLeft"])); }
			set { this["WindowPositionLeft"] = value; }
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("-1")]
		public int WindowPositionTop {
			get { return ((int)(this["WindowPositionTop"])); }
			set { this["WindowPositionTop"] = value; }
		}
	}
}
