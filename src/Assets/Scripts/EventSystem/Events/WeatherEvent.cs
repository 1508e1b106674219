/*
 * Passes its serialized weather control data to the weather module's SetWeather when the event
 * activates.
 */
using FullSerializer;
using Zalvivo.Data;
using Zalvivo.Events;
using UnityEngine;

namespace Assets.Scripts.EventSystem.Events
{
    [fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
    public class WeatherEvent : EventBase
    {
        [SerializeField]
        public WeatherControlData weatherData;

        public override void Activate()
        {
            this.modules.weather.SetWeather(weatherData);
        }
    }
}
