/*
 * Declares a session record that holds a login, an operation level, a DateTime timeout and a
 * read-only list of locations.
 */
using System;
using System.Collections.Generic;

namespace VALTABEX.Interface.Internal.Communication
{
	public interface ISessionContainer : ICommunicationCore
	{
		#region ISessionContainer properties

		string Login { get; set; }
		int OperationLevel { get; set; }
		DateTime Timeout { get; set; }

        List<string> Locations { get; }

		#endregion
	}
}
