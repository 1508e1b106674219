// Data: the bundled defaults and levels read through the game's own path (ResourceManager, SerializationUtil).
using System.Linq;
using Assets.Scripts.EventSystem.Events;
using Game.Tests;
using UnityEngine;
using Xunit;
using Zalvivo.Data;
using Zalvivo.EventTriggers;
using Zalvivo.Managers;

// The pool test builds game objects and listeners in this process: run with the other tests that use the engine.
[Collection("Game")]
public class DataTests
{
	[Fact]
	public void DefaultsFillOnePoolPerEntityTypeAsTheStartLoadsThem()
	{
		var game = new GameObject("DataTests");
		new EntityManager(game.transform).AddListeners();
		new LevelManager(game.transform).LoadDefaults();

		var pool = GameObject.Find("Pool").transform;
		var defaults = SerializationUtil.ParseJSONAsset<DefaultData>(ResourceManager.LoadData("defaults"));
		Assert.Equal(defaults.entities.Select(e => e.Type).Distinct().Count(), pool.childCount);
		var wind = pool.Find("PRODUCER, WIND");
		Assert.Equal(4, wind.childCount);
		Assert.All(wind.Cast<Transform>(), t => Assert.False(t.gameObject.activeSelf));
		Assert.Equal("Producer_Wind(Clone)", wind.GetChild(0).name);
		Assert.Equal(4, pool.Find((EntityType.DECOR | EntityType.LARGE | EntityType.MOUNTAIN).ToString()).childCount);
		Object.Destroy(game);
		Object.Destroy(pool.gameObject);
	}

	// Won for real first (a better score and time), then at once with the cheat after a restart: the saved result is
	// read back (node map, level list) and best keeps the better of the old and new.
	[Fact]
	public void FinishedLevelScoreIsKeptAcrossRestartsAsTheBest()
	{
		var dir = PlayerRun.NewSaveDir();
		var first = PlayerRun.Run(dir, "wait 6", "click Node_01_01_first_light", "wait 1", "click Start", "wait 1", "cell 20 17", "wait 1",
			"drag 100 960 100 1200", "wait 40", "show");
		var second = PlayerRun.Run(dir, "wait 6", "show", "click Node_01_01_first_light", "wait 1", "click Start", "wait 1",
			"click BtnCheat", "wait 1", "show");

		var best = System.Text.RegularExpressions.Regex.Match(first, "labelScore: (.+)").Groups[1].Value.Trim();
		Assert.True(float.Parse(best.Replace(" ", "")) > 100);
		var menu = second.Split("> show")[1];
		Assert.Contains("node 01_01_first_light: 1 Complete stars 3", menu);
		Assert.Contains("Star3", menu);
		Assert.Contains("totalStarsText: 3", menu);
		var over = second.Split("> show")[2];
		Assert.Contains("labelScore:  100", over);
		Assert.Contains("labelBestScore: Best: " + best, over);
		// The best time is the shorter one; the last is the cheat's.
		var saved = Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "saveData.json")))["first_light"];
		Assert.True((float)saved["best"]["time"] < 60);
		Assert.Equal(817f, (float)saved["last"]["time"]);
	}

	[Fact]
	public void DefaultsHoldTypedEntityDefinitions()
	{
		DefaultData data = SerializationUtil.ParseJSONAsset<DefaultData>(ResourceManager.LoadData("defaults"));

		Assert.Equal(4, data.poolSize);
		Assert.Contains(data.entities, e => e is CableDefinition && e.Type == (EntityType.CABLE | EntityType.LARGE));
		Assert.Contains(data.entities, e => e is ProducerDefinition && e.Type == (EntityType.PRODUCER | EntityType.WIND) && e.PrefabName == "Producer_Wind");
		Assert.Contains(data.entities, e => e is SwedenDefinition && e.Type == EntityType.SWEDEN);
		Assert.Equal(2, data.weatherFormulas.ConsumptionByTemperature.keys.Length);
	}

	[Fact]
	public void BundledLevelHoldsStageCurrenciesAndTimeline()
	{
		Level level = SerializationUtil.ParseJSONAsset<Level>(ResourceManager.LoadLevel("01_03_river_town"));

		Assert.Equal(new[] { typeof(ProducerDefinition), typeof(ConsumerDefinition), typeof(CableDefinition), typeof(TransformerDefinition) },
			level.stage.Select(e => e.GetType()).Distinct());
		Assert.Equal(80f, ((ProducerDefinition)level.stage[0]).MaxProduction);
		Assert.Equal(1, level.GetCurrencyValue(CurrencyType.TRANSFORMER));
		Assert.IsType<BreakDownEvent>(level.timeLine.TimeLineEntries[0].Events[0]);
		Assert.IsType<EventCardEvent>(level.timeLine.TimeLineEntries[0].Events[1]);
	}

	[Fact]
	public void LevelRoundTripsWithTypedLists()
	{
		Level level = SerializationUtil.ParseJSONAsset<Level>(ResourceManager.LoadLevel("01_02_windy_hill"));

		string json = SerializationUtil.Serialize(level);
		Level copy = SerializationUtil.Deserialize<Level>(json);

		Assert.Contains("Zalvivo.Data.ConsumerDefinition", json);
		Assert.Equal(level.stage.Select(e => e.GetType()), copy.stage.Select(e => e.GetType()));
		Assert.Equal(level.stage[3].Coord, copy.stage[3].Coord);
		Assert.IsType<LevelLoadedMessageTrigger>(Assert.Single(copy.events));
		Assert.Contains(copy.timeLine.TimeLineEntries.SelectMany(t => t.Events), e => e is EventCardEvent);
		Assert.Equal(level.timeLine.TimeLineEntries.SelectMany(t => t.Events).Select(e => e.GetType()), copy.timeLine.TimeLineEntries.SelectMany(t => t.Events).Select(e => e.GetType()));
	}

	[Fact]
	public void MalformedLevelGivesNull()
	{
		Assert.Null(SerializationUtil.Deserialize<Level>("{\"stage\": [{\"$type\": \"Zalvivo.Data.NoSuchDefinition\"}"));
	}
}
