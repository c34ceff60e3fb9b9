namespace VALTABEX.Project.Extensions.AutoMailer
{
    /// <summary>
    /// A mail recipient of a profile; Name is shown beside the address.
    /// </summary>
    public class Recipient : Identity
    {
        public string MailAddress { get; set; }
    }
}
