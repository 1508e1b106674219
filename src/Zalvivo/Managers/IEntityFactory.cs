/*
 * Builds an entity behaviour from a GameObject and its definition.
 */
using UnityEngine;
using Zalvivo.Interfaces;

namespace Zalvivo.Managers
{
    public interface IEntityFactory
    {
        IGameEntityBehaviour CreateInstance(GameObject go, IGameEntityDefinition def);
    }
}
