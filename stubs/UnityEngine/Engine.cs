// Stand-in for the Unity engine's physics, input, time, camera, audio, animation, scenes and small services.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        public override Bounds bounds => Physics.WorldBox(transform.position + transform.rotation * center, size / 2, transform.rotation);
    }

    public class Rigidbody : Component
    {
    }

    public class Collision
    {
        public GameObject gameObject;
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class Physics
    {
        internal static Bounds WorldBox(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
            var extents = Abs(orientation * new Vector3(halfExtents.x, 0, 0)) + Abs(orientation * new Vector3(0, halfExtents.y, 0)) + Abs(orientation * new Vector3(0, 0, halfExtents.z));
            return new Bounds(center, extents * 2);
        }

        internal static bool Intersects(Bounds a, Bounds b)
        {
            return a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y && a.min.z < b.max.z && b.min.z < a.max.z;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            var box = WorldBox(center, halfExtents, orientation);
            return Object.FindObjectsOfType<Collider>().Where(c => (layerMask & 1 << c.gameObject.layer) != 0 && Intersects(box, c.bounds)).ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            var nearest = maxDistance;
            var d = direction.normalized;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                var (enter, exit) = (0f, float.MaxValue);
                var (o, lo, hi) = (new[] { origin.x, origin.y, origin.z }, new[] { c.bounds.min.x, c.bounds.min.y, c.bounds.min.z }, new[] { c.bounds.max.x, c.bounds.max.y, c.bounds.max.z });
                var dir = new[] { d.x, d.y, d.z };
                var outside = false;
                for (int i = 0; i < 3; i++)
                {
                    outside |= o[i] < lo[i] || o[i] > hi[i];
                    var (t1, t2) = ((lo[i] - o[i]) / dir[i], (hi[i] - o[i]) / dir[i]);
                    enter = Math.Max(enter, float.IsNaN(t1) ? 0 : Math.Min(t1, t2));
                    exit = Math.Min(exit, float.IsNaN(t2) ? float.MaxValue : Math.Max(t1, t2));
                }
                if (outside && enter <= exit && enter <= nearest)
                {
                    nearest = enter;
                    hitInfo.point = origin + d * enter;
                }
            }
            return nearest < maxDistance;
        }
    }

    public static class LayerMask
    {
        public static int NameToLayer(string layerName) => layerName == "Area" ? 8 : layerName == "Default" ? 0 : -1;
    }

    public enum KeyCode
    {
        A, D, S, W, Escape, Mouse0
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => PlayerLoop.held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => PlayerLoop.down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => PlayerLoop.up.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        public static float GetAxis(string axisName)
        {
            float Held(KeyCode key) => GetKey(key) ? 1 : 0;
            return axisName == "Mouse X" ? PlayerLoop.mouseX : axisName == "Horizontal" ? Held(KeyCode.D) - Held(KeyCode.A) : Held(KeyCode.W) - Held(KeyCode.S);
        }
    }

    public static class Time
    {
        public static float deltaTime => 1 / 60f;
        public static float time { get; internal set; }
    }

    public enum CursorLockMode
    {
        None, Locked, Confined
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }
    }

    public class Camera : Component
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.gameObject.CompareTag("MainCamera"));
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => PlayerLoop.Resources.GetValueOrDefault(path) as T;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            Console.WriteLine("sound " + clip.name);
        }
    }

    public class Animator : Component
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.GetValueOrDefault(name);
        public IEnumerable<string> TrueBools => bools.Where(b => b.Value).Select(b => b.Key);
    }

    public static class GUILayout
    {
        public static void Label(string text) => PlayerLoop.Labels.Add(text);
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static void SetString(string key, string value) => strings[key] = value;
        public static string GetString(string key) => strings.GetValueOrDefault(key, "");
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class SerializeField : Attribute
    {
    }

    public class HideInInspector : Attribute
    {
    }

    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => PlayerLoop.sceneToLoad = sceneName;
    }
}
