/*
 * WeatherControlData gives min and max ranges for temperature, sun and wind. WeatherData.Reset
 * draws each value at random within its range. Equal bounds, such as the default sun of 20 and
 * wind of 5, yield fixed values. WeatherFormulas holds curves relating weather to consumption and
 * production.
 */
using System;
using UnityEngine;

namespace Zalvivo.Data 
{
	public class WeatherFormulas 
	{
		public AnimationCurve ConsumptionByTemperature;
		public AnimationCurve ProductionBySunEnergy;
		public AnimationCurve ProductionByWindSpeed;
	}

	public class WeatherData 
	{
		public float temperature;
		public float sun;
		public float wind;

		public WeatherData() { }
		public WeatherData(WeatherControlData wcd) 
		{
			Reset(wcd);
		}

		public void Reset(WeatherControlData cdata)
		{
			temperature = UnityEngine.Random.Range(cdata.minTemperature, cdata.maxTemperature);
			sun = UnityEngine.Random.Range(cdata.minSun, cdata.maxSun);
			wind = UnityEngine.Random.Range(cdata.minWind, cdata.maxWind);
		}
	}

	[Serializable()]
	public class WeatherControlData 
	{
		public float minTemperature;
		public float maxTemperature;

		public float minSun = 20;
		public float maxSun = 20;

		public float minWind = 5;
		public float maxWind = 5;

		public WeatherControlData () {}
	}
}
