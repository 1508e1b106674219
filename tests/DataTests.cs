// Data: the bundled defaults and levels read through the game's own path (ResourceManager, SerializationUtil).
using System.Linq;
using Assets.Scripts.EventSystem.Events;
using Xunit;
using Zalvivo.Data;
using Zalvivo.EventTriggers;
using Zalvivo.Managers;

public class DataTests
{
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
		Assert.IsType<EventCardEvent>(copy.timeLine.TimeLineEntries[0].Events[0]);
	}

	[Fact]
	public void MalformedLevelGivesNull()
	{
		Assert.Null(SerializationUtil.Deserialize<Level>("{\"stage\": [{\"$type\": \"Zalvivo.Data.NoSuchDefinition\"}"));
	}
}
