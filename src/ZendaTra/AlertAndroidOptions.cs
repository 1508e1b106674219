/*
 * Holds the Android setting for whether an alert can be cancelled; new instances copy the static
 * default.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ZendaTra
{
    public class AlertAndroidOptions
    {
        public static bool DefaultCancelable = true;

        public AlertAndroidOptions()
        {
            Cancelable = DefaultCancelable;
        }

        public bool Cancelable { get; set; }
    }
}
