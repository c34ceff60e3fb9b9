
namespace VALTABEX.Interface.Project.Configuration.Access
{
    /// <summary>
    /// Defines an interface to handle configuration item array 
    /// </summary>
    public interface IOperators : IConfigurationCollection<IOperator>
    {
        event OperatorsEvent OnAddOperator;
        event OperatorsEvent OnDeleteOperator;
        event OperatorsEvent OnEditOperator;
        event OperatorsEvent OnGetOperator;
        event OperatorsEvent OnGetOperators;
        event OperatorsEvent OnReleaseOperator;
        event OperatorsEvent OnUpdateOperator;
        event OperatorsEvent OnClearOperators;
        event OperatorsEvent OnValidateLogin;

        IOperator AddOperator(IOperator NewOperator, string ClientID);
        IOperator AddOperator(IOperator NewOperator);
        IOperator DeleteOperator(string ID, string ClientID);
        IOperator DeleteOperator(string ID);
        /// <summary>
        /// Each operation comes in pairs: the overload without ClientID is the same call with no
        /// client named. Edit locks the operator for the caller until ReleaseOperator or
        /// UpdateOperator frees it.
        /// </summary>
        IOperator EditOperator(string ID, EditOperationType IntendedOperation, string ClientID);
        IOperator EditOperator(string ID, EditOperationType IntendedOperation);
        IOperator EditOperator(string ID, string ClientID);
        IOperator EditOperator(string ID);
        IOperator GetOperator(string ID, string ClientID);
        IOperator GetOperator(string ID);
        IOperator[] GetOperators(string ClientID);
        IOperator[] GetOperators();
        IOperator ReleaseOperator(string ID, string ClientID);
        IOperator ReleaseOperator(string ID);
        IOperator UpdateOperator(IOperator ModifiedOperator, string ClientID);
        IOperator UpdateOperator(IOperator ModifiedOperator);
        /// <summary>
        /// Returns the operators that were removed; ClearanceBehaviour chooses how the clearing is
        /// done.
        /// </summary>
        IOperator[] ClearOperators(ClearanceBehaviourType ClearanceBehaviour, string ClientID);
        IOperator[] ClearOperators(ClearanceBehaviourType ClearanceBehaviour);
        IOperator[] ClearOperators(string ClientID);
        IOperator[] ClearOperators();

        /// <summary>
        /// Returns the matching operator on success rather than a bool, so callers get its access
        /// mappings and profiles from the same lookup.
        /// </summary>
        IOperator ValidateLogin(string Login, string Password, string ClientID);
        IOperator ValidateLogin(string Login, string Password);
        IOperator ValidateLogin(string Login, string Password, bool CaseSensitiveLogin, string ClientID);
        IOperator ValidateLogin(string Login, string Password, bool CaseSensitiveLogin);
        /// <summary>
        /// Unlike ValidateLogin these overloads return only a bool and take no ClientID, so they
        /// raise no client-tagged result.
        /// </summary>
        bool WMValidateLogin(string Login, string Password);
        bool WMValidateLogin(string Login, string Password, bool CaseSensitiveLogin);

        /// <summary>
        /// Validates the given operator against all access specifiers and returns true if required access is granted
        /// </summary>
        /// <typeparam name="T">Configuration Base type to validate against</typeparam>
        /// <param name="Configuration">Configuration class to test against</param>
        /// <param name="OperatorID">ID of the operator to test</param>
        /// <param name="RequiredPermission">Requested level of permissions</param>
        /// <returns>true if operator has the required access rights, false if not</returns>
        bool ValidateAccess<T>(IConfigurationCollection<T> Configuration, string OperatorID, AccessPermissionType RequiredPermission) where T : IConfigurationBase;
    }
}
