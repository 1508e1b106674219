/*
 * Loads assets from Unity's Resources folders. Meshes, materials and sprites are cached by file
 * name, while levels, data files and prefabs are loaded fresh on each call. Each ResourceCache
 * keeps instantiated copies of what it loads and releases the loaded original, so callers receive
 * the copy, which lives until Remove destroys it. The three caches are static fields, so every
 * caller shares them.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

namespace Zalvivo.Managers
{
    public class ResourceCache<T> where T : UnityEngine.Object
    {
        private List<T> cache;
        private string resFolder;

        public ResourceCache(string folder)
        {
            resFolder = folder;
            cache = new List<T>(10);
        }

        /// <summary>
        /// A cache hit is matched on file name alone, so two paths with the same file name in
        /// different subfolders return whichever copy was loaded first. A failed load returns null
        /// and is not cached, so the next call tries again. For example, Get("VertexColor") on the
        /// material cache loads "Materials/VertexColor" and names the copy "VertexColor".
        /// </summary>
        public T Get(string path)
        {
            // Get the filename for the object which is what we use as an identifier when referencing it in Unity components
            var filename = Path.GetFileNameWithoutExtension(resFolder + path);

            for (int i = 0; i < cache.Count; i++)
            {
                T c = cache[i];
                if (c.name == filename)
                {
                    return cache[i];
                }
            }

            var res = UnityEngine.Resources.Load<T>(resFolder + path);

            if (res != null)
            {
                var o = UnityEngine.Object.Instantiate(res);
                // The copy is renamed to the bare file name so later lookups by name find it.
                o.name = filename;

                cache.Add(o);

                Resources.UnloadAsset(res);

                return cache[cache.Count - 1];
            }

            return null;
        }

        /// <summary>
        /// Searches from the end and removes only the first match it finds; an unknown name does
        /// nothing.
        /// </summary>
        public void Remove(string name)
        {
            for (int i = cache.Count - 1; i >= 0; i--)
            {
                T c = cache[i];

                if (c.name == name)
                {
                    UnityEngine.Object.Destroy(cache[i]);
                    cache[i] = null;
                    cache.RemoveAt(i);
                    return;
                }
            }
        }
    }

    public static class ResourceManager
    {
        private readonly static ResourceCache<Mesh> meshCache = new ResourceCache<Mesh>("Meshes/");
        private readonly static ResourceCache<Material> materialCache = new ResourceCache<Material>("Materials/");
        private readonly static ResourceCache<Sprite> spriteCache = new ResourceCache<Sprite>("Sprites/");

        public static Material LoadMaterial(string name)
        {
            return materialCache.Get(name);
        }

        public static Mesh LoadMesh(string name)
        {
            return meshCache.Get(name);
        }

        public static Sprite LoadSprite(string name)
        {
            return spriteCache.Get(name);
        }

        /// <summary>
        /// Removes the cached copy that has the sprite's name.
        /// </summary>
        public static void UnloadSprite(ref Sprite sprite)
        {
            spriteCache.Remove(sprite.name);
        }

        public static TextAsset LoadLevel(string name)
        {
            return UnityEngine.Resources.Load<TextAsset>("Levels/" + name);
        }

        public static TextAsset[] GetLevels()
        {
            return UnityEngine.Resources.LoadAll<TextAsset>("Levels/");
        }

        public static TextAsset LoadData(string name)
        {
            return UnityEngine.Resources.Load<TextAsset>("Data/" + name);
        }

        public static void UnloadTextAsset(TextAsset level)
        {
            Resources.UnloadAsset(level);
        }

        /// <summary>
        /// A prefab cannot be unloaded on its own: it goes with the other unused assets once
        /// nothing refers to it.
        /// </summary>
        public static void UnloadPrefab(GameObject instance)
        {
            Resources.UnloadUnusedAssets();
        }

        public static GameObject LoadPrefab(string name)
        {
            return UnityEngine.Resources.Load<GameObject>("Prefabs/" + name);
        }

        public static void UnloadUnused()
        {
            UnityEngine.Resources.UnloadUnusedAssets();
        }
    }
}
