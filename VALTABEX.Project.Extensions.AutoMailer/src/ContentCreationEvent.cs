namespace VALTABEX.Project.Extensions.AutoMailer
{
    /// <summary>
    /// Raised by a profile when its schedule fires; the sender is the profile.
    /// </summary>
    public delegate void ContentCreationEvent(object sender, ContentCreationEventArgs e);
}
