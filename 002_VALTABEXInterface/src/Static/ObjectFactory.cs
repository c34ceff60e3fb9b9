using System;
using System.Collections.Generic;

namespace VALTABEX.Interface.Static
{
	/// <summary>
	/// Creates the class that implements an interface, found by its type name in the assemblies
	/// beside the program. A generic interface maps to a generic class with the same arguments.
	/// </summary>
	public static class ObjectFactory
	{
		private static readonly Dictionary<string, string> _Implementations = new Dictionary<string, string>
		{
			{ "VALTABEX.Interface.Internal.Communication.IServiceStub", "VALTABEX.Internal.Communication.ServiceStub, VALTABEX.Internal.Communication" },
			{ "VALTABEX.Interface.Internal.Communication.IServiceProxy", "VALTABEX.Internal.Communication.ServiceProxy, VALTABEX.Internal.Communication" },
			{ "VALTABEX.Interface.Internal.Communication.IWebServer", "VALTABEX.Internal.Communication.WebServer, VALTABEX.Internal.Communication" },
		};

		public static T CreateInstance<T>()
		{
			Type Interface = typeof(T);
			string Name = Interface.IsGenericType ? Interface.GetGenericTypeDefinition().FullName : Interface.FullName;
			string Implementation;
			if (!_Implementations.TryGetValue(Name, out Implementation))
				throw new NotSupportedException("No class implements " + Name + ".");
			Type Class = Type.GetType(Implementation, true);
			if (Interface.IsGenericType)
				Class = Class.MakeGenericType(Interface.GetGenericArguments());
			return (T)Activator.CreateInstance(Class);
		}
	}
}
