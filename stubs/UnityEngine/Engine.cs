/*
 * Plain stand-in for the Unity engine's values and services: vectors, maths, the log, the screen,
 * scene loading, the keyboard and resources. The host sets what a device or the engine would.
 */
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", x, y, z);
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static float Acos(float f)
        {
            return (float)Math.Acos(f);
        }

        public static float Sqrt(float f)
        {
            return (float)Math.Sqrt(f);
        }

        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        public static float Clamp(float value, float min, float max)
        {
            return Math.Clamp(value, min, max);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
    }

    public static class Application
    {
        /// <summary>
        /// Host: the folder that data set files are read from.
        /// </summary>
        public static string streamingAssetsPath;

        /// <summary>
        /// Host: replaces the loaded scene with the named one.
        /// </summary>
        public static Action<string> sceneLoader;

        public static void LoadLevel(string name)
        {
            sceneLoader(name);
        }
    }

    public enum KeyCode
    {
        None,
        Escape
    }

    public static class Input
    {
        /// <summary>
        /// Host: the key pressed during this frame.
        /// </summary>
        public static KeyCode keyDown = KeyCode.None;

        public static bool GetKeyDown(KeyCode key)
        {
            return key == keyDown;
        }
    }

    public class Sprite : Object
    {
    }

    /// <summary>
    /// There is no art here: every load gives a blank placeholder named after the path.
    /// </summary>
    public static class Resources
    {
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == typeof(Sprite))
            {
                return new Sprite { name = path };
            }
            GameObject placeholder = new GameObject(path);
            GameObject.roots.Remove(placeholder);
            return placeholder;
        }
    }
}
