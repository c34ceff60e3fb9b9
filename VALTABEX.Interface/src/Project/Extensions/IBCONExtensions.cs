
namespace VALTABEX.Interface.Project.Extensions
{
    public interface IBCONExtensions : IExtensionCollection<IBCONExtension>
    {
        IBCONExtension GetExtension(string ID, string ClientID);
        IBCONExtension GetExtension(string ID);
        IBCONExtension[] GetExtensions(string ClientID);
        IBCONExtension[] GetExtensions();
        /// <summary>
        /// Mirrors IExtensionBase.HandleValtabexState at the collection level, taking the same
        /// project and state.
        /// </summary>
        void HandleValtabexState(IBCONProject Project, ValtabexState State);
    }
}
