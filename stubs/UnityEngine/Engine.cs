// Stand-in for the Unity engine's physics, input, time, camera, audio, animation, scenes and small services.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public abstract Bounds bounds { get; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        /// <summary>
        /// The box is the axis-aligned hull of the rotated collider, so queries see a larger shape
        /// than Unity's exact oriented box.
        /// </summary>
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

        internal static bool Intersects(Bounds a, Bounds b) => Enumerable.Range(0, 3).All(i => a.min[i] < b.max[i] && b.min[i] < a.max[i]);

        /// <summary>Nothing to do: the boxes are read from the transforms at each query.</summary>
        public static void SyncTransforms()
        {
        }

        /// <summary>
        /// This tests the axis-aligned hull of both boxes, not the exact rotated shapes as Unity
        /// does.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            var box = WorldBox(center, halfExtents, orientation);
            return Object.FindObjectsOfType<Collider>().Where(c => (layerMask & 1 << c.gameObject.layer) != 0 && Intersects(box, c.bounds)).ToArray();
        }

        /// <summary>The nearest box that the ray enters; boxes holding the origin are left out.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            var (nearest, d) = (maxDistance, direction.normalized);
            foreach (var box in Object.FindObjectsOfType<Collider>().Select(c => c.bounds).Where(b => !Intersects(b, new Bounds(origin, Vector3.zero))))
            {
                var (enter, exit) = (0f, float.MaxValue);
                for (int i = 0; i < 3; i++)
                {
                    var (t1, t2) = ((box.min[i] - origin[i]) / d[i], (box.max[i] - origin[i]) / d[i]);
                    enter = float.IsNaN(t1) ? enter : Math.Max(enter, Math.Min(t1, t2));
                    exit = float.IsNaN(t2) ? exit : Math.Min(exit, Math.Max(t1, t2));
                }
                if (enter <= exit && enter < nearest)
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
        /// <summary>
        /// Only "Area" (8) and "Default" (0) are known here, while Unity reads the project's layer
        /// settings.
        /// </summary>
        public static int NameToLayer(string layerName) => layerName == "Area" ? 8 : layerName == "Default" ? 0 : -1;
    }

    public enum KeyCode
    {
        A, D, S, W, Escape, Mouse0
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => PlayerLoop.Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => PlayerLoop.Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => PlayerLoop.Up.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        public static float GetAxis(string axisName)
        {
            float Held(KeyCode key) => GetKey(key) ? 1 : 0;
            // Axes jump straight to -1, 0 or 1, without Unity's gravity and sensitivity smoothing.
            // Any name other than "Mouse X" or "Horizontal" reads W and S.
            return axisName == "Mouse X" ? PlayerLoop.MouseX : axisName == "Horizontal" ? Held(KeyCode.D) - Held(KeyCode.A) : Held(KeyCode.W) - Held(KeyCode.S);
        }
    }

    public static class Time
    {
        /// <summary>
        /// This is fixed at a sixtieth of a second rather than the measured frame time.
        /// </summary>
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
        /// <summary>
        /// Values live only in memory for the process, unlike Unity, which saves them between runs.
        /// </summary>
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
