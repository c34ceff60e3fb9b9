/*
 * Declares combinable request flags and the callback a view such as UserSettings sends them
 * through, plus the serializable location and credentials of one server.
 */
using System;

namespace GaldaVio {

	[Flags]
	public enum ManageViewFlags {
		mvfConfigChanged = 1,
		mvfShowContextMenu = 2,
		mvfHistoryBack = 4,
		mvfLearnExternalVisibility = 8,
		mvfDisplayAlarmsInfo = 16
	}

	public delegate void ManageViewHandler(ManageViewFlags Flags, object State);

	[Serializable]
	public class ServerConfig {
		public string ServerLocation = String.Empty;
		public string UserName = String.Empty;
		public string UserPassword = String.Empty;
	}
}
