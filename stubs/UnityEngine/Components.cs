// Stand-in for the Unity engine's built-in components (Renderer, SpriteRenderer, Camera, Canvas, CanvasGroup, AudioSource, ParticleSystem, Animator...) (UnityEngine), written for this project; not Unity's code. Nothing is drawn or heard: they hold values.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m;
        public Material sharedMaterial { get => m ??= new Material((Shader)null); set => m = value; }
        /// <summary>
        /// Returns the shared material itself, whereas Unity's material getter gives the renderer
        /// its own copy.
        /// </summary>
        public Material material { get => sharedMaterial; set => m = value; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Any camera found counts here, whereas Unity picks an enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();
        public RenderTexture targetTexture { get; set; }
        public float aspect => (float)Screen.width / Screen.height;
        public void Render() { }
    }

    public sealed class Canvas : Behaviour { }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public void Play() { }
        public void Stop() { }
    }

    public sealed class ParticleSystem : Component
    {
        public void Play() { }
    }

    public sealed class Animator : Behaviour
    {
        public void Play(string stateName) { }
    }

    public sealed class Animation : Behaviour { }

    public class BoxCollider2D : Behaviour
    {
        public bool isTrigger { get; set; }
    }
}
