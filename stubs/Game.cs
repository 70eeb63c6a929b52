// Plain stand-in for the game's classes that FogClear patches and reads by reflection, in the
// global namespace like the game's own assembly. The host (example/) builds a level from them.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[assembly: InternalsVisibleTo("example")]

public class EnvironmentDirector : MonoBehaviour
{
    public static EnvironmentDirector Instance;
    internal Camera MainCamera;
    public float fogStartDistance, fogEndDistance;

    void Awake() { Instance = this; }
    void Update() { FogLogic(); }

    /// <summary>Writes the level's fog every frame.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void FogLogic()
    {
        RenderSettings.fog = true;
        RenderSettings.fogStartDistance = fogStartDistance;
        RenderSettings.fogEndDistance = fogEndDistance;
    }
}

public class SpectateCamera : MonoBehaviour
{
    public static SpectateCamera instance;
    public Camera MainCamera;

    void Awake() { instance = this; }
    void LateUpdate() { }
    public void StopSpectate() { }
}

public class GraphicsManager : MonoBehaviour
{
    public static GraphicsManager instance;
    internal float lightDistance;

    void Awake() { instance = this; }
    void Update() { }
}

public class PropLight
{
    public float distance;
    public float lightRangeMultiplier = 1f;
}

public class LightManager : MonoBehaviour
{
    public static LightManager instance;
    internal int activeLightsAmount;
    internal List<PropLight> propLights = new List<PropLight>();

    void Awake() { instance = this; }

    /// <summary>Recounts the active lights: those within lightDistance times their multiplier.</summary>
    public void UpdateInstant()
    {
        activeLightsAmount = propLights.FindAll(l => l.distance <= GraphicsManager.instance.lightDistance * l.lightRangeMultiplier).Count;
    }
}

public class CameraUpdate : MonoBehaviour
{
    void LateUpdate() { }
}
