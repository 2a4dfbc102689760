/*
 * Stand-in for the Unity engine's assets and services (UnityEngine): shaders that declare their
 * properties, materials that copy and keep their settings, a blank sprite, and Application.OpenURL
 * and Debug.LogError printing what a player would see to standard output.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        internal readonly string[] properties;

        public Shader(string name, params string[] properties)
        {
            this.name = name;
            this.properties = properties;
        }
    }

    public class Material : Object
    {
        private readonly HashSet<string> keywords = new HashSet<string>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>
        /// A copy with the source's shader, keywords and property values.
        /// </summary>
        public Material(Material source) : this(source.shader)
        {
            keywords.UnionWith(source.keywords);
            foreach (KeyValuePair<string, object> value in source.values) values[value.Key] = value.Value;
        }

        public Shader shader { get; }

        public bool HasProperty(string name) => Array.IndexOf(shader.properties, name) >= 0;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public void SetColor(string name, Color value) => values[name] = value;
        public Color GetColor(string name) => values.TryGetValue(name, out object value) ? (Color)value : default;
        public void SetFloat(string name, float value) => values[name] = value;
    }

    /// <summary>
    /// A blank placeholder: the game's art is not here.
    /// </summary>
    public sealed class Sprite : Object
    {
    }

    public static class Application
    {
        public static void OpenURL(string url) => Console.WriteLine($"Application.OpenURL: {url}");
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.WriteLine($"[Error  : Unity Log] {message}");
    }
}
