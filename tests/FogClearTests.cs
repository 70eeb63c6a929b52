/*
 * Tests the FogClear plug-in end to end by running the example host once per case and checking
 * what it prints and the config file it leaves. Each case builds a temporary folder, can seed a
 * config file there, and pipes a line script into the host. It then filters the output down to the
 * "t=" state lines. The folder is also the host's working directory, so a second Run on the same
 * folder sees the config the first one saved.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

// Each test runs the host (example/) as a child process in a fresh folder, since the plug-in keeps
// its state in static fields, and reads its state lines and the config file it leaves.
public class FogClearTests
{
    /// <summary>
    /// Seeded configs start with this so they are read as the current schema;
    /// LegacyConfigIsMigratedOnce shows a schema-4 file whose over-limit values are reset to the
    /// defaults.
    /// </summary>
    const string Schema5 = "[General]\nConfigSchema = 5\n";
    /// <summary>
    /// The values the host reports with the plug-in off, used as the baseline the mod values are
    /// compared against.
    /// </summary>
    const string GameValues = "fog=True fogStart=10.0 fogEnd=35.0 farClip=36/36 lightDistance=20 shadowDistance=15 pixelLightCount=8";
    /// <summary>
    /// The values reported with default settings on: fogEnd equals FarClipPlane (100) and fogStart
    /// is 90% of it, as the 3000 case also shows (capped to 2000, fogStart 1800).
    /// </summary>
    const string ModValues = "fog=False fogStart=90.0 fogEnd=100.0 farClip=100/100 lightDistance=30 shadowDistance=25 pixelLightCount=4";

    static string NewDir(string cfg = null)
    {
        // A fresh folder per call keeps runs from sharing a config file; the folders are not
        // deleted afterwards.
        string dir = Directory.CreateTempSubdirectory("fogclear").FullName;
        if (cfg != null) WriteConfig(dir, cfg);
        return dir;
    }

    /// <summary>
    /// This matches the stub's BepInEx/config/GUID.cfg path, which is relative to the host's
    /// working directory.
    /// </summary>
    static string ConfigPath(string dir) => Path.Combine(dir, "BepInEx", "config", "com.fogclear.repo.cfg");

    static void WriteConfig(string dir, string cfg)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath(dir)));
        File.WriteAllText(ConfigPath(dir), cfg);
    }

    static string[] ConfigLines(string dir) => File.ReadAllLines(ConfigPath(dir));

    static string Run(string dir, string input)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "example.dll"))
        {
            WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8,
        };
        using Process host = Process.Start(start);
        // Closing stdin after writing the script marks the end of the input for the host.
        host.StandardInput.Write(input);
        host.StandardInput.Close();
        // Stdout is read to the end before WaitForExit, so a full pipe cannot block the child
        // while the test waits.
        string output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        Assert.Equal(0, host.ExitCode);
        return output;
    }

    static string[] States(string output) => output.Split('\n').Where(l => l.StartsWith("t=")).ToArray();

    [Fact]
    public void FirstRunWritesEveryDefaultSettingAndLogsTheLoad()
    {
        string dir = NewDir();
        string output = Run(dir, "");
        string[] cfg = ConfigLines(dir);
        // Assert.Contains on the line array needs a whole line to match, which the stub's "Key =
        // value" format gives.
        foreach (string entry in new[] { "ConfigSchema = 5", "Enabled = true", "ToggleKey = Backslash", "WriteThrottleFrames = 0", "ExtendViewDistance = true", "FarClipPlane = 100", "ExtendLightDistance = true", "LightDistance = 30", "ExtendShadowDistance = true", "ShadowDistance = 25", "LightRefreshIntervalSeconds = 3", "PixelLightGuard = true", "PixelLightCount = 4" })
            Assert.Contains(entry, cfg);
        Assert.Contains("FogClear 0.3.0 已加载，去雾状态: 开启", output);
        Assert.Contains("视距扩展: 开 farClip=100m | 灯光: 开 30m | 阴影: 开 25m | 逐像素光护栏: 开 4 盏", output);
    }

    [Fact]
    public void LegacyConfigIsMigratedOnce()
    {
        string dir = NewDir("[General]\nConfigSchema = 4\n[ViewDistance]\nExtendViewDistance = false\nFarClipPlane = 30\n[Lighting]\nExtendLightDistance = false\nLightDistance = 50\nExtendShadowDistance = false\nShadowDistance = 40\n[Performance]\nPixelLightGuard = false\n");
        // The schema-4 file turns into the defaults, for example LightDistance 50 becomes 30 and
        // FarClipPlane 30 becomes 100.
        Assert.Contains("检出旧版超限值", Run(dir, ""));
        string[] cfg = ConfigLines(dir);
        foreach (string entry in new[] { "ConfigSchema = 5", "ExtendViewDistance = true", "FarClipPlane = 100", "ExtendLightDistance = true", "LightDistance = 30", "ExtendShadowDistance = true", "ShadowDistance = 25", "PixelLightGuard = true" })
            Assert.Contains(entry, cfg);

        // At schema 5 a value the user sets above the legacy limit stays.
        File.WriteAllText(ConfigPath(dir), File.ReadAllText(ConfigPath(dir)).Replace("LightDistance = 30", "LightDistance = 35"));
        // The file is now at schema 5, so the raised value of 35 is kept and no migration message
        // is logged.
        Assert.DoesNotContain("检出旧版超限值", Run(dir, ""));
        Assert.Contains("LightDistance = 35", ConfigLines(dir));
    }

    [Fact]
    public void FogGoesAndBothCamerasSeeToFarClipPlane()
    {
        Assert.Contains("fog=False fogStart=90.0 fogEnd=100.0 farClip=100/100", States(Run(NewDir(), "\n"))[0]);
        string noView = States(Run(NewDir(Schema5 + "[ViewDistance]\nExtendViewDistance = false\n"), "\n"))[0];
        // With view extension off the fog is still cleared, but the far clip stays at the game's
        // 36.
        Assert.Contains("fog=False fogStart=90.0 fogEnd=100.0 farClip=36/36", noView);
    }

    [Fact]
    public void LightDistanceIsRaisedAndLightsRecounted()
    {
        Assert.Contains("lightDistance=35 shadowDistance=25 pixelLightCount=4 lights=4/5", States(Run(NewDir(Schema5 + "[Lighting]\nLightDistance = 35\n"), "\n"))[0]);
    }

    [Fact]
    public void ShadowDistanceIsRaised()
    {
        Assert.Contains("shadowDistance=25", States(Run(NewDir(), "\n"))[0]);
    }

    [Fact]
    public void PixelLightCountIsLoweredOnlyWithTheGuard()
    {
        Assert.Contains("pixelLightCount=4", States(Run(NewDir(), "\n"))[0]);
        Assert.Contains("pixelLightCount=8", States(Run(NewDir(Schema5 + "[Performance]\nPixelLightGuard = false\n"), "\n"))[0]);
    }

    [Fact]
    public void HotkeyTurnsEverythingOffAndOnAndTheStateIsKept()
    {
        string dir = NewDir();
        string output = Run(dir, "wait 4\nBackslash\nwait 5\n");
        string[] states = States(output);
        // After the toggle, states 1 and 2 both show the game values, and Enabled = false is
        // saved.
        Assert.Contains(GameValues + " lights=2/5", states[1]);
        Assert.Contains(GameValues + " lights=2/5", states[2]);
        Assert.Contains("FogClear: 已恢复", output);
        Assert.Contains("[关闭]", output);
        Assert.Contains("Enabled = false", ConfigLines(dir));

        // The second run reuses the folder, so it starts off (state 0 shows the game values) and
        // one press turns it back on.
        states = States(output = Run(dir, "\nBackslash\n"));
        Assert.Contains(GameValues, states[0]);
        Assert.Contains(ModValues, states[1]);
        Assert.Contains("[开启]", output);
        Assert.Contains("Enabled = true", ConfigLines(dir));
    }

    [Fact]
    public void ToggleKeyFromTheConfigIsTheOneThatToggles()
    {
        // Backslash no longer toggles: state 0 still shows the mod values, and only X changes
        // them.
        string[] states = States(Run(NewDir(Schema5 + "ToggleKey = X\n"), "Backslash\nX\n"));
        Assert.Contains(ModValues, states[0]);
        Assert.Contains(GameValues, states[1]);
    }

    /// <summary>
    /// The caps these cases show: farClip 10 to 2000, light 5 to 40, shadow 5 to 60 and pixel
    /// lights 1 to 8.
    /// </summary>
    [Theory]
    [InlineData("[ViewDistance]\nFarClipPlane = 5", "fogEnd=10.0 farClip=10/10")]
    [InlineData("[ViewDistance]\nFarClipPlane = 3000", "fogStart=1800.0 fogEnd=2000.0 farClip=2000/2000")]
    [InlineData("[Lighting]\nLightDistance = 1", "lightDistance=5")]
    [InlineData("[Lighting]\nLightDistance = 50", "lightDistance=40")]
    [InlineData("[Lighting]\nShadowDistance = 1", "shadowDistance=5")]
    [InlineData("[Lighting]\nShadowDistance = 70", "shadowDistance=60")]
    [InlineData("[Performance]\nPixelLightCount = 0", "pixelLightCount=1")]
    [InlineData("[Performance]\nPixelLightCount = 9", "pixelLightCount=8")]
    public void SettingsAreClampedToTheirCaps(string setting, string expected)
    {
        Assert.Contains(expected, States(Run(NewDir(Schema5 + setting + "\n"), "\n"))[0]);
    }

    [Fact]
    public void SecondPressWithinDebounceDoesNothing()
    {
        // The script gives a press, an empty line and a press; state 2 still shows the game
        // values, so the second press changed nothing.
        Assert.Contains(GameValues, States(Run(NewDir(), "Backslash\n\nBackslash\n"))[2]);
    }

    [Fact]
    public void RevertWithinRefreshIntervalLeavesLightCount()
    {
        // The distances are back at the game's values, but the lights figure reads 3/5 and not the
        // 2/5 seen after "wait 4", so the lights have not yet been recounted.
        Assert.Contains("lightDistance=20 shadowDistance=15 pixelLightCount=8 lights=3/5", States(Run(NewDir(), "wait 1\nBackslash\n"))[1]);
    }
}
