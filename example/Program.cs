// The host's part, played as BepInEx and the game would do it, on the stand-ins in stubs/: it loads
// FogClearPlugin onto a GameObject, builds one level and runs one frame of 1/60 s for each line of
// standard input (its words the KeyCodes held down; "wait N" runs N seconds of frames with no key),
// printing the level's state after each line.
using System;
using System.Linq;
using FogClear;
using UnityEngine;

// BepInEx: the plug-in's Awake binds and migrates the config and applies the patches.
new GameObject().AddComponent<FogClearPlugin>();

// The game: one level whose values differ from the plug-in's defaults.
GameObject level = new GameObject();
EnvironmentDirector director = level.AddComponent<EnvironmentDirector>();
director.MainCamera = new Camera { farClipPlane = 36f };
director.fogStartDistance = 10f;
director.fogEndDistance = 35f;
RenderSettings.fog = true;
RenderSettings.fogStartDistance = 10f;
RenderSettings.fogEndDistance = 35f;
level.AddComponent<SpectateCamera>().MainCamera = new Camera { farClipPlane = 36f };
level.AddComponent<GraphicsManager>().lightDistance = 20f;
QualitySettings.shadowDistance = 15f;
QualitySettings.pixelLightCount = 8;
LightManager lights = level.AddComponent<LightManager>();
foreach (float distance in new[] { 10f, 18f, 26f, 34f, 60f }) lights.propLights.Add(new PropLight { distance = distance });
lights.UpdateInstant();
level.AddComponent<CameraUpdate>();

const float frameTime = 1f / 60f;
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 2 && words[0] == "wait")
        for (int i = (int)Math.Round(double.Parse(words[1]) * 60); i > 0; i--) Engine.Frame(frameTime, new KeyCode[0]);
    else
        Engine.Frame(frameTime, words.Select(Enum.Parse<KeyCode>));
    Console.WriteLine($"t={Time.unscaledTime:F2} fog={RenderSettings.fog} fogStart={RenderSettings.fogStartDistance:F1} fogEnd={RenderSettings.fogEndDistance:F1} farClip={director.MainCamera.farClipPlane:F0}/{SpectateCamera.instance.MainCamera.farClipPlane:F0} lightDistance={GraphicsManager.instance.lightDistance:F0} shadowDistance={QualitySettings.shadowDistance:F0} pixelLightCount={QualitySettings.pixelLightCount} lights={lights.activeLightsAmount}/{lights.propLights.Count}");
}
