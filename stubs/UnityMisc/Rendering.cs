// Stand-in for UnityEngine's rendering types (Unity engine, not available here): state only, draws nothing.
namespace UnityEngine
{
    /// <summary>
    /// Keeps texture sizes, sprite textures and colours as plain state; a renderer makes a blank
    /// material on first read.
    /// </summary>
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// Rect and pivot are dropped here, unlike Unity's sprite, which keeps them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture };
        }
    }

    public class Material : Object
    {
        public void SetFloat(string name, float value)
        {
        }

        public void SetVector(string name, Vector4 value)
        {
        }
    }

    public class Renderer : Component
    {
        Material m_Material;

        public Material material { get => m_Material ?? (m_Material = new Material()); set => m_Material = value; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    public class LineRenderer : Renderer
    {
        public void SetPosition(int index, Vector3 position)
        {
        }
    }

    public class TrailRenderer : Renderer
    {
        public void Clear()
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}
