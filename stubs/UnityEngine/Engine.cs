// Plain stand-in for the Unity engine's player loop, time, input and scene loading: not the
// engine, only what the game's scripts and their host call, doing its plain work.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the engine: the world of objects and the frame loop that runs it.
    /// </summary>
    public static class Engine
    {
        internal static List<GameObject> world = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static HashSet<(BoxCollider2D, BoxCollider2D)> touching = new HashSet<(BoxCollider2D, BoxCollider2D)>();
        internal static int scene = -1;
        // Builds the scene with the given index into the cleared world.
        public static Action<int> loadScene;
        public static bool quit;

        public static void Reset()
        {
            world.Clear();
            behaviours.Clear();
            touching.Clear();
            Input.Reset();
            Time.timeScale = 1;
            scene = -1;
            quit = false;
        }

        // One frame of 1/60 s.
        public static void Frame()
        {
            Time.deltaTime = Time.timeScale / 60f;
            Input.NextFrame();
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.started)
                {
                    b.started = true;
                    // Start runs here even on a behaviour whose enabled is false, unlike Unity,
                    // which waits until the script is enabled.
                    Call(b, "Start");
                }
            }
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.enabled && !b.gameObject.destroyed)
                {
                    Call(b, "Update");
                }
            }
            foreach (Rigidbody2D rb in All<Rigidbody2D>())
            {
                // Bodies move only by their velocity, with no gravity, unlike Unity, where a
                // default dynamic Rigidbody2D falls under Physics2D.gravity.
                rb.transform.position += (Vector3)rb.velocity * Time.deltaTime;
            }
            Triggers();
            world.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.gameObject.destroyed);
            if (scene >= 0)
            {
                int index = scene;
                world.Clear();
                behaviours.Clear();
                scene = -1;
                loadScene(index);
            }
        }

        internal static List<T> All<T>()
        {
            return world.SelectMany(g => g.components.OfType<T>()).ToList();
        }

        private static void Call(MonoBehaviour b, string method, params object[] args)
        {
            b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, args);
        }

        // Sends OnTriggerEnter2D to both objects when two boxes, one a trigger, start to overlap.
        private static void Triggers()
        {
            List<BoxCollider2D> boxes = All<BoxCollider2D>();
            HashSet<(BoxCollider2D, BoxCollider2D)> now = new HashSet<(BoxCollider2D, BoxCollider2D)>();
            for (int i = 0; i < boxes.Count; i++)
            {
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    BoxCollider2D a = boxes[i], b = boxes[j];
                    Vector3 d = a.center - b.center;
                    if (Math.Abs(d.x) * 2 < a.size.x + b.size.x && Math.Abs(d.y) * 2 < a.size.y + b.size.y)
                    {
                        now.Add((a, b));
                        // Trigger messages go out with no check for a Rigidbody2D, unlike Unity,
                        // which needs one on at least one of the two objects.
                        if (!touching.Contains((a, b)) && (a.isTrigger || b.isTrigger))
                        {
                            a.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(m => Call(m, "OnTriggerEnter2D", b));
                            b.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(m => Call(m, "OnTriggerEnter2D", a));
                        }
                    }
                }
            }
            touching = now;
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float timeScale = 1;
    }

    public static class Input
    {
        private static HashSet<string> held = new HashSet<string>();
        private static HashSet<string> down = new HashSet<string>();
        private static HashSet<string> next = new HashSet<string>();
        private static Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetButton(string name) => held.Contains(name);
        public static bool GetButtonDown(string name) => down.Contains(name);
        public static bool GetKeyDown(string name) => down.Contains(name);
        public static float GetAxis(string name) => axes.GetValueOrDefault(name);

        // The host's side: what the player holds, presses for one frame, or tilts.
        public static void Hold(string name)
        {
            if (held.Add(name))
            {
                next.Add(name);
            }
        }
        public static void Release(string name) => held.Remove(name);
        public static void Press(string name) => next.Add(name);
        public static void SetAxis(string name, float value) => axes[name] = value;

        internal static void NextFrame()
        {
            down = next;
            next = new HashSet<string>();
        }
        internal static void Reset()
        {
            held.Clear();
            down.Clear();
            next.Clear();
            axes.Clear();
        }
    }

    public static class Application
    {
        /// <summary>
        /// Quit only sets the flag that the host's loops check, unlike Unity, which shuts the
        /// player down.
        /// </summary>
        public static void Quit() => Engine.quit = true;
    }

    public static class Physics2D
    {
        // Every box that the segment crosses, nearest first.
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (BoxCollider2D box in Engine.All<BoxCollider2D>())
            {
                float near = 0, far = distance;
                Vector3 c = box.center;
                if (Slab(origin.x, direction.x, c.x, box.size.x, ref near, ref far) && Slab(origin.y, direction.y, c.y, box.size.y, ref near, ref far))
                {
                    hits.Add(new RaycastHit2D { transform = box.transform, distance = near });
                }
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        private static bool Slab(float origin, float dir, float centre, float size, ref float near, ref float far)
        {
            float lo = centre - size / 2 - origin, hi = centre + size / 2 - origin;
            if (dir == 0)
            {
                return lo <= 0 && hi >= 0;
            }
            near = Math.Max(near, Math.Min(lo / dir, hi / dir));
            far = Math.Min(far, Math.Max(lo / dir, hi / dir));
            return near <= far;
        }
    }

    public struct RaycastHit2D
    {
        public Transform transform;
        public float distance;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int index) => Engine.scene = index;
    }
}
