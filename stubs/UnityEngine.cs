// Stand-in for the Unity engine (UnityEngine): only the members that src/ and the example call.
// Engine is the stand-in's own part of the player loop: the host registers its scenes there and runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public static Color red => new Color { r = 1, a = 1 };
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class Sprite
    {
        public string name;
    }

    public class TextAsset
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public class WaitForSeconds
    {
        public readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation
    {
        readonly System.Threading.Tasks.Task work;

        public AsyncOperation(System.Threading.Tasks.Task work)
        {
            this.work = work;
        }

        public bool isDone => work.IsCompleted;
    }

    public class GameObject
    {
        public string name;
        public readonly Transform transform;
        readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.objects.Add(this);
        }

        public GameObject gameObject => this;
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() => Add(new T());

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>()
        {
            // Inactive children are searched as well, unlike Unity's GetComponentInChildren<T>(),
            // which by default skips inactive children.
            return GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }

        T Add<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        // A copy with its children and their components; run-time listeners stay behind (Button.Copy).
        internal GameObject Copy()
        {
            var copy = new GameObject(name) { activeSelf = activeSelf };
            copy.transform.position = transform.position;
            foreach (var component in components)
            {
                copy.Add(component.Copy());
            }
            foreach (var child in transform.children)
            {
                child.gameObject.Copy().transform.SetParent(copy.transform);
            }
            return copy;
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// The copy keeps the original's name and its behaviours get no Awake and no queued Start,
        /// while Unity names the copy with a "(Clone)" suffix and runs Awake and then Start on its
        /// active behaviours.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = original.Copy();
            copy.transform.SetParent(parent);
            return copy;
        }

        // Takes effect at the end of the frame, or once t seconds of game time have passed.
        public static void Destroy(GameObject obj, float t = 0) => Engine.Destroy(obj, Engine.time + t);

        /// <summary>
        /// Returns components on inactive objects too, while Unity's FindObjectOfType&lt;T&gt;()
        /// skips inactive objects.
        /// </summary>
        public static T FindObjectOfType<T>() => Engine.objects.Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);

        internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector2 position;

        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// position is one stored value that is never recomputed, so there is no world position to
        /// keep as in Unity's SetParent(parent).
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Starts even on an inactive object and keeps running after SetActive(false), while Unity
        /// refuses the first with an error and stops coroutines on the second.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    // Belongs to the renderer: keeps the state it was told to play.
    public class Animator : Component
    {
        public string state;

        public void Play(string stateName) => state = stateName;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        public static void Quit() => Engine.quit = true;
    }

    // Kept in one small file of key=value lines, written by Save.
    public static class PlayerPrefs
    {
        const string file = "PlayerPrefs.txt";
        static readonly Dictionary<string, string> values = File.Exists(file)
            ? File.ReadAllLines(file).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue) => values.TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetString(string key, string value) => values[key] = value;

        public static bool HasKey(string key) => values.ContainsKey(key);

        public static void DeleteAll() => values.Clear();

        public static void Save() => File.WriteAllLines(file, values.Select(p => p.Key + "=" + p.Value));
    }

    public static class Engine
    {
        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public object wait;
            public float since;
        }

        public static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        public static readonly List<GameObject> objects = new List<GameObject>();
        public static int scene = -1;
        public static float time;
        public static bool quit;
        internal static int sceneToLoad = -1;
        static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<(GameObject obj, float at)> doomed = new List<(GameObject, float)>();

        public static bool waiting => toStart.Count + routines.Count + doomed.Count > 0 || sceneToLoad >= 0;

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body) => Step(new Routine { owner = owner, body = body });

        internal static void Destroy(GameObject obj, float at) => doomed.Add((obj, at));

        // One frame of dt seconds: Start for new behaviours, then the coroutines whose wait is over.
        public static void Frame(float dt)
        {
            time += dt;
            var ready = routines.Where(Ready).ToList();
            foreach (var behaviour in toStart.ToList())
            {
                toStart.Remove(behaviour);
                if (Call(behaviour, "Start") is IEnumerator body)
                {
                    StartCoroutine(behaviour, body);
                }
            }
            foreach (var routine in ready.Where(routines.Contains))
            {
                Step(routine);
            }
            EndFrame();
        }

        // Destroys what is due, then loads the scene asked for: the old one goes, the new one is built and awoken.
        public static void EndFrame()
        {
            foreach (var d in doomed.Where(d => d.at <= time).ToList())
            {
                doomed.Remove(d);
                d.obj.transform.SetParent(null);
                Forget(d.obj);
            }
            if (sceneToLoad < 0)
            {
                return;
            }
            objects.Clear();
            toStart.Clear();
            routines.Clear();
            doomed.Clear();
            scene = sceneToLoad;
            sceneToLoad = -1;
            scenes[scene]();
            var built = objects.SelectMany(o => o.GetComponents<MonoBehaviour>()).ToList();
            built.ForEach(b => Call(b, "Awake"));
            toStart.AddRange(built);
        }

        static object Call(MonoBehaviour behaviour, string method)
        {
            return behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
        }

        /// <summary>
        /// A yielded IEnumerator or Coroutine is treated like null and resumes next frame, while
        /// Unity waits for such a nested coroutine to finish.
        /// </summary>
        static bool Ready(Routine routine) => routine.wait switch
        {
            WaitForSeconds w => time >= routine.since + w.seconds,
            AsyncOperation operation => operation.isDone,
            _ => true,
        };

        static void Step(Routine routine)
        {
            routines.Remove(routine);
            if (routine.body.MoveNext())
            {
                routine.wait = routine.body.Current;
                routine.since = time;
                routines.Add(routine);
            }
        }

        static void Forget(GameObject obj)
        {
            objects.Remove(obj);
            routines.RemoveAll(r => r.owner.gameObject == obj);
            toStart.RemoveAll(b => b.gameObject == obj);
            foreach (var child in obj.transform.children)
            {
                Forget(child.gameObject);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Engine.sceneToLoad = sceneBuildIndex;
    }
}
