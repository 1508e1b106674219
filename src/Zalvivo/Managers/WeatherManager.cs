/*
 * Keeps the current weather and turns it into consumption and production percentages for consumers
 * and producers. Weather is rebuilt from the active control data when a level loads, when
 * SetWeather is called, and once every seasonDuration units of HyperTime while Update runs. Each
 * rebuild resets CurrentWeather from that data and dispatches an NWeatherUpdated message. Update
 * is hooked to the level manager's OnUpdate when a level plays and unhooked when it unloads. The
 * evaluation curves come from default data, so the derived properties need the defaults-loaded
 * message first.
 */
using SollaVik;
using Zalvivo.Data;
using Zalvivo.Interfaces;

namespace Zalvivo.Managers
{
    public class WeatherManager
    {
        #region Fields
        WeatherControlData currentData;

        WeatherFormulas formulas;

        /// <summary>
        /// Holds the HyperTime at which the next periodic refresh is due, not the time of the last
        /// one.
        /// </summary>
        float prevUpdate;

        float seasonDuration;

        /// <summary>
        /// Created once and reused for every dispatch.
        /// </summary>
        NWeatherUpdated weatherUpdated;
        #endregion


        #region Methods
        public WeatherManager()
        {
            // Example: after a refresh at HyperTime 12, the next one is due at 17.
            seasonDuration = 5;

            ResetUpdateTime();

            CurrentWeather = new WeatherData();

            weatherUpdated = new NWeatherUpdated();

            Messenger.AddListener<NPlayLevel>(OnPlayLevel);

            Messenger.AddListener<NLevelLoaded>(OnLevelLoaded);

            Messenger.AddListener<NLevelUnloading>(OnLevelUnload);

            Messenger.AddListener<NDefaultDataLoaded>(OnDefaultsLoaded);
        }

        #region Properties
        public WeatherData CurrentWeather { get; private set; }

        public float CurrentTemperature { get { return CurrentWeather.temperature; }}

        public float CurrentSun { get { return CurrentWeather.sun; }}

        public float CurrentWind { get { return CurrentWeather.wind; }}

        public float CurrentConsumption { get { return formulas.ConsumptionByTemperature.Evaluate(CurrentWeather.temperature); } }

        public float CurrentWindProduction { get { return formulas.ProductionByWindSpeed.Evaluate(CurrentWeather.wind); } }

        public float CurrentSunProduction { get { return formulas.ProductionBySunEnergy.Evaluate(CurrentWeather.sun); } }
        #endregion



        public void Update()
        {
            // A late call still refreshes only once, and the next due time counts from now rather
            // than from the missed time.
            if (HyperTime.time >= prevUpdate)
            {
                ResetUpdateTime();
                UpdateWeather();
            }
        }

        public void SetWeather(WeatherControlData weatherData)
        {
            currentData = weatherData;
            UpdateWeather();
        }

        public void UpdateConsumer(IConsumer consumer)
        {
            // Consumers that don't use weather keep their existing percentage.
            if (consumer.Data.UseWeather)
            {
                consumer.Data.ConsumptionPercentage = CurrentConsumption;
            }
        }

        public void UpdateProducer(IProducer producer)
        {
            // Producers whose production type is neither WIND nor SUN are left unchanged.
            switch (EntityTypeHelper.GetProductionType(producer.Data.Type))
            {
                case EntityType.WIND:
                    producer.Data.ProductionPercentage =  CurrentWindProduction;
                    break;
                case EntityType.SUN:
                    producer.Data.ProductionPercentage = CurrentSunProduction;
                    break;
            }
        }

        void ResetUpdateTime()
        {
            prevUpdate = HyperTime.time + seasonDuration;
        }
        #endregion


        #region Events
        void OnDefaultsLoaded(NDefaultDataLoaded msg)
        {
            formulas = msg.data.weatherFormulas;
        }

        void OnLevelUnload(NLevelUnloading msg)
        {
            msg.levelManager.OnUpdate -= Update;
        }

        void OnLevelLoaded(NLevelLoaded msg)
        {
            currentData = msg.level.startWeather;

            // Restarting the countdown makes the first periodic refresh come a full season after
            // the load.
            ResetUpdateTime();
            UpdateWeather();
        }

        void OnPlayLevel(NPlayLevel msg)
        {
            msg.levelManager.OnUpdate += Update;
        }

        void UpdateWeather()
        {
            CurrentWeather.Reset(currentData);

            weatherUpdated.weatherData = CurrentWeather;
            Messenger.Dispatch(weatherUpdated);
        }
        #endregion
    }
}
