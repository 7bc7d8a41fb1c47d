// Stand-in for UnityEngine rendering types (Renderer, Mesh, Material, Shader, Texture, Light, LineRenderer, Graphics): they keep the state the code sets; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Renderers, meshes, materials and textures hand back whatever the code assigns, and many
    /// array properties are cloned on the way in and out. A renderer's materials getter replaces
    /// its shared list with per-renderer copies once, until shared materials are set again. A mesh
    /// keeps its triangles per submesh.
    /// </summary>
    public class Renderer : Component
    {
        private Material[] _sharedMaterials = new Material[0];
        private Material[] _instanceMaterials;

        public bool enabled = true;
        public int lightmapIndex = -1;
        public Vector4 lightmapTilingOffset = new Vector4(1f, 1f, 0f, 0f);
        public bool useLightProbes;

        public Material sharedMaterial
        {
            get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
            set
            {
                if (_sharedMaterials.Length == 0)
                {
                    _sharedMaterials = new Material[1];
                }
                _sharedMaterials[0] = value;
                _instanceMaterials = null;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])_sharedMaterials.Clone(); }
            set
            {
                _sharedMaterials = value == null ? new Material[0] : (Material[])value.Clone();
                _instanceMaterials = null;
            }
        }

        public Material material
        {
            get
            {
                Material[] all = materials;
                return all.Length > 0 ? all[0] : null;
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                if (_instanceMaterials == null)
                {
                    if (_sharedMaterials.Length == 0)
                    {
                        _sharedMaterials = new[] { new Material((Shader)null) { name = "Default-Diffuse" } };
                    }
                    _instanceMaterials = new Material[_sharedMaterials.Length];
                    for (int i = 0; i < _sharedMaterials.Length; i++)
                    {
                        _instanceMaterials[i] = _sharedMaterials[i] == null ? null : new Material(_sharedMaterials[i]) { name = _sharedMaterials[i].name + " (Instance)" };
                    }
                    _sharedMaterials = (Material[])_instanceMaterials.Clone();
                }
                return (Material[])_instanceMaterials.Clone();
            }
            set { sharedMaterials = value; }
        }

        internal override void CopyStateFrom(Component source)
        {
            _instanceMaterials = null;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones = new Transform[0];
        public Mesh sharedMesh;
        public bool updateWhenOffscreen;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        /// <summary>
        /// Unity's mesh getter duplicates an assigned shared mesh for this filter, but this stub
        /// returns the shared mesh itself, so edits made through it reach every holder of that
        /// mesh. The stub only replaces a missing mesh with a new empty one.
        /// </summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null)
                {
                    sharedMesh = new Mesh();
                }
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }

    public struct BoneWeight
    {
        public int boneIndex0;
        public int boneIndex1;
        public int boneIndex2;
        public int boneIndex3;
    }

    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private List<int[]> _subMeshes = new List<int[]> { new int[0] };

        public Vector3[] normals = new Vector3[0];
        public Vector4[] tangents = new Vector4[0];
        public Vector2[] uv = new Vector2[0];
        public Vector2[] uv2 = new Vector2[0];
        public Color[] colors = new Color[0];
        public Matrix4x4[] bindposes = new Matrix4x4[0];
        public BoneWeight[] boneWeights = new BoneWeight[0];
        public Bounds bounds;

        public Mesh()
        {
            name = "";
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set { _vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector2[] uv1
        {
            get { return uv2; }
            set { uv2 = value; }
        }

        public int vertexCount { get { return _vertices.Length; } }

        public int subMeshCount
        {
            get { return _subMeshes.Count; }
            set
            {
                while (_subMeshes.Count < value)
                {
                    _subMeshes.Add(new int[0]);
                }
                while (_subMeshes.Count > value && _subMeshes.Count > 1)
                {
                    _subMeshes.RemoveAt(_subMeshes.Count - 1);
                }
            }
        }

        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] subMesh in _subMeshes)
                {
                    all.AddRange(subMesh);
                }
                return all.ToArray();
            }
            set
            {
                _subMeshes = new List<int[]> { value == null ? new int[0] : (int[])value.Clone() };
            }
        }

        public int[] GetTriangles(int submesh)
        {
            return (int[])_subMeshes[submesh].Clone();
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            subMeshCount = Math.Max(subMeshCount, submesh + 1);
            _subMeshes[submesh] = triangles == null ? new int[0] : (int[])triangles.Clone();
        }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _subMeshes = new List<int[]> { new int[0] };
            normals = new Vector3[0];
            tangents = new Vector4[0];
            uv = new Vector2[0];
            uv2 = new Vector2[0];
            colors = new Color[0];
            bindposes = new Matrix4x4[0];
            boneWeights = new BoneWeight[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        /// <summary>
        /// Does nothing here, while Unity reorders the mesh data for rendering.
        /// </summary>
        public void Optimize()
        {
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader with the given name, even for a name that matches no shader,
        /// whereas Unity returns null when it finds no shader.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }

        /// <summary>
        /// This stub ignores keyword and global property calls, which change global shader state in
        /// Unity.
        /// </summary>
        public static void EnableKeyword(string keyword)
        {
        }

        public static void DisableKeyword(string keyword)
        {
        }

        public static void SetGlobalFloat(string propertyName, float value)
        {
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();

        public Shader shader;
        public int renderQueue = 2000;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
            _colors["_Color"] = Color.white;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            CopyPropertiesFromMaterial(source);
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            Copy(mat._colors, _colors);
            Copy(mat._floats, _floats);
            Copy(mat._vectors, _vectors);
            Copy(mat._textures, _textures);
            Copy(mat._offsets, _offsets);
        }

        private static void Copy<T>(Dictionary<string, T> from, Dictionary<string, T> to)
        {
            to.Clear();
            foreach (KeyValuePair<string, T> pair in from)
            {
                to[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Looks only at properties set on this material, plus _Color, which the shader constructor
        /// sets, whereas Unity answers from the shader's property list.
        /// </summary>
        public bool HasProperty(string propertyName)
        {
            return _colors.ContainsKey(propertyName) || _floats.ContainsKey(propertyName) || _vectors.ContainsKey(propertyName) || _textures.ContainsKey(propertyName);
        }

        public void SetColor(string propertyName, Color color) { _colors[propertyName] = color; }
        public Color GetColor(string propertyName) { Color c; return _colors.TryGetValue(propertyName, out c) ? c : new Color(0f, 0f, 0f, 0f); }
        public void SetFloat(string propertyName, float value) { _floats[propertyName] = value; }
        public void SetVector(string propertyName, Vector4 vector) { _vectors[propertyName] = vector; }
        public void SetTexture(string propertyName, Texture texture) { _textures[propertyName] = texture; }
        public Texture GetTexture(string propertyName) { Texture t; return _textures.TryGetValue(propertyName, out t) ? t : null; }
        public void SetTextureOffset(string propertyName, Vector2 offset) { _offsets[propertyName] = offset; }
        public Vector2 GetTextureOffset(string propertyName) { Vector2 v; return _offsets.TryGetValue(propertyName, out v) ? v : Vector2.zero; }
    }

    public class Texture : Object
    {
        private int _width;
        private int _height;

        public virtual int width { get { return _width; } set { _width = value; } }
        public virtual int height { get { return _height; } set { _height = value; } }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        internal Texture2D()
        {
        }
    }

    public class RenderTexture : Texture
    {
        public int depth;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Both overloads leave dest untouched, whereas Unity draws source into dest, through the
        /// material's pass in the second overload.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
        }
    }

    public sealed class Flare : Object
    {
    }

    public sealed class Light : Behaviour
    {
        public Flare flare;
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public float startWidth { get; private set; } = 1f;
        public float endWidth { get; private set; } = 1f;

        public void SetVertexCount(int count)
        {
            Array.Resize(ref _positions, Math.Max(0, count));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= _positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            _positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return _positions[index];
        }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }

        internal override void CopyStateFrom(Component source)
        {
            base.CopyStateFrom(source);
            _positions = (Vector3[])((LineRenderer)source)._positions.Clone();
        }
    }
}
