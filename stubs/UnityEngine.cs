// Plain stand-in for the Unity engine members that FogClear uses, plus the little the host needs
// to play the engine's part: components on GameObjects (AddComponent runs Awake) and Engine.Frame,
// which advances Time, sets the keys down in the frame and runs Update, then LateUpdate.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour { }

    public class GameObject
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        private readonly List<MonoBehaviour> components = new List<MonoBehaviour>();

        public GameObject() { All.Add(this); }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            components.Add(component);
            Invoke(component, "Awake");
            return component;
        }

        /// <summary>Calls the method of that name on every component that has one.</summary>
        public void SendMessage(string methodName)
        {
            foreach (MonoBehaviour c in components.ToArray()) Invoke(c, methodName);
        }

        private static void Invoke(MonoBehaviour c, string methodName)
        {
            for (Type t = c.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(c, null); return; }
            }
        }
    }

    public static class Engine
    {
        /// <summary>One frame: the time goes on by deltaTime, the keys are those held in it.</summary>
        public static void Frame(float deltaTime, IEnumerable<KeyCode> keysHeld)
        {
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            Input.previous = Input.held;
            Input.held = new HashSet<KeyCode>(keysHeld);
            foreach (GameObject go in GameObject.All.ToArray()) go.SendMessage("Update");
            foreach (GameObject go in GameObject.All.ToArray()) go.SendMessage("LateUpdate");
        }
    }

    public class Camera
    {
        public float farClipPlane { get; set; }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
    }

    public static class QualitySettings
    {
        public static float shadowDistance { get; set; }
        public static int pixelLightCount { get; set; }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
    }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);
    }

    public enum KeyCode
    {
        None = 0,
        Backslash = 92,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand = 309, LeftCommand,
    }
}
