// Stand-in for UnityEngine (Unity engine): renderers, sprites, meshes, materials, particle systems, canvas and camera. Not Unity's code.
// Nothing is drawn: each type keeps what it is given so that it can be read back.
// Stand-in extras (not in Unity): public parameterless constructors for Material, Sprite and Texture;
// MaterialPropertyBlock getters read back any value set; Sprite's texture can be set (a new Sprite is
// a 1x1 quad centred on its pivot).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;

        private Material currentMaterial;
        private bool materialInstanced;
        // Replaced, never changed in place, so a cloned renderer does not share later changes.
        private Dictionary<string, object> propertyBlock = new Dictionary<string, object>();

        public Material sharedMaterial
        {
            get { return currentMaterial; }
            set
            {
                currentMaterial = value;
                materialInstanced = false;
            }
        }

        // As in Unity: the first read makes a copy of the shared material that this renderer owns.
        public Material material
        {
            get
            {
                if (!materialInstanced && currentMaterial != null)
                {
                    currentMaterial = new Material(currentMaterial);
                    materialInstanced = true;
                }
                return currentMaterial;
            }
            set
            {
                currentMaterial = value;
                materialInstanced = true;
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.values = new Dictionary<string, object>(propertyBlock);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            propertyBlock = new Dictionary<string, object>(properties.values);
        }
    }

    public enum SpriteDrawMode
    {
        Simple,
        Tiled
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public SpriteDrawMode drawMode = SpriteDrawMode.Simple;
        public Vector2 size = Vector2.one;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        public float startWidth = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        private Vector3[] positions = new Vector3[2];

        /// <summary>
        /// Unlike Unity, which reports an error for an index at or past positionCount, this stub
        /// grows the array to fit, so SetPosition(4, p) leaves five positions with the unset ones
        /// at zero.
        /// </summary>
        public void SetPosition(int index, Vector3 position)
        {
            if (index >= positions.Length)
            {
                System.Array.Resize(ref positions, index + 1);
            }
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return positions[index];
        }
    }

    public class TrailRenderer : Renderer
    {
        public bool emitting = true;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Mesh : Object
    {
        /// <summary>
        /// These are plain fields, so reading one gives the stored array itself and editing it in
        /// place changes the mesh, unlike Unity's Mesh, whose getters return copies.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Vector3[] normals = new Vector3[0];
        public Bounds bounds;

        public void RecalculateNormals()
        {
            Vector3[] sums = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                Vector3 u = vertices[b] - vertices[a], w = vertices[c] - vertices[a];
                Vector3 normal = new Vector3(u.y * w.z - u.z * w.y, u.z * w.x - u.x * w.z, u.x * w.y - u.y * w.x);
                sums[a] += normal;
                sums[b] += normal;
                sums[c] += normal;
            }
            for (int i = 0; i < sums.Length; i++)
            {
                sums[i] = sums[i].normalized;
            }
            normals = sums;
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = vertices[0], max = vertices[0];
            foreach (Vector3 v in vertices)
            {
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class Texture : Object
    {
        public int width;
        public int height;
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
        public Texture2D texture { get; set; }
        public Vector2[] vertices { get; } =
        {
            new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f)
        };
        public ushort[] triangles { get; } = { 0, 2, 1, 2, 3, 1 };
        public Vector2[] uv { get; } =
        {
            new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f)
        };
    }

    public class Material : Object
    {
        public Vector2 mainTextureScale = Vector2.one;

        public Material()
        {
        }

        /// <summary>
        /// Only the name and mainTextureScale are copied here, while Unity's copy constructor takes
        /// over the shader and every property of the source.
        /// </summary>
        public Material(Material source)
        {
            name = source.name;
            mainTextureScale = source.mainTextureScale;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public void SetColor(string name, Color value) { values[name] = value; }
        public void SetTexture(string name, Texture value) { values[name] = value; }

        public float GetFloat(string name) { return values.TryGetValue(name, out object v) ? (float)v : 0f; }
        public Vector4 GetVector(string name) { return values.TryGetValue(name, out object v) ? (Vector4)v : default; }
        public Color GetColor(string name) { return values.TryGetValue(name, out object v) ? (Color)v : default; }
        public Texture GetTexture(string name) { return values.TryGetValue(name, out object v) ? (Texture)v : null; }
    }

    public class ParticleSystem : Component
    {
        private bool emissionEnabled = true;
        private bool playing = true;

        public bool isPlaying => playing;

        public EmissionModule emission => new EmissionModule(this);

        public void Stop()
        {
            playing = false;
        }

        // A handle, as in Unity: setting it writes through to its particle system.
        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }
        }
    }

    public class Canvas : Behaviour
    {
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    // Orthographic only: the view is centred on the camera's position, orthographicSize is half its
    // height and aspect its width over height.
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float aspect = 16f / 9f;

        // The enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindAll<Camera>())
                {
                    if (camera.enabled && camera.gameObject.activeInHierarchy && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Unlike Unity, the camera's rotation is not taken into account: only the position offset
        /// is scaled, so a point 5 right of a camera with size 5 and aspect 16/9 gives x = 5 /
        /// 17.78 + 0.5, about 0.78.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 offset = position - transform.position;
            return new Vector3(
                offset.x / (2f * orthographicSize * aspect) + 0.5f,
                offset.y / (2f * orthographicSize) + 0.5f,
                offset.z);
        }
    }
}
