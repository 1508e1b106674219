/*
 * Base entity contract; transform and gameObject match Component properties, so a MonoBehaviour
 * implementing it already provides them.
 */
using UnityEngine;

namespace Zalvivo.Interfaces
{
    public interface IGameEntityBehaviour
    {
        void Placed();
        void Lifted();

        ModuleRefs Modules { get; set; }
        IGameEntityDefinition Data { get; }
        Transform NotificationAnchor { get; }
        NotificationWindow Notification { get; set; }
        Transform transform { get; }
        GameObject gameObject { get; }
    }
}
