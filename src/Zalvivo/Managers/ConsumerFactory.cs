/*
 * Builds a consumer entity: adds a ConsumerBehaviour, uses the definition cast to
 * ConsumerDefinition as its data, and fills Tiles with a new array from MapRects for its type.
 */
using System;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Data;
using Zalvivo.Interfaces;
using Zalvivo.Sim;
using UnityEngine;

namespace Zalvivo.Managers
{
    public class ConsumerFactory : IEntityFactory
    {
        public IGameEntityBehaviour CreateInstance(GameObject go, IGameEntityDefinition def)
        {
            var inst = FactoryHelper.AddSingleComponent<ConsumerBehaviour>(go);
            inst.Data = ((ConsumerDefinition)def);

			inst.Data.Tiles = MapRects.CopyFrom(inst.Data.Type);

            return inst;
        }
    }
}
