using UnityEngine.EventSystems;

namespace JalmeDex
{
    /// <summary>
    /// Marks scene objects that take pointer input like UI elements.
    /// </summary>
    public interface IGuiHandler : IEventSystemHandler
    {
    }
}
