/*
 * Property attribute for fields or properties that keeps an array of filter strings and a sorting
 * flag, which is false unless given.
 */
using System;
using UnityEngine;

namespace Utils
{

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class FilterEnumAttribute:PropertyAttribute
    {
        public string[] filters;
        public bool isSorting;
        
        public FilterEnumAttribute(string[] filters, bool isSorting = false)
        {
            this.filters = filters;
            this.isSorting = isSorting;
        }

    }

}
