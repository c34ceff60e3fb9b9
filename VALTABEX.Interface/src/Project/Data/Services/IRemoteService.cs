namespace VALTABEX.Interface.Project.Data.Services
{
    public interface IRemoteService : IDataBase
    {
        string CallerLocation { get; set; } // indentifies the service caller(e.g.the device location)
        string CallerID { get; set; } // indentifies a particular service caller (e.g. user ID)
        string MethodName { get; set; } // indentifies a particular service method
        /// <summary>
        /// Parameters and Result are untyped objects, so the caller and the handler must agree on
        /// their order and types for each MethodName.
        /// </summary>
        object[] Parameters { get; set; }
        object Result { get; set; }
    }
}
