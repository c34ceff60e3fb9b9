using System;
using System.Runtime.Serialization;
using VALTABEX.Interface;
using VALTABEX.Interface.Static;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Data;
using VALTABEX.Interface.Project.Data.Services;

namespace VALTABEX.Project.Data.Services
{
	/// <summary>
	/// Defines a set of remote service clients.
	/// </summary>
	[Serializable()]
	public class RemoteServices : DataCollection<VALTABEX.Interface.Project.Data.Services.IRemoteService>, VALTABEX.Interface.Project.Data.Services.IRemoteServices
	{
		#region event-related objects
		/// <summary>
		/// Occurs when a remote method invocation is sent to a server method provider.
		/// </summary>
		public event RemoteServicesEvent OnInvokeMethodRequest;

		/// <summary>
		/// Raises an event on remote method invocation request.
		/// </summary>
		public void RaiseOnInvokeMethodRequest(VALTABEX.Interface.Project.Data.Services.IRemoteService ServiceData)
		{
			// Copying the delegate to a local first keeps the last handler from unsubscribing
			// between the null check and the call.
			RemoteServicesEvent Event = OnInvokeMethodRequest;
			if (Event != null) Event(this, new RemoteServicesEventArgs(ServiceData));
		}

		/// <summary>
		/// Occurs when a remote method invokation result is sent to a service client caller.
		/// </summary>
		public event RemoteServicesEvent OnInvokeMethodResponse;

		/// <summary>
		/// Raises an event on remote response event.
		/// </summary>
		public void RaiseOnInvokeMethodResponse(VALTABEX.Interface.Project.Data.Services.IRemoteService ServiceData)
		{
			RemoteServicesEvent Event = OnInvokeMethodResponse;
			if (Event != null) Event(this, new RemoteServicesEventArgs(ServiceData));
		}
		#endregion

		#region constructors
		/// <summary>
		/// Initializes a new instance of the RemoteServices class.
		/// </summary>
		public RemoteServices()
			: base()
		{
			_MulticastAddress = "225.5.5.18:80";
			SerializeItems = false;
		}

		/// <summary>
		/// Initializes a new instance of the RemoteServices class.
		/// </summary>
		internal RemoteServices(SerializationInfo FieldData, StreamingContext Context)
			: base(FieldData, Context, false)
		{
			try
			{
			}
			catch (Exception E)
			{ 
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName
					+ ", .NET exception raised: " + E.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}
		#endregion
		#region custom serialization
		/// <summary>
		/// Populates a SerializationInfo with the data needed to serialize the target object. Target object must be serializable.
		/// </summary>
		public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
        }
		#endregion
		#region IRemoteServices members
		/// <summary>
		/// Remotely invokes a method from a communications server.
		/// </summary>
		public VALTABEX.Interface.Project.Data.Services.IRemoteService InvokeMethodRequest(VALTABEX.Interface.Project.Data.Services.IRemoteService ServiceData,
			string ClientID)
		{

			if (ServiceData == null)
			{
				_LastException = new Exception("The InvokeMethodRequest method call contained invalid parameters: ServiceData null reference.");
			}
			else if (ClientID == "")
			{
				_LastException = new Exception("The InvokeMethodRequest method call contained invalid parameters: ClientID must not be empty.");
			}

			try
			{
				// Without a proxy the request is handled in this process by raising
				// OnInvokeMethodRequest. With a proxy, the method name and both arguments are
				// forwarded so the server runs this same method on its side.
				if (_ServiceProxy == null)
				{
					// local call
					RaiseOnInvokeMethodRequest(ServiceData);
				}
				else
				{
					// remote call
					_ServiceProxy.ForwardFunctionCall("InvokeMethodRequest", new object[] { ServiceData, ClientID });
				}
			}
			catch (Exception E) { _LastException = E; }

			// The same ServiceData instance is always returned, whatever happened. Callers detect
			// failure through the last error, since exceptions from handlers or the proxy are
			// caught and stored there rather than thrown.
			return ServiceData;
		}

		/// <summary>
		/// Remotely invokes a method from a communications server.
		/// </summary>
		public VALTABEX.Interface.Project.Data.Services.IRemoteService InvokeMethodRequest(VALTABEX.Interface.Project.Data.Services.IRemoteService ServiceData)
		{
			// The collection's own _ID stands in as the client ID when none is given.
			return InvokeMethodRequest(ServiceData, _ID);
		}

		/// <summary>
		/// Remotely responses method invocation from a communications server.
		/// </summary>
		public VALTABEX.Interface.Project.Data.Services.IRemoteService InvokeMethodResponse(VALTABEX.Interface.Project.Data.Services.IRemoteService ServiceData,
			string ClientID)
		{

			if (ServiceData == null)
			{
				_LastException = new Exception("The InvokeMethodResponse method call contained invalid parameters: ServiceData null reference.");
			}
			else if (ClientID == "")
			{
				_LastException = new Exception("The InvokeMethodResponse method call contained invalid parameters: ClientID must not be empty.");
			}

			try
			{
				// With no stub the response is handled in this process by raising
				// OnInvokeMethodResponse. With a stub, the result is broadcast to the calling clients.
				if (_ServiceStub != null)
				{
					// remote response
					_ServiceStub.BroadcastFunctionResult("InvokeMethodResponse", ServiceData);
				}
				else
				{
					// local response
					RaiseOnInvokeMethodResponse(ServiceData);
				}
			}
			catch (Exception E) { _LastException = E; }

			return ServiceData;
		}

		/// <summary>
		/// Remotely responses method invocation from a communications server.
		/// </summary>
		public VALTABEX.Interface.Project.Data.Services.IRemoteService InvokeMethodResponse(VALTABEX.Interface.Project.Data.Services.IRemoteService ServiceData)
		{
			// As with requests, the collection's own _ID is used as the client ID.
			return InvokeMethodResponse(ServiceData, _ID);
		}
		#endregion

	}
}
