// Stand-in for the Unity engine's SpriteAtlas (UnityEngine.U2D) and the namespaces src only imports (UnityEngine.SceneManagement, UnityEngine.Assertions), written for this project; not Unity's code.
namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        // Sprites are blank placeholders carrying the asked name.
        public Sprite GetSprite(string name) => new Sprite { name = name };
    }
}

namespace UnityEngine.SceneManagement
{
    // Imported only; a type keeps the namespace in the assembly.
    public static class SceneManager { }
}

namespace UnityEngine.Assertions
{
    public static class Assert { }
}
