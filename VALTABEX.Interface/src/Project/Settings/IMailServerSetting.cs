/*
 * Mail server connection settings: host, port, SSL switch, user name, password and sender address,
 * with revision support.
 */
namespace VALTABEX.Interface.Project.Settings
{
    public interface IMailServerSetting : IProjectBase, IRevisionable
    {
        string Host { get; set; }
        int Port { get; set; }
        bool EnableSsl { get; set; }
        string UserName { get; set; }
        string Password { get; set; }
        string SenderAddress { get; set; }
    }
}
