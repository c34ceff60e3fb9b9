/*
 * Marks extensions the portal can dock; CanStart gates their loading.
 */
using VALTABEX.Interface.Project.Extensions;

namespace VALTABEX.Project.Extensions.Portal.Interfaces
    {
    public interface IDockableExtension : IBCONExtension
        {
        bool CanStart();
        }
    }
