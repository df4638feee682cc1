// Stand-in for the Unity engine's asset types (Sprite, Texture2D, Material, Mesh, AudioClip, TextAsset...) (UnityEngine), written for this project; not Unity's code. Nothing is drawn: they hold values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// Empty here, unlike Unity, which copies pixels from the active render target into the
        /// texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; } = new Rect(0, 0, 100, 100);
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / 100, rect.height / 100, 0));
        /// <summary>
        /// The texture and pivot are dropped here, unlike Unity, whose sprite keeps them, and
        /// bounds are sized at 100 pixels per unit.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { rect = rect };
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        Dictionary<string, object> values = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        Material() { }
        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) ? (float)v : 0;
        public void SetColor(string name, Color value) => values[name] = value;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
    }

    public class AudioClip : Object { }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    [Serializable]
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}
