/*
 * Builds a cable entity on a game object. It adds a CableBehaviour and uses the definition, cast
 * to CableDefinition, as its data. It also gives the cable a new load tension and its own tile
 * array from MapRects.
 */
using System;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Data;
using Zalvivo.Interfaces;
using Zalvivo.Sim;
using UnityEngine;

namespace Zalvivo.Managers
{
    public class CableFactory : IEntityFactory
    {
        public IGameEntityBehaviour CreateInstance(GameObject go, IGameEntityDefinition def)
        {
            var inst = FactoryHelper.AddSingleComponent<CableBehaviour>(go);

            inst.Data = ((CableDefinition)def);
            inst.LoadTension = new ValueTension();

			inst.Data.Tiles = MapRects.CopyFrom(inst.Data.Type);
            
            return inst;
        }
    }
}
