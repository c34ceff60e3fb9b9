namespace VALTABEX.Project.Configuration.Properties
{
	/// <summary>
	/// The page templates of the DS web site and of the alarm push page; each marker
	/// &lt;!--Name--&gt; is replaced when a page is built.
	/// </summary>
	internal static class Resources
	{
		private static global::System.Resources.ResourceManager _ResourceManager;

		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (_ResourceManager == null)
					_ResourceManager = new global::System.Resources.ResourceManager("VALTABEX.Project.Configuration.Properties.Resources", typeof(Resources).Assembly);
				return _ResourceManager;
			}
		}

		internal static global::System.Globalization.CultureInfo Culture { get; set; }

		internal static string AjaxDataItem
		{
			get { return ResourceManager.GetString("AjaxDataItem", Culture); }
		}

		internal static string AjaxJsonTemplate
		{
			get { return ResourceManager.GetString("AjaxJsonTemplate", Culture); }
		}

		internal static string AjaxLayoutItem
		{
			get { return ResourceManager.GetString("AjaxLayoutItem", Culture); }
		}

		internal static string AlarmPushTemplate
		{
			get { return ResourceManager.GetString("AlarmPushTemplate", Culture); }
		}

		internal static string CssBb83
		{
			get { return ResourceManager.GetString("CssBb83", Culture); }
		}

		internal static string CssBbNg
		{
			get { return ResourceManager.GetString("CssBbNg", Culture); }
		}

		internal static string CssGeneric
		{
			get { return ResourceManager.GetString("CssGeneric", Culture); }
		}

		internal static string CssIphone
		{
			get { return ResourceManager.GetString("CssIphone", Culture); }
		}

		internal static string DPBoxEdit
		{
			get { return ResourceManager.GetString("DPBoxEdit", Culture); }
		}

		internal static string DPBoxError
		{
			get { return ResourceManager.GetString("DPBoxError", Culture); }
		}

		internal static string DPBoxList
		{
			get { return ResourceManager.GetString("DPBoxList", Culture); }
		}

		internal static string DPBoxLogin
		{
			get { return ResourceManager.GetString("DPBoxLogin", Culture); }
		}

		internal static string DPMaxiApplet
		{
			get { return ResourceManager.GetString("DPMaxiApplet", Culture); }
		}

		internal static string DPPageFunctions
		{
			get { return ResourceManager.GetString("DPPageFunctions", Culture); }
		}

		internal static string DPPageVisu
		{
			get { return ResourceManager.GetString("DPPageVisu", Culture); }
		}

		internal static string DPVisuEdit
		{
			get { return ResourceManager.GetString("DPVisuEdit", Culture); }
		}

		internal static string DPVisuLedSwitch
		{
			get { return ResourceManager.GetString("DPVisuLedSwitch", Culture); }
		}

		internal static string ErrorPageInactiveFunction
		{
			get { return ResourceManager.GetString("ErrorPageInactiveFunction", Culture); }
		}
	}
}
