// Stand-in for the parts of Unity's UnityEngine that the game reads beside its scene objects:
// assets (Sprite, TextAsset, AudioClip), Animator, AudioSource, Camera, Input, Gizmos, Resources,
// PlayerPrefs and the HideInInspector attribute. Nothing is drawn or played: each keeps what it
// was given, so that a host or a test can read it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }

    public class Animator : Component
    {
        private Dictionary<string, bool> bools;
        private List<string> triggers;

        public void SetBool(string name, bool value)
        {
            (bools = bools ?? new Dictionary<string, bool>())[name] = value;
        }

        public bool GetBool(string name)
        {
            return bools != null && bools.ContainsKey(name) && bools[name];
        }

        public void SetTrigger(string name)
        {
            (triggers = triggers ?? new List<string>()).Add(name);
        }

        /// <summary>
        /// Stand-in only: how many times the trigger was set.
        /// </summary>
        public int TriggerCount(string name)
        {
            return triggers == null ? 0 : triggers.Count(x => x == name);
        }
    }

    /// <summary>
    /// Plays nothing: it records each clip it was asked to play.
    /// </summary>
    public class AudioSource : Component
    {
        public readonly List<AudioClip> played = new List<AudioClip>();

        public void PlayOneShot(AudioClip clip)
        {
            played.Add(clip);
        }
    }

    /// <summary>
    /// Screen units are world units.
    /// </summary>
    public class Camera : Component
    {
        public static readonly Camera main = new GameObject("Main Camera").AddComponent<Camera>();

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }
    }

    public static class Input
    {
        /// <summary>
        /// Set by the host, where the finger or the mouse is.
        /// </summary>
        public static Vector3 mousePosition;
    }

    public static class Gizmos
    {
        public static Color color;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    public static class Resources
    {
        /// <summary>
        /// Loads a text asset from the Resources folder beside the binary: path without its
        /// extension, as in Unity. Gives null where there is none.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            var file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            return file == null ? null : new TextAsset(File.ReadAllText(file)) as T;
        }
    }

    /// <summary>
    /// Kept in memory for the run.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0)
        {
            return ints.ContainsKey(key) ? ints[key] : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            ints[key] = value;
        }
    }
}
