// Stand-in for Unity's rendering classes (Renderer and its kinds, Material, Sprite, Light, Gizmos): plain data holders, nothing is drawn.
namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = Color.white;

        /// <summary>The renderer whose .material made this copy (see Renderer.material).</summary>
        internal Renderer instanceOwner;

        public Material() { }

        public Material(Material source)
        {
            name = source.name + " (Instance)";
            color = source.color;
        }
    }

    public class Sprite : Object { }

    public class Renderer : Component
    {
        public bool enabled = true;

        /// <summary>The material set by the scene or prefab, possibly shared between renderers.</summary>
        public Material sharedMaterial;

        /// <summary>
        /// As in Unity, the first read gives this renderer its own copy of the shared material (a
        /// new one when none is set), so changing it affects this renderer only; a renderer cloned
        /// by Instantiate makes its own copy in turn.
        /// </summary>
        public Material material
        {
            get
            {
                if (ReferenceEquals(sharedMaterial, null) || !ReferenceEquals(sharedMaterial.instanceOwner, this))
                {
                    sharedMaterial = ReferenceEquals(sharedMaterial, null) ? new Material() : new Material(sharedMaterial);
                    sharedMaterial.instanceOwner = this;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Vector2 size = new Vector2(1f, 1f);
    }

    public class LineRenderer : Renderer
    {
        public float startWidth = 1f;
        public float endWidth = 1f;

        /// <summary>Unity's default line has two points.</summary>
        public Vector3[] positions = new Vector3[2];

        /// <summary>Resizing keeps the existing points, as in Unity.</summary>
        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, System.Math.Max(0, value)); }
        }

        /// <summary>An index outside positionCount is reported and ignored, as in Unity.</summary>
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            positions[index] = position;
        }

        public Vector3 GetPosition(int index) { return positions[index]; }
    }

    public class Light : Behaviour { }

    /// <summary>Editor drawing: only the colour is kept.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
