// Stand-in for the rest of Unity that the scripts call: Random, Input, PlayerPrefs, Debug, AudioSource,
// Camera, Sprite, Texture and NavMeshAgent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random _random = new System.Random(1);

        internal static void Reset() => _random = new System.Random(1);

        /// <summary>max is excluded.</summary>
        public static int Range(int min, int max) => max <= min ? min : _random.Next(min, max);

        /// <summary>Both ends included.</summary>
        public static float Range(float min, float max) => min + (float)(_random.Next(0, 1000001) / 1000000.0) * (max - min);
    }

    public static class Input
    {
        /// <summary>The device's tilt, set by the host.</summary>
        public static Vector3 acceleration { get; set; }
    }

    /// <summary>Kept in memory, and in a file once the host names one.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> _values = new Dictionary<string, int>();
        static string _file;

        /// <summary>Stand-in only: reads the saved values from file (none when null) and saves there from now on.</summary>
        public static void Load(string file)
        {
            _values.Clear();
            _file = file;
            if (file == null || !File.Exists(file)) return;
            foreach (var line in File.ReadAllLines(file))
            {
                int tab = line.LastIndexOf('\t');
                if (tab > 0 && int.TryParse(line.Substring(tab + 1), out int value)) _values[line.Substring(0, tab)] = value;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => _values.TryGetValue(key, out int value) ? value : defaultValue;

        public static void SetInt(string key, int value)
        {
            _values[key] = value;
            if (_file != null) File.WriteAllLines(_file, _values.Select(pair => pair.Key + "\t" + pair.Value));
        }
    }

    public static class Debug
    {
        /// <summary>A line on standard error: the player's log.</summary>
        public static void Log(object message) => Console.Error.WriteLine(message);

        /// <summary>Draws nothing: there is no renderer.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public class AudioSource : Component
    {
        public float volume = 1;
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
        public void Stop() => isPlaying = false;
    }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main => Engine.Objects.Where(o => o.activeInHierarchy && o.tag == "MainCamera")
            .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
    }

    /// <summary>A blank placeholder with a name.</summary>
    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    /// <summary>A blank placeholder with a name.</summary>
    public class Texture : Object
    {
        public Texture(string name) { this.name = name; }
    }

    /// <summary>Moves its object straight at the destination each frame.</summary>
    public class NavMeshAgent : Behaviour
    {
        public Vector3 destination;
        public float speed = 3.5f;
        public Vector3 desiredVelocity { get; private set; }

        internal override void EngineUpdate()
        {
            Vector3 toGo = destination - transform.position;
            float step = Math.Min(speed * Time.deltaTime, toGo.magnitude);
            desiredVelocity = toGo.magnitude > 1e-4f ? toGo.normalized * speed : Vector3.zero;
            transform.position += toGo.normalized * step;
        }
    }
}
