// Заглушка Unity (не сам движок и не рендерер): рендереры с блоками свойств, материалы, шейдеры,
// камеры, свет и частицы — только их состояние, ничего не рисуется.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

        /// <summary>
        /// Always returns a new Shader carrying the given name, even when no shader has that name;
        /// Unity's Shader.Find returns null when the shader is not found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        /// <summary>Один id на имя.</summary>
        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out int id)) _ids[name] = id = _ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, float> _floats = new Dictionary<int, float>();

        public Material(Shader shader)
        {
            name = shader != null ? shader.name : "";
        }

        public void SetFloat(string name, float value) => _floats[Shader.PropertyToID(name)] = value;
        /// <summary>
        /// True only after SetFloat has been called on this material; Unity's HasProperty checks
        /// the properties the shader declares, whatever has been set.
        /// </summary>
        public bool HasProperty(int nameID) => _floats.ContainsKey(nameID);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, float> _floats = new Dictionary<int, float>();

        public void SetFloat(int nameID, float value) => _floats[nameID] = value;
        public float GetFloat(int nameID) => _floats.TryGetValue(nameID, out float v) ? v : 0f;
    }

    public class Renderer : Component
    {
        readonly Dictionary<int, float> _block = new Dictionary<int, float>();

        public bool enabled { get; set; } = true;
        public Bounds localBounds { get; set; }
        public Material sharedMaterial { get; set; }

        /// <summary>Мировой AABB локальных границ.</summary>
        public Bounds bounds => Physics.WorldBox(transform, localBounds.center, localBounds.size);

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties._floats.Clear();
            foreach (var kv in _block) properties._floats[kv.Key] = kv.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _block.Clear();
            foreach (var kv in properties._floats) _block[kv.Key] = kv.Value;
        }
    }

    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public float aspect = 16f / 9f;

        /// <summary>Первая включённая камера с тегом MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.Objects)
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    var cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled) return cam;
                }
                return null;
            }
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}
