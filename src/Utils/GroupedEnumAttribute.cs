/*
 * Property attribute for fields or properties that stores a separator string, which is an
 * underscore when none is passed.
 */
using System;
using UnityEngine;

namespace Utils
{

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class GroupedEnumAttribute:PropertyAttribute
    {
        public string separator;

        public GroupedEnumAttribute(string separator = "_")
        {
            this.separator = separator;
        }

    }

}
