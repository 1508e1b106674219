/*
 * Definition of a cable. Its type setter applies the CABLE base type through SetBaseType, and
 * Clone copies capacity and overload duration before the shared fields.
 */
using System;
using FullSerializer;
using UnityEngine;
using Zalvivo.Sim;
using Zalvivo.Interfaces;

namespace Zalvivo.Data{
	[Serializable]
	[fsObject(MemberSerialization=fsMemberSerialization.OptIn)]
	public class CableDefinition : BaseCircuitDefinition{
		[SerializeField]
		[EnumFlagsField]
		private EntityType _type = EntityType.CABLE;
		public override EntityType Type {
			get {
			return _type;
			}
			set {
				_type = value.SetBaseType(EntityType.CABLE);
			}
		}

		[SerializeField]
		public float maxCapacity = 30.03f;

		[SerializeField]
		public float overloadDuration;

		public override IGameEntityDefinition Clone(){
        var c = new CableDefinition()
			{
				maxCapacity = this.maxCapacity,
				overloadDuration = this.overloadDuration
			};
			base.CloneInTo(c);
			return c;
		}

		public override void FillDefaultValues(IGameEntityDefinition def) {
			base.FillDefaultValues(def);
			
			var defaults = def as CableDefinition;
			if (defaults == null)
				return;
			// Zero counts as unset and takes the default's duration; maxCapacity is never filled
			// from defaults.
			if (this.overloadDuration == 0) {
				this.overloadDuration = defaults.overloadDuration;
			}
		}
	}
}
