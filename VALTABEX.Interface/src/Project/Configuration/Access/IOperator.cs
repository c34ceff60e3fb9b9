/*
 * Describes an operator account as a configuration item: login, access mappings, profiles and
 * level, applet lists, time and date windows held as doubles, and session state such as remote IP
 * and login time.
 */
using System.Security.Cryptography;

namespace VALTABEX.Interface.Project.Configuration.Access
{
    /// <summary>
    /// Defines an interface to handle  configuration items
    /// </summary>
    public interface IOperator : IConfigurationBase
    {
        string Login { get; set; }
        /// <summary>
        /// Write-only through this interface, so the stored value can be checked only through
        /// ValidatePassword.
        /// </summary>
        string Password { set; }
        IAccessMapping[] AccessMappings { get; set; }
        string[] Profiles { get; set; }
        int OperationLevel { get; set; }
        int FailedPasswordValidations { get; }
        string HashPad { get; set; }
        string[] Contact { get; set; }
        string[] MiniApplet { get; set; }
        string[] MaxiApplet { get; set; }
        int Length { get; set; }
        string StartVI { get; set; }
        double Time { get; set; }
        double TimeTo { get; set; }
        double Date { get; set; }
        double DateTo { get; set; }
        string RemoteIP { get; set; }
        double Timeout { get; set; }
        double LoginTime { get; set; }
        bool LoggedIn { get; set; }

        bool ValidatePassword(string Password);
    }
}
