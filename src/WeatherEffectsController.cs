/*
 * Drives the scene light, sky gradient, frost overlay and particle effects from weather messages.
 * Start clones the two materials and subscribes to weather and level messages, and OnDestroy
 * unsubscribes. On each weather update, sun, temperature and wind are normalized to 0–1. A
 * coroutine then blends the light and gradient toward values sampled from weatherVisualData.
 * updateEffects toggles the particle systems, starts a frost blend and returns a summary message,
 * which is dispatched. In editor sessions the manager values are ignored, and the look is set at
 * once from the level's stored values.
 */
using UnityEngine;
using System.Collections;
using Zalvivo;
using SollaVik;

public class WeatherEffectsController : MonoBehaviour
{
	public GameObject container;
	public ParticleSystem heavySnowEffect;
	public ParticleSystem heavyRainEffect;
	public ParticleSystem heavySunshaftEffect;
	public ParticleSystem lightSnowEffect;
	public ParticleSystem lightRainEffect;
	public ParticleSystem lightSunshaftEffect;
	public ParticleSystem windEffect;
	public ParticleSystem glowdotEffect;
	public Renderer frostEffect;
	public Renderer gradientPlane;

	[Range(0, 100)]
	public float _sun = 0;
	[Range(-20, 20)]
	public float _temperature = 0;	
	[Range(0, 20)]
	public float _wind = 0;
	public bool useWeatherManager = true;
	public WeatherVisualData weatherVisualData;

	Light _mainLight;
	/// <summary>
	/// Normalized values, in 0–1 for in-range input. They persist between messages and are read by
	/// both coroutines and updateEffects.
	/// </summary>
	float _sunNormalized = 0;
	float _temperatureNormalized = 0;
	float _windNormalized = 0;
	/// <summary>
	/// Seconds that each light, gradient and frost blend takes.
	/// </summary>
	const float UPDATE_DURATION = 2.0f;
	const float SUN_MAX = 100.0f;
	const float SUN_MIN = 0;
	const float TEMPERATURE_MAX = 20.0f;
	const float TEMPERATURE_MIN = -20.0f;
	const float WIND_MAX = 20.0f;
	const float WIND_MIN = 0;
	NWeatherEffectsUpdated weatherEffects = null;

	void Start()
	{		
		_mainLight = GetComponent<Light>();
		// Assigning a copy makes sharedMaterial refer to this renderer's own instance. Later
		// SetColor calls then leave the original material asset and other renderers untouched.
		frostEffect.material = new Material(frostEffect.material);
		gradientPlane.material = new Material(gradientPlane.material);
		SollaVik.Messenger.AddListener<NWeatherUpdated>( WeatherUpdated );
		SollaVik.Messenger.AddListener<NLevelLoading>(OnLevelLoaded);
		SollaVik.Messenger.AddListener<CUnloadLevel>(OnLevelUnloaded);
	}

	void OnDestroy()
	{
		SollaVik.Messenger.RemoveListener<NWeatherUpdated>( WeatherUpdated );
		SollaVik.Messenger.RemoveListener<NLevelLoading>(OnLevelLoaded);
		SollaVik.Messenger.RemoveListener<CUnloadLevel>(OnLevelUnloaded);
	}

	void OnLevelLoaded(NLevelLoading msg)
	{
		//turn off frostEffect
		Color frost = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		// Alpha 0 hides the frost at level load, and updateFrostEffect later blends from this
		// value.
		frostEffect.sharedMaterial.SetColor("_TintColor", frost);

		container.SetActive(true);

		// Editor sessions use the level's stored sun and temperature and stop manager messages
		// from changing the normalized values.
		if (UIPanelEditor.inEditor || Zalvivo.Managers.LevelManager.playFromEditor)
		{
			useWeatherManager = false;
			SetEditorWeatherLook(msg.level.levelData.randomLookValueSun, msg.level.levelData.randomLookValueTemperature);
		}
		else
		{
			useWeatherManager = true;
		}
	}

	void OnLevelUnloaded(CUnloadLevel msg)
	{
		container.SetActive(false);
	}

    void WeatherUpdated( NWeatherUpdated msg )
    {
		if(useWeatherManager) 
		{
			// Temperature maps −20..20 to 0..1. For example, 10 gives 10/40 + 0.5 = 0.75, sun 50
			// gives 0.5 and wind 15 gives 0.75.
			_sunNormalized = msg.weatherData.sun / SUN_MAX;
			_temperatureNormalized = msg.weatherData.temperature / 40.0f + 0.5f;
			_windNormalized = msg.weatherData.wind / WIND_MAX;
			StartCoroutine(updateWeather(UPDATE_DURATION));
		}

		// Effects are rebuilt even when useWeatherManager is false. They then use the values from
		// SetEditorWeatherLook and whatever wind was last stored.
		NWeatherEffectsUpdated evt = updateEffects();
		evt.weatherData = msg.weatherData;
		SollaVik.Messenger.Dispatch(evt);
    }

	public void SetEditorWeatherLook(float sun, float temperature)
	{
		// Uses the same editor check as OnLevelLoaded, so outside editor sessions the call changes
		// nothing. Wind is never updated here.
		if (UIPanelEditor.inEditor || Zalvivo.Managers.LevelManager.playFromEditor)
		{
			_sunNormalized = sun / SUN_MAX;
			_temperatureNormalized = temperature / 40.0f + 0.5f;

			//update sun color
			Color dst_lightColor = weatherVisualData.sunColor.Evaluate(_sunNormalized);
			float dst_lightIntensity = weatherVisualData.sunIntensity.Evaluate(_sunNormalized);
			Color dst_topColor = weatherVisualData.topColor.Evaluate(_temperatureNormalized);
			Color dst_btmColor = weatherVisualData.bottomColor.Evaluate(_temperatureNormalized);
			// Applied at once, with no blend, unlike updateWeather.
			_mainLight.color = dst_lightColor;
			_mainLight.intensity = dst_lightIntensity;
			gradientPlane.sharedMaterial.SetColor("_TopColor", dst_topColor);
			gradientPlane.sharedMaterial.SetColor("_BtmColor", dst_btmColor);

		}
	}
		
	IEnumerator updateWeather(float lerpDuration)
	{
		//no need to update weather if we are in editor
		if (UIPanelEditor.inEditor)
			yield break;

		if (Zalvivo.Managers.LevelManager.playFromEditor)
			yield break;

		//update sun color
		float elapsedTime = 0;
		// Start values are the current colors, so an update that arrives mid-blend begins from
		// wherever the previous blend has reached.
		Color src_lightColor = _mainLight.color;
		float src_lightIntensity = _mainLight.intensity;
		Color src_topColor = gradientPlane.sharedMaterial.GetColor("_TopColor");
		Color src_btmColor = gradientPlane.sharedMaterial.GetColor("_BtmColor");
		Color dst_lightColor = weatherVisualData.sunColor.Evaluate(_sunNormalized);
		float dst_lightIntensity = weatherVisualData.sunIntensity.Evaluate(_sunNormalized);
		Color dst_topColor = weatherVisualData.topColor.Evaluate(_temperatureNormalized);
		Color dst_btmColor = weatherVisualData.bottomColor.Evaluate(_temperatureNormalized);

		//fire lerps
		while(elapsedTime < lerpDuration) 
		{
			elapsedTime += Time.deltaTime;
			// lerp can pass 1 on the last frame. Color.Lerp and Mathf.Lerp clamp it, so the final
			// frame lands exactly on the target.
			var lerp = elapsedTime / lerpDuration;

			_mainLight.color = Color.Lerp(src_lightColor, dst_lightColor, lerp);
			_mainLight.intensity = Mathf.Lerp(src_lightIntensity, dst_lightIntensity, lerp);
			gradientPlane.sharedMaterial.SetColor("_TopColor", Color.Lerp(src_topColor, dst_topColor, lerp));
			gradientPlane.sharedMaterial.SetColor("_BtmColor", Color.Lerp(src_btmColor, dst_btmColor, lerp));			
			yield return null;
		}
	}

	NWeatherEffectsUpdated updateEffects()
	{
		weatherEffects = new NWeatherEffectsUpdated();

		// Sun chooses the shafts: 0.5 up to 0.75 gives light, 0.75 and above gives heavy. Below
		// 0.5 sun, temperature chooses snow (under 0.5) or rain, and wind above 0.5 makes it
		// heavy. For example, sun 0.3, temperature 0.75 and wind 0.75 enable heavy rain only.
		weatherEffects.lightSunEnabled = _sunNormalized >= 0.5f && _sunNormalized < 0.75f;
		weatherEffects.heavySunEnabled = _sunNormalized >= 0.75f;
		weatherEffects.lightSnowEnabled = _temperatureNormalized < 0.5f && _sunNormalized < 0.5f && _windNormalized <= 0.5f;
		weatherEffects.heavySnowEnabled = _temperatureNormalized < 0.5f && _sunNormalized < 0.5f && _windNormalized > 0.5f;
		weatherEffects.lightRainEnabled = _temperatureNormalized >= 0.5f && _sunNormalized < 0.5f && _windNormalized <= 0.5f;
		weatherEffects.heavyRainEnabled = _temperatureNormalized >= 0.5f && _sunNormalized < 0.5f && _windNormalized > 0.5f;
		weatherEffects.windEnabled = (_windNormalized > 0.25f && _sunNormalized >= 0.5f);
		// Glow dots need both sun and temperature above 0.75, so they appear only together with
		// heavy shafts.
		weatherEffects.glowdotEnabled = ((_sunNormalized > 0.75) && (_temperatureNormalized > .75f));

		lightSunshaftEffect.enableEmission = weatherEffects.lightSunEnabled;
		lightSunshaftEffect.emissionRate = _sunNormalized;

		heavySunshaftEffect.enableEmission = weatherEffects.heavySunEnabled;
		heavySunshaftEffect.emissionRate = _sunNormalized;

		lightSnowEffect.enableEmission = weatherEffects.lightSnowEnabled;
		// Precipitation rate rises as sun falls. Sun 0.2 gives 0.8 × 60 = 48 for light and 96 for
		// heavy.
		lightSnowEffect.emissionRate = ((1.0f - _sunNormalized) * 60.0f);

		heavySnowEffect.enableEmission = weatherEffects.heavySnowEnabled;
		heavySnowEffect.emissionRate = ((1.0f - _sunNormalized) * 120.0f);

		lightRainEffect.enableEmission = weatherEffects.lightRainEnabled;
		lightRainEffect.emissionRate = ((1.0f - _sunNormalized) * 60.0f);

		heavyRainEffect.enableEmission = weatherEffects.heavyRainEnabled;
		heavyRainEffect.emissionRate = ((1.0f - _sunNormalized) * 120.0f);

		windEffect.enableEmission = weatherEffects.windEnabled;
		windEffect.emissionRate = _windNormalized * 5.0f;

		glowdotEffect.enableEmission = weatherEffects.glowdotEnabled;

		StartCoroutine(updateFrostEffect(UPDATE_DURATION));

		//normalize 0-1
		weatherEffects.windIntensity = Mathf.Clamp((_windNormalized - 0.25f) / (1.0f - 0.25f), 0.0f, 1.0f);
		weatherEffects.rainIntensity = Mathf.Clamp((((1.0f - _sunNormalized) - 0.5f) / (1.0f - 0.5f)), 0.0f, 1.0f);
		weatherEffects.snowIntensity = Mathf.Clamp((((1.0f - _sunNormalized) - 0.5f) / (1.0f - 0.5f)), 0.0f, 1.0f);
		weatherEffects.sunIntensity = Mathf.Clamp(((_sunNormalized - 0.5f) / (1.0f - 0.5f)), 0.0f, 1.0f);

		return weatherEffects;
	}

	IEnumerator updateFrostEffect(float lerpDuration)
	{
		float elapsedTime = 0;
		Color src_frostColor = frostEffect.sharedMaterial.GetColor("_TintColor");
		Color dst_frostColor = src_frostColor;
		// Alpha is 0.05 minus normalized temperature, clamped to 0–0.1. It is nonzero only below
		// raw −18, since −18/40 + 0.5 = 0.05. At −20 it is 0.05.
		dst_frostColor.a = Mathf.Clamp(0.05f - _temperatureNormalized, 0.0f, 0.1f);

		//fire lerps
		while(elapsedTime < lerpDuration) 
		{
			elapsedTime += Time.deltaTime;
			var lerp = elapsedTime / lerpDuration;
			frostEffect.sharedMaterial.SetColor("_TintColor", Color.Lerp(src_frostColor, dst_frostColor, lerp));			
			yield return null;
		}
	}
}
