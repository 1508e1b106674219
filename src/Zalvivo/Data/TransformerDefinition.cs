/*
 * Circuit definition whose Type always carries TRANSFORMER as its base kind. Clone creates a fresh
 * instance and passes it to CloneInTo.
 */
using System;
using FullSerializer;
using Zalvivo.Data;
using Zalvivo.Interfaces;
using UnityEngine;

namespace Zalvivo.Data
{
	[Serializable]
	[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
	public class TransformerDefinition : BaseCircuitDefinition
	{
		[SerializeField, EnumFlagsField] EntityType _type = EntityType.TRANSFORMER;

		public TransformerDefinition()
		{

		}

		public override IGameEntityDefinition Clone()
		{
			var newEntity = new TransformerDefinition();
			CloneInTo(newEntity);
			return newEntity;
		}

		public override EntityType Type
		{ 
			get { return _type; } 
			// Any base bits in the assigned value are replaced while production and size bits are
			// kept, e.g. CABLE|SMALL is stored as TRANSFORMER|SMALL.
			set { _type = value.SetBaseType(EntityType.TRANSFORMER); } 
		}

	}
}
