// Stand-in for Unity's built-in components and assets (UnityEngine): Camera, Physics2D and 2D
// colliders, renderers, TextMesh, audio, animation, Sprite, Texture/Texture2D, TextAsset. They hold
// their values; nothing is drawn, played or simulated.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;

        // The first enabled camera on an active object tagged MainCamera (the game asks for it
        // only while the board, which holds it, is shown).
        public static Camera main
        {
            get
            {
                foreach (GameObject go in EngineHost.AllObjects)
                    if (go.activeInHierarchy && go.tag == "MainCamera")
                        foreach (Component c in go.components) if (c is Camera cam && cam.enabled) return cam;
                return null;
            }
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        // A point cast (as the game does it, direction zero): the first enabled box collider on an
        // active object of a layer in the mask whose box holds the point.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            foreach (GameObject go in EngineHost.AllObjects)
            {
                BoxCollider2D box = go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0 ? go.GetComponent<BoxCollider2D>() : null;
                Vector3 p = go.transform.position;
                if (box != null && box.enabled && System.Math.Abs(origin.x - p.x) <= box.size.x / 2 && System.Math.Abs(origin.y - p.y) <= box.size.y / 2)
                    return new RaycastHit2D { collider = box };
            }
            return default;
        }
    }

    public abstract class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);
    }

    public abstract class Renderer : Component { }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) { }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture.name };
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; }
    }

    public class TextAsset : Object { }
}
