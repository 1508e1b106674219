/*
 * Keeps object pools of different element types in one registry, stored as plain objects under a
 * shared key type. Add creates or registers a pool, Get casts it back to ObjectPool<U>, Release
 * removes it, and ToString lists every entry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SollaVik
{
    // Many small/medium games use many kinds of pools for many kinds of objects, let's keep them organized.
    public class PoolManager<T> where T : IConvertible
    {
        /// <summary>
        /// Values are stored as object, so callers must ask for the same U the pool was created
        /// with.
        /// </summary>
        private Dictionary<T, object> index;

        public PoolManager()
        {
            index = new Dictionary<T, object>();
        }

        public void Add(T key, object pool)
        {
            if (!index.ContainsKey(key))
            {
                index.Add(key, pool);
            }
        }

        /// <summary>
        /// If the key is already taken, this returns null rather than the existing pool, so null
        /// means nothing was created.
        /// </summary>
        public ObjectPool<U> Add<U>(T key, int size, bool grow) where U : class
        {
            ObjectPool<U> pool = null;

            if (!index.ContainsKey(key))
            {
                pool = new ObjectPool<U>(size, grow);
                index.Add(key, pool);

            }
            return pool;
        }

        public ObjectPool<U> Release<U>(T key) where U : class
        {
            ObjectPool<U> pool;
            if (Get<U>(key, out pool))
            {
                index.Remove(key);
                return pool;
            }
            return null;
        }

        /// <summary>
        /// Returns true whenever the key exists, even if the stored value is not an
        /// ObjectPool&lt;U&gt;. In that case pool is null, and Release still removes the entry.
        /// </summary>
        public bool Get<U>(T key, out ObjectPool<U> pool) where U : class
        {
            object o;
            if (index.TryGetValue(key, out o))
            {
                pool = o as ObjectPool<U>;
                o = null;
                return true;
            }
            pool = null;
            return false;
        }

        public Dictionary<T, object> Index
        {
            get { return index; }
        }

        public override string ToString()
        {
            return "PoolManager<" + typeof(T) + "> Index: \n" + PrintIndex();
        }

        private string PrintIndex()
        {
            string str = string.Empty;
            foreach (KeyValuePair<T, object> kv in index)
            {
                str += ("    " + kv.Key.ToString() + ": " + kv.Value.ToString() + "\n");
            }
            return str;
        }
    }
}
