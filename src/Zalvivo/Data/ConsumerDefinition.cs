/*
 * Definition of a power consumer whose draw lies between a minimum and a maximum, set by a
 * percentage, rounded, and zero while off. Each of these setters raises OnConsumptionChanged, even
 * when the value is unchanged.
 */
using System;
using UnityEngine;
using FullSerializer;
using Zalvivo.Sim;
using Zalvivo.Interfaces;

namespace Zalvivo.Data {
	[Serializable]
    [fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
    public class ConsumerDefinition : BaseCircuitDefinition {
		public Action OnConsumptionChanged;

		[SerializeField] [EnumFlagsField]
		private EntityType _type = EntityType.CONSUMER;
		public override EntityType Type {
			get { return _type; }
			set { _type = value.SetBaseType(EntityType.CONSUMER);}
		}
        
        [SerializeField]
        private bool _useWeather;
        public bool UseWeather { get { return _useWeather; } set { _useWeather = value; } }
        
		[SerializeField]
		private float _consumptionPercentage;

		[SerializeField]
		private float _minConsumption;
		public float MaxConsumption {
			get { return _maxConsumption; }
			set {
				// Max never falls below Min, and Min never rises above Max. Clone sets Max first,
				// so Max 10 then Min 2 keeps both; setting Min first on a fresh object would clamp
				// 2 to 0.
				_maxConsumption = Mathf.Max(value, MinConsumption);
				if (OnConsumptionChanged != null) OnConsumptionChanged();
			}
		}

		[SerializeField]
		private float _maxConsumption;
		public float MinConsumption {
			get { return _minConsumption; }
			set {
				_minConsumption = Mathf.Min(value, MaxConsumption);
				if (OnConsumptionChanged != null) OnConsumptionChanged();
			}
		}

		public float ConsumptionPercentage {
			get { return _consumptionPercentage; }
			set {
				// Clamped to 0..1 and rounded to hundredths, so 0.456 becomes 0.46.
				_consumptionPercentage = Mathf.RoundToInt(Mathf.Clamp01(value) * 100) / 100f;
				if (OnConsumptionChanged != null) OnConsumptionChanged();
			}
		}
        public float Consumption {
			get {
				float lerp = Mathf.Lerp(MinConsumption, MaxConsumption, _consumptionPercentage);
				// Rounds to steps of 0.1: min 2 and max 10 at 0.46 gives 5.68, returned as about
				// 5.7.
				return On ? Mathf.Round(lerp / .1f) * .1f : 0f;
			}
        }

		public override IGameEntityDefinition Clone() {
			var c = new ConsumerDefinition()
			{
				MaxConsumption = this.MaxConsumption,
				MinConsumption = this.MinConsumption,
				UseWeather = this.UseWeather,
				ConsumptionPercentage = this.ConsumptionPercentage
			};
		    CloneInTo(c);
		    return c;
	    }
    }
}
