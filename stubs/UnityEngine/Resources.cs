// Stand-in for Unity's Resources: assets that the start registers by path, else a blank placeholder of the kind
// the path's folder names (Audio, Materials, Textures); other paths, an unregistered prefab among them, hold nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Func<Object>> registered = new Dictionary<string, Func<Object>>();
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>Makes <paramref name="make"/>'s asset loadable under <paramref name="path"/>; it is made on first load.</summary>
        public static void Register(string path, Func<Object> make) { registered[path] = make; loaded.Remove(path); }

        /// <summary>A prefab made for <paramref name="path"/> by Engine.BuildAsset.</summary>
        public static void RegisterPrefab(string path, Action<GameObject> build)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            Register(path, () => Engine.BuildAsset(name, build));
        }

        public static Object Load(string path)
        {
            if (loaded.TryGetValue(path, out Object asset)) return asset;
            Object result = registered.TryGetValue(path, out Func<Object> make) ? make() : Placeholder(path);
            if (result != null) loaded[path] = result;
            return result;
        }

        /// <summary>Blank art of the kind the path's folder names.</summary>
        static Object Placeholder(string path)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (path.StartsWith("Audio/")) return new AudioClip { name = name };
            if (path.StartsWith("Materials/")) return new Material(Shader.Find("Diffuse")) { name = name };
            if (path.StartsWith("Textures/")) return new Texture2D(1, 1) { name = name };
            return null;
        }
    }
}
