/*
 * Property attribute that may be placed on fields, properties and methods and stores the name of a
 * conditional member as a plain string.
 */
using System;
using UnityEngine;

namespace Utils
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public class HideIfAttribute:PropertyAttribute
    {
        public string ConditionalMemberName;

        public HideIfAttribute(string conditionalMemberName)
        {
            this.ConditionalMemberName = conditionalMemberName;
        }

    }

}
