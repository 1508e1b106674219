using System;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Fields only; the type is stored exactly as passed, including null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class AssetPathAttruibute:PropertyAttribute
    {
        public Type type;
        
        public AssetPathAttruibute(Type type)
        {
           
            this.type = type;
        }

    }

}
