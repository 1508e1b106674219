/*
 * Builds a producer entity: adds a ProducerBehaviour, uses the definition cast to
 * ProducerDefinition as its data, gives it a new production tension and copies its tile shape from
 * MapRects.
 */
using System;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Data;
using Zalvivo.Interfaces;
using Zalvivo.Sim;
using UnityEngine;

namespace Zalvivo.Managers
{
    public class ProducerFactory : IEntityFactory
    {
        public IGameEntityBehaviour CreateInstance(GameObject go, IGameEntityDefinition def)
        {
            var inst = FactoryHelper.AddSingleComponent<ProducerBehaviour>(go);
            inst.Data = ((ProducerDefinition)def);
            inst.ProductionTension = new ValueTension();

			inst.Data.Tiles = MapRects.CopyFrom(inst.Data.Type);

            return inst;
        }
    }
}
