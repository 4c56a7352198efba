// Stand-in for the engine's rendering, audio and animation components: Camera (with the ray through a
// screen point), Mesh, Material, Sprite, Renderer, MeshRenderer, SkinnedMeshRenderer, SpriteRenderer,
// Light, AudioClip, AudioSource, Animator, AnimatorStateInfo, ParticleSystem, ParticleCollisionEvent.
// They keep what the scripts tell them; nothing is drawn, played or animated.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>The stand-in's fixed screen size.</summary>
        public const float ScreenWidth = 1280, ScreenHeight = 720;
        public float fieldOfView = 60;
        public Rect rect = new Rect(0, 0, 1, 1);

        /// <summary>The first active enabled camera tagged "MainCamera".</summary>
        public static Camera main => Engine.Live().Where(g => g.tag == "MainCamera" && g.activeInHierarchy)
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        float TanHalf => Mathf.Sin(fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>A perspective ray from the camera through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 p)
        {
            float aspect = ScreenWidth / ScreenHeight;
            float nx = (p.x / ScreenWidth) * 2f - 1f, ny = (p.y / ScreenHeight) * 2f - 1f;
            Vector3 local = new Vector3(nx * TanHalf * aspect, ny * TanHalf, 1f);
            return new Ray(transform.position, transform.TransformDirection(local));
        }

        /// <summary>The screen point of a world point, the inverse of ScreenPointToRay (z is the depth).</summary>
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float aspect = ScreenWidth / ScreenHeight;
            float nx = local.x / (local.z * TanHalf * aspect), ny = local.y / (local.z * TanHalf);
            return new Vector3((nx + 1f) * 0.5f * ScreenWidth, (ny + 1f) * 0.5f * ScreenHeight, local.z);
        }
    }

    public class Mesh : Object
    {
        public Mesh(string name) { this.name = name; }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material(string name) { this.name = name; }
        public Material(Material source) { name = source.name; color = source.color; }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        bool _instanced;

        /// <summary>The renderer's own copy of its material, made on first use, as the engine does.</summary>
        public Material material
        {
            get
            {
                if (!_instanced && sharedMaterial != null) { sharedMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" }; }
                _instanced = true;
                return sharedMaterial;
            }
            set { sharedMaterial = value; _instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Light : Behaviour
    {
        public float intensity = 1;
        public Color color = Color.white;
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool loop;
        public bool isPlaying { get; private set; }
        /// <summary>Every clip played with PlayOneShot, in order.</summary>
        public readonly List<AudioClip> OneShots = new List<AudioClip>();
        public int PlayCount { get; private set; }

        public void Play() { isPlaying = true; PlayCount++; }
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) => OneShots.Add(clip);
        public void PlayOneShot(AudioClip clip, float volumeScale) => OneShots.Add(clip);
    }

    public struct AnimatorStateInfo
    {
        internal string _name;
        public bool IsName(string name) => _name == name;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        /// <summary>Every trigger set, in order.</summary>
        public readonly List<string> Triggers = new List<string>();
        public string CurrentState = "";

        public void SetFloat(string name, float value) => _parameters[name] = value;
        public void SetBool(string name, bool value) => _parameters[name] = value;
        public void SetTrigger(string name) => Triggers.Add(name);
        public bool GetBool(string name) => _parameters.TryGetValue(name, out object v) && (bool)v;
        public float GetFloat(string name) => _parameters.TryGetValue(name, out object v) ? (float)v : 0;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { _name = CurrentState };
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection;
        public Vector3 velocity;
        public Component colliderComponent;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public int PlayCount { get; private set; }
        /// <summary>Host-facing: what GetCollisionEvents reports for a collision with an object.</summary>
        public readonly Dictionary<GameObject, List<ParticleCollisionEvent>> CollisionEvents = new Dictionary<GameObject, List<ParticleCollisionEvent>>();

        public void Play() => Play(true);
        public void Play(bool withChildren) { isPlaying = true; PlayCount++; }
        public void Stop() => isPlaying = false;
        public void Stop(bool withChildren) => isPlaying = false;

        public int GetCollisionEvents(GameObject other, List<ParticleCollisionEvent> events)
        {
            events.Clear();
            if (CollisionEvents.TryGetValue(other, out var list)) events.AddRange(list);
            return events.Count;
        }
    }
}
