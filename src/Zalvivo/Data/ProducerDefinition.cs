/*
 * Definition of a power producer whose output lies between a minimum and a maximum, set by a
 * percentage. PotentialProduction is that unrounded value, Production returns it only while On,
 * and ActualProduction is a separate runtime value. The range and percentage setters raise
 * OnProductionChanged.
 */
using System;
using FullSerializer;
using UnityEngine;
using Zalvivo.Sim;
using Zalvivo.Interfaces;

namespace Zalvivo.Data{
    [Serializable]
    [fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
    public class ProducerDefinition : BaseCircuitDefinition {
		public Action OnProductionChanged;

		[SerializeField] [EnumFlagsField] 
		private EntityType _type = EntityType.PRODUCER;
		public override EntityType Type {
			get {
				return _type;
			}
			set {
				_type = value.SetBaseType(EntityType.PRODUCER);
			}
		}

		[SerializeField]
		private float _productionPercentage;

		[SerializeField]
		private float _maxProduction;
		public float MaxProduction {
			get { return _maxProduction; }
			set {
				// Max is kept at or above Min and Min at or below Max, which is why Clone sets Max
				// before Min.
				_maxProduction = Mathf.Max(value, MinProduction);
				if (OnProductionChanged != null) OnProductionChanged();
			}
		}

		[SerializeField]
		private float _minProduction;
		public float MinProduction {
			get { return _minProduction; }
			set {
				_minProduction = Mathf.Min(value, MaxProduction);
				if (OnProductionChanged != null) OnProductionChanged ();
			}
		}

		[SerializeField]
		private bool _userEditable;
		public bool UserEditable
		{
			get { return _userEditable; }
			set { _userEditable = value; }
		}
		
		public float ProductionPercentage {
			get { return _productionPercentage; }
			set {
				// Clamped to 0..1 and rounded to hundredths, so 1.3 stores 1 and 0.678 stores
				// 0.68.
				_productionPercentage = Mathf.RoundToInt(Mathf.Clamp01(value) * 100) / 100f;
				if (OnProductionChanged != null) OnProductionChanged ();
			}
		}
		/// <summary>
		/// An auto-property with no SerializeField backing, so Unity serialization doesn't keep it
		/// and Clone doesn't copy it.
		/// </summary>
		public float ActualProduction {get;set;}

        public float Production {
			get {
				return On ? PotentialProduction : 0;
			}
        }

        public float PotentialProduction {
			get { return Mathf.Lerp(MinProduction, MaxProduction, ProductionPercentage); }
        }

		public override IGameEntityDefinition Clone() {
			var p = new ProducerDefinition()
			{
				MaxProduction = this.MaxProduction,
				MinProduction = this.MinProduction,
				UserEditable = this.UserEditable,
				ProductionPercentage = this.ProductionPercentage
			};

            CloneInTo(p);
            return p;
	    }
    }
}
