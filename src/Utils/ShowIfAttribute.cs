/*
 * Two property attributes for fields or properties, each storing one member name as a plain
 * string; neither checks that a member with that name exists.
 */
using System;
using UnityEngine;

namespace Utils
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ShowIfAttribute:PropertyAttribute
    {
        public string ConditionalMemberName;

        public ShowIfAttribute(string conditionalMemberName)
        {
            this.ConditionalMemberName = conditionalMemberName;
        }


    }

    /// <summary>
    /// It has the same shape as ShowIfAttribute and only records the member name it is given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class StringListAttribute : PropertyAttribute
    {
        public string ConditionalMemberName;

        public StringListAttribute(string conditionalMemberName)
        {
            this.ConditionalMemberName = conditionalMemberName;
        }


    }

}
