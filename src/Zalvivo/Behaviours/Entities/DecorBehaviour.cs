/*
 * Makes a decorative entity available through the entity interface. It holds a DecorDefinition and
 * sets itself as that definition's owner, and it does nothing when placed or lifted because it has
 * no circuit role.
 */
using UnityEngine;
using Zalvivo.Data;
using Zalvivo.Interfaces;
using Zalvivo.Managers;

namespace Zalvivo.Behaviours.Entities
{
  public class DecorBehaviour : MonoBehaviour, IGameEntityBehaviour
  {
    [SerializeField]
    private DecorDefinition _data;

    #region IGameEntityBehaviour implementation

    public void Placed() {}

    public void Lifted() {}

    
    IGameEntityDefinition IGameEntityBehaviour.Data { get { return Data; } }
    public DecorDefinition Data
    {
      get { return _data; }
      set
      {
        _data = value;
        _data.Owner = this;
      }
    }

    public ModuleRefs Modules { get; set; }
    
    public Transform NotificationAnchor { get; private set; }
    public NotificationWindow Notification { get; set; }
    Transform IGameEntityBehaviour.transform { get { return transform; } }
    GameObject IGameEntityBehaviour.gameObject { get { return gameObject; } }
    #endregion
  }
}
