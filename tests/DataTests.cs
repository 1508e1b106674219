// Data: the bundled defaults read through the game's own path (LevelManager, ResourceManager, SerializationUtil).
using System.Linq;
using UnityEngine;
using Xunit;
using Zalvivo.Data;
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

	[Fact]
	public void ADecorCloneKeepsItsRotationAndGeneralizedName()
	{
		var decor = new DecorDefinition { Type = EntityType.DECOR | EntityType.SMALL | EntityType.FOREST, Rotation = 2, LocalizedGeneralizedName = 7106 }.Clone();
		Assert.Equal(2, decor.Rotation);
		Assert.Equal(7106, decor.LocalizedGeneralizedName);
	}
}
