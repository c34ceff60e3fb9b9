/*
 * A process-wide, string-keyed map of ISessionContainer objects held as shared mutable static
 * state.
 */
using System.Collections.Generic;

namespace VALTABEX.Interface.Internal.Communication
{
	public static class SessionCatalog
	{
		public static Dictionary<string, ISessionContainer> Sessions = new Dictionary<string, ISessionContainer>();
	}
}
