namespace VALTABEX.Interface.Project.Data.Services
{
    public interface IRemoteServices : IDataCollection<IRemoteService>
    {
        // Method to invoke a remote method; called by the ServiceControl dealing with the effects at the service (DataModifier) level
        event RemoteServicesEvent OnInvokeMethodRequest;
        IRemoteService InvokeMethodRequest(IRemoteService ServiceData, string ClientID);
        /// <summary>
        /// Each call has an overload without ClientID. Request and response are separate calls,
        /// each with its own event, and both return an IRemoteService that carries Result.
        /// </summary>
        IRemoteService InvokeMethodRequest(IRemoteService ServiceData);
        // Method to feedback the service result; called by the ServiceControl to advertise the status change (DataModifier) to the service consumers
        event RemoteServicesEvent OnInvokeMethodResponse;
        IRemoteService InvokeMethodResponse(IRemoteService ServiceData, string ClientID);
        IRemoteService InvokeMethodResponse(IRemoteService ServiceData);
    }
}
