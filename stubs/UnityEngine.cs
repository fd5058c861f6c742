// Stand-in for the Unity engine: only the members the game calls, doing the plain work behind each.
// Unity itself is not rebuilt; the example host plays its part.
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public class MonoBehaviour
    {
    }

    public class GameObject
    {
        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Only flips the flag; Unity also changes activeInHierarchy for the children and runs
        /// OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max)
        {
            return Math.Min(Math.Max(value, min), max);
        }
    }

    /// <summary>
    /// Unity's Input.anyKey is read-only; here it is a flag the host can set.
    /// </summary>
    public static class Input
    {
        // Set by the host while a key is held during a frame.
        public static bool anyKey { get; set; }
    }

    public static class Time
    {
        public static float timeScale { get; set; } = 1;
    }

    // Kept in a small file in the working directory: read on first use, written by Save.
    public static class PlayerPrefs
    {
        const string _File = "PlayerPrefs.txt";
        static Dictionary<string, int> _Values;

        static Dictionary<string, int> Values => _Values ??= File.Exists(_File)
            ? File.ReadAllLines(_File).Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => int.Parse(pair[1]))
            : new Dictionary<string, int>();

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static int GetInt(string key) => Values.GetValueOrDefault(key);

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        public static void Save()
        {
            File.WriteAllLines(_File, Values.Select(pair => pair.Key + "=" + pair.Value));
        }
    }

    public static class Social
    {
        public static ISocialPlatform Active { get; set; }

        public static ILocalUser localUser => Active.localUser;
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine.UI
{
    public class Text
    {
        public string text { get; set; } = string.Empty;
    }

    public class InputField
    {
        public string text { get; set; } = string.Empty;
    }

    public class Toggle
    {
        public bool isOn { get; set; }
    }

    public class Image
    {
        public float fillAmount { get; set; } = 1;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene _Active;

        public static Scene GetActiveScene() => _Active;

        /// <summary>
        /// Only records the index, at once; Unity loads the scene's objects, and the active scene
        /// changes on a later frame.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            _Active = new Scene { buildIndex = sceneBuildIndex };
        }
    }
}
