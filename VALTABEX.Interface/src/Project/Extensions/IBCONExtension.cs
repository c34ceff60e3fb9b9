
/*
 * Extension item exposing a Description, an Instance object and bool-returning LoadInstance and
 * ReleaseInstance calls.
 */
namespace VALTABEX.Interface.Project.Extensions
{
    public interface IBCONExtension : IExtensionBase
    {
        string Description { get; }
        object Instance { get; }

        bool LoadInstance(object State);
        bool LoadInstance();
        bool ReleaseInstance();
    }
}
