/*
 * A level's full content: settings, starting weather, grid, staged entity definitions, timeline
 * and message triggers. fileName and isLoaded are fsIgnore, so they are not stored by
 * FullSerializer. GetDefaultLevel builds a fresh playable level, and GetCurrencyValue looks up a
 * currency amount.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using Zalvivo.Events;
using Zalvivo.EventTriggers;
using Zalvivo.Grids;
using Zalvivo.Interfaces;
using UnityEngine;

namespace Zalvivo.Data 
{
	[Serializable]
	public class Level 
	{
		[fsIgnore] 
		public string fileName;
		[fsIgnore]
		public bool isLoaded;
		
		public bool tested;

		public GenericLevelData levelData;
		public WeatherControlData startWeather;

		public Grid grid;
		public List<IGameEntityDefinition> stage;
		public TimeLine timeLine = new TimeLine();	
		public List<IMessageTrigger> events = new List<IMessageTrigger>();

		public Level() 
		{
		}

		public static Level GetDefaultLevel()
		{
			var level = new Level() 
			{
				events = new List<IMessageTrigger>()
			};

			// Workers start at 10 and the other four currencies keep Currency's default amount.
			// The look values are random, so each default level differs.
			level.levelData = new GenericLevelData() 
			{ 
				currencies = new Currency[]
				{
					new Currency() { type = CurrencyType.WORKER, amount = 10 },
					new Currency() { type = CurrencyType.TRANSFORMER },
					new Currency() { type = CurrencyType.TRANSMISSION_TOWER_SMALL },
					new Currency() { type = CurrencyType.TRANSMISSION_TOWER_MEDIUM },
					new Currency() { type = CurrencyType.TRANSMISSION_TOWER_LARGE },
				},
				environmentPrefab = "environment_Default",
				cameraBoundsRadius = 20f, 
				perfectProgressTime = 10f,
				randomLookValueSun = UnityEngine.Random.Range(0f, 100f),
				randomLookValueTemperature = UnityEngine.Random.Range(-20f, 20f)
			};
			level.stage = new List<IGameEntityDefinition>();
			level.grid = new Grid(16, 16, 1, 1, 2, 2);
			level.startWeather = new WeatherControlData();
			level.timeLine = new TimeLine(); 
			level.fileName = "Default";

			return level;
		}


		public int GetCurrencyValue(CurrencyType currencyType)
		{
			// Linear search that returns the first match's amount, or 0 when the type is absent.
			// levelData and its currencies must already be set.
			for (int i = 0; i < levelData.currencies.Length; i++)
			{
				var currency = levelData.currencies[i];
				if (currency.type == currencyType)
				{
					return currency.amount;
				}
			}

			return 0;
		}
	}
}
