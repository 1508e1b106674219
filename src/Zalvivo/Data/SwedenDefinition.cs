/*
 * Circuit definition that both consumes and produces energy. Each amount is a lerp between a min
 * and a max by a 0–1 percentage. Setters keep min no greater than max by clamping against the
 * other bound, and they invoke OnConsumptionChanged or OnProductionChanged. Those delegates start
 * as no-ops so they can be called without null checks. Type rejects values lacking SWEDEN, and
 * Clone copies these settings before CloneInTo handles the base fields.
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
	public class SwedenDefinition : BaseCircuitDefinition
	{

		[SerializeField] float _consumptionPercentage;
		[SerializeField] float _minConsumption;
		[SerializeField] float _maxConsumption;

		[SerializeField] float _productionPercentage;
		[SerializeField] float _maxProduction;
		[SerializeField] float _minProduction;

		[SerializeField] bool _useWeather;
		[SerializeField] private bool _userEditable;

		[SerializeField, EnumFlagsField] EntityType _type = EntityType.SWEDEN;

		public Action OnConsumptionChanged;
		public Action OnProductionChanged;

		public SwedenDefinition()
		{

			OnConsumptionChanged = () => { };
			OnProductionChanged = () => { };
		}

		public override IGameEntityDefinition Clone()
		{
			var newEntity = new SwedenDefinition()
			{
				MaxConsumption = MaxConsumption, 
				MinConsumption = MinConsumption, 
				UseWeather = UseWeather, 
				ConsumptionPercentage = ConsumptionPercentage, 
				MaxProduction = MaxProduction, 
				MinProduction = MinProduction, 
				UserEditable = UserEditable, 
				ProductionPercentage = ProductionPercentage
			};

			CloneInTo(newEntity);
			return newEntity;
		}

		/// <summary>
		/// Not serialized, because it has no SerializeField under opt-in serialization.
		/// </summary>
		public float ActualProduction { get; set; }


		public override EntityType Type 
		{ 
			get { return _type; } 
			set
			{ 
				// Values without the SWEDEN flag are ignored silently, and the old type stays.
				if (!value.HasTag(EntityType.SWEDEN)) {
					return; 
				}
				_type = value; 
			}
		}

		public bool UseWeather
		{
			get { return _useWeather; }
			set { _useWeather = value; }
		}

		public bool UserEditable {
			get { return _userEditable; }
			set { _userEditable = value; }
		}

		public float MaxConsumption
		{
			get { return _maxConsumption; }
			// Example: with MinConsumption 3, setting MaxConsumption to 1 stores 3.
			set { _maxConsumption = Mathf.Max(value, MinConsumption); OnConsumptionChanged(); }
		}

		public float MinConsumption
		{
			get { return _minConsumption; }
			set { _minConsumption = Mathf.Min(value, MaxConsumption); OnConsumptionChanged(); }
		}

		public float ConsumptionPercentage
		{
			get { return _consumptionPercentage; }
			set { _consumptionPercentage = Mathf.Clamp01(value); OnConsumptionChanged(); }
		}

		public float Consumption
		{
			// Example: with Min 2, Max 6 and percentage 0.25, the result is 3; it is 0 whenever On
			// is false.
			get { return On ? Mathf.Lerp(MinConsumption, MaxConsumption, _consumptionPercentage) : 0; }
		}
		
		public float MaxProduction
		{
			get { return _maxProduction; }
			set { _maxProduction = Mathf.Max(value, MinProduction); OnProductionChanged(); }
		}

		public float MinProduction
		{
			get { return _minProduction; }
			set { _minProduction = Mathf.Min(value, MaxProduction); OnProductionChanged(); }
		}

		public float ProductionPercentage
		{
			get { return _productionPercentage; }
			set { _productionPercentage = Mathf.Clamp01(value); OnProductionChanged(); }
		}

		public float Production
		{
			get { return On ? PotentialProduction : 0; }
		}

		public float PotentialProduction
		{
			// Ignores On, so it reports the output the unit would give when switched on.
			get { return Mathf.Lerp(MinProduction, MaxProduction, ProductionPercentage); }
		}
	}
}
