/*
 * Property attribute for fields only, recording the Type passed to its constructor.
 */
using System;
using UnityEngine;

namespace Utils
{
    [AttributeUsage(AttributeTargets.Field)]
    public class AssetPathAttribute:PropertyAttribute
    {
        public Type type;
        
        public AssetPathAttribute(Type type)
        {
           
            this.type = type;
        }

    }

}
