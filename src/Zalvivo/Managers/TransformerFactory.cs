/*
 * Builds a transformer entity: adds a TransformerBehaviour, uses the definition cast to
 * TransformerDefinition as its data, and fills Tiles with a new array from MapRects.
 */
using System;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Data;
using Zalvivo.Interfaces;
using Zalvivo.Sim;
using UnityEngine;

namespace Zalvivo.Managers
{
    public class TransformerFactory : IEntityFactory
    {
        public IGameEntityBehaviour CreateInstance(GameObject go, IGameEntityDefinition def)
        {
            var inst = FactoryHelper.AddSingleComponent<TransformerBehaviour>(go);
            inst.Data = ((TransformerDefinition)def);

			inst.Data.Tiles = MapRects.CopyFrom(inst.Data.Type);

            return inst;
        }
    }
}
