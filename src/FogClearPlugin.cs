/*
 * Removes fog and extends camera, light and shadow distances in a Unity game through BepInEx and
 * Harmony. Awake binds the config, looks up private game fields by reflection, corrects older
 * config values and then patches the game hooks. Each patched hook calls ApplyCore, which writes
 * fog, fog range, far clip, light distance, shadow distance and pixel light count only when the
 * current value differs, so repeated calls in one frame mostly write nothing. The game's own
 * light, shadow and pixel light values are saved as baselines before the first change, and touched
 * flags record which ones to put back when toggled off. Update handles the hotkey toggle and
 * resets the per-second counters used by the snapshot log.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace FogClear
{
    /// <summary>
    /// The id string here is reused as the Harmony instance id in Awake, and the plugin loads only
    /// into the named process.
    /// </summary>
    [BepInPlugin("com.fogclear.repo", "FogClear", "0.3.0")]
    [BepInProcess("REPO.exe")]
    public class FogClearPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// MigrateLegacyConfig runs only while the stored schema is below this value; it then
        /// stores this value, so migration happens once per config file.
        /// </summary>
        private const int ConfigSchema = 5;
        /// <summary>
        /// These caps apply on every write whatever the config says: light distance is clamped to
        /// 5..40 and shadow distance to 5..60, and far clip is clamped to 10..2000 in
        /// TargetFarClip.
        /// </summary>
        private const float LightDistanceHardCap = 40f;
        private const float ShadowDistanceHardCap = 60f;
        private const float FarClipHardCap = 2000f;

        /// <summary>
        /// Static so that the static patch methods can log.
        /// </summary>
        internal static ManualLogSource ModLog;
        /// <summary>
        /// Global on/off switch read by ApplyCore and GfxUpdatePostfix; set from the Enabled entry
        /// at startup and flipped by the hotkey.
        /// </summary>
        internal static bool active = false;

        private ConfigEntry<bool> modEnabled;
        private ConfigEntry<KeyboardShortcut> toggleKey;
        private ConfigEntry<int> configSchema;
        private ConfigEntry<int> writeThrottleFrames;

        internal static ConfigEntry<bool> extendViewDistance;
        internal static ConfigEntry<float> farClipPlaneValue;

        internal static ConfigEntry<bool> extendLightDistance;
        internal static ConfigEntry<float> lightDistanceValue;

        internal static ConfigEntry<bool> extendShadowDistance;
        internal static ConfigEntry<float> shadowDistanceValue;

        internal static ConfigEntry<float> lightRefreshInterval;

        internal static ConfigEntry<bool> pixelLightGuard;
        internal static ConfigEntry<int> pixelLightCountTarget;

        /// <summary>
        /// Filled once by ResolveFields; a null entry makes the matching getter or write step skip
        /// itself instead of throwing.
        /// </summary>
        private static FieldInfo edMainCameraField = null;
        private static FieldInfo spectateMainCameraField = null;
        private static FieldInfo lightDistanceField = null;
        private static bool fieldsResolved = false;

        // 游戏原值基线，仅在读取首次成功时记录一次
        private static float baselineLightDistance = 30f;
        /// <summary>
        /// The initial values act only as fallbacks; each captured flag ensures its baseline is
        /// recorded at most once, before this plugin writes, so the plugin's own value is never
        /// saved as the game's.
        /// </summary>
        private static bool baselineLightCaptured = false;
        private static float baselineShadowDistance = 25f;
        private static bool baselineShadowCaptured = false;
        /// <summary>
        /// Unlike the light and shadow baselines, this is captured again each time the guard starts
        /// changing the count after it was released.
        /// </summary>
        private static int baselinePixelLightCount = 4;

        // 我们真正改动过的项目标记，关闭时只恢复这些
        private static bool lightTouched = false;
        /// <summary>
        /// RevertLightShadow clears these, so a setting is restored only once per change.
        /// </summary>
        private static bool shadowTouched = false;
        private static bool pixelLightTouched = false;

        // 灯光刷新节流
        private static float lastLightRefreshTime = -100f;

        /// <summary>
        /// ApplyCore increments the calls counter on each call, and the writes counter grows on
        /// each actual write. Update zeroes both about once per second, and LogSnapshot prints them
        /// as a rough rate.
        /// </summary>
        private static int applyCallsThisSecond = 0;
        private static int writesThisSecond = 0;
        private static float statsTimer = 0f;

        /// <summary>
        /// Unscaled time of the earliest moment the hotkey may toggle again.
        /// </summary>
        private float nextToggleTime = 0f;

        void Awake()
        {
            ModLog = Logger;

            // All entries must be bound before MigrateLegacyConfig, which reads and rewrites
            // several of them.
            configSchema = Config.Bind("General", "ConfigSchema", 0, "内部使用的配置结构版本号，请勿手动修改；用于把旧版激进配置自动纠正为安全值");
            modEnabled = Config.Bind("General", "Enabled", true, "启动时是否自动开启去雾 (true=开启, false=关闭)");
            toggleKey = Config.Bind("General", "ToggleKey", new KeyboardShortcut(KeyCode.Backslash), "去雾开关热键，直接改这一行的键名即可换键。示例：Backslash(\\), X, V, Ctrl+K");
            writeThrottleFrames = Config.Bind("General", "WriteThrottleFrames", 0, "已废弃（0.3.0 起写入已统一收敛为每帧一次幂等下发，不再需要节流），保留此项仅为兼容旧配置文件");

            extendViewDistance = Config.Bind("ViewDistance", "ExtendViewDistance", true, "是否启用摄像机 farClipPlane 拉远 (true=启用，默认开启)。本项只改远裁剪与雾开关，不碰灯光与阴影");
            farClipPlaneValue = Config.Bind("ViewDistance", "FarClipPlane", 100f, "目标远裁剪距离（米），默认 100。可继续往上调，超过 2000 会被强制钳制");

            extendLightDistance = Config.Bind("Lighting", "ExtendLightDistance", true, "是否启用灯光激活距离下发 (true=启用，默认开启)。默认值 30m 等于游戏画质档上限，不越界；只有把 LightDistance 抬到 30 以上才会出现 0.2.5 那种整图灯齐亮：游戏激活半径 = lightDistance × 每盏灯的 lightRangeMultiplier");
            lightDistanceValue = Config.Bind("Lighting", "LightDistance", 30f, "灯光激活距离（米）。游戏画质档最高 30，默认保持 30 即等于不越界；超过 40 会被强制钳制为 40");

            extendShadowDistance = Config.Bind("Lighting", "ExtendShadowDistance", true, "是否启用阴影距离下发 (true=启用，默认开启)。默认值 25m 等于游戏画质档上限，不越界；已从旧版的 ExtendLightingDistance 中独立出来，避免\"只想开一个却连带全开\"");
            shadowDistanceValue = Config.Bind("Lighting", "ShadowDistance", 25f, "阴影距离（米）。游戏画质档最高 25，默认保持 25；超过 60 会被强制钳制为 60");

            lightRefreshInterval = Config.Bind("Lighting", "LightRefreshIntervalSeconds", 3f, "灯光刷新的最小间隔（秒）。LightManager.UpdateInstant() 会让每盏灯各起一条淡入淡出协程，频繁调用会直接掉帧，故强制节流");

            pixelLightGuard = Config.Bind("Performance", "PixelLightGuard", true, "拉远视距时是否同时压低逐像素光源数量 (true=启用，默认开启)。启用后远处物件受光会变差一些，但能明显减轻大视距下的像素光照开销；不想要就把本项设为 false");
            pixelLightCountTarget = Config.Bind("Performance", "PixelLightCount", 4, "PixelLightGuard 生效时使用的逐像素光源上限（1~8）");

            // Reflection lookup and config correction happen before patching, so the first hook
            // call already sees resolved fields and corrected values.
            ResolveFields();
            MigrateLegacyConfig();

            // With -100 the first RequestLightRefresh passes its interval check right away, since
            // current time minus -100 exceeds any interval.
            lastLightRefreshTime = -100f;

            active = modEnabled.Value;

            Harmony harmony = new Harmony("com.fogclear.repo");
            // Patches only the attributed methods declared in this class.
            harmony.PatchAll(typeof(FogClearPlugin));
            ModLog.LogInfo("FogClear 0.3.0 已加载，去雾状态: " + (active ? "开启" : "关闭"));
            ModLog.LogInfo("按 " + toggleKey.Value + " 切换去雾（cfg 中可改键）；切换时会把 farClip / 灯光 / 激活灯数写进日志，排查卡顿看这里");
            ModLog.LogInfo("视距扩展: " + (extendViewDistance.Value ? "开 farClip=" + farClipPlaneValue.Value + "m" : "关") + " | 灯光: " + (extendLightDistance.Value ? "开 " + lightDistanceValue.Value + "m" : "关") + " | 阴影: " + (extendShadowDistance.Value ? "开 " + shadowDistanceValue.Value + "m" : "关") + " | 逐像素光护栏: " + (pixelLightGuard.Value ? "开 " + pixelLightCountTarget.Value + " 盏" : "关"));
        }

        private static void ResolveFields()
        {
            if (fieldsResolved) return;
            // Set before the try, so a failed lookup is not retried; the fields stay null.
            fieldsResolved = true;
            try
            {
                edMainCameraField = AccessTools.Field(typeof(EnvironmentDirector), "MainCamera");
                spectateMainCameraField = AccessTools.Field(typeof(SpectateCamera), "MainCamera");
                lightDistanceField = AccessTools.Field(typeof(GraphicsManager), "lightDistance");
            }
            catch (Exception e)
            {
                ModLog.LogWarning("FogClear: 字段解析失败: " + e.Message);
            }
        }

        /// <summary>
        /// schema 5：把旧版为绕过游戏 30/25 钳制而设的激进值（LightDistance>30、ShadowDistance>25）
        /// 自动压回安全值；并把旧版厚关掉的 ExtendLightDistance / ExtendShadowDistance / PixelLightGuard / ExtendViewDistance 等开关全部放开。
        /// </summary>
        private void MigrateLegacyConfig()
        {
            // A new config file also starts at schema 0, so this runs on first launch; with the
            // default values nothing is changed except the stored schema.
            if (configSchema.Value >= ConfigSchema) return;

            bool overCap = false;
            bool enableTouched = false;
            bool viewOn = false;

            // Example: LightDistance 45 becomes 30 and ShadowDistance 40 becomes 25; both set
            // overCap so the warning is logged once.
            if (lightDistanceValue.Value > 30f) { lightDistanceValue.Value = 30f; overCap = true; }
            if (shadowDistanceValue.Value > 25f) { shadowDistanceValue.Value = 25f; overCap = true; }

            if (!extendLightDistance.Value) { extendLightDistance.Value = true; enableTouched = true; }
            if (!extendShadowDistance.Value) { extendShadowDistance.Value = true; enableTouched = true; }
            if (!pixelLightGuard.Value) { pixelLightGuard.Value = true; enableTouched = true; }

            if (!extendViewDistance.Value) { extendViewDistance.Value = true; viewOn = true; }
            // Example: a FarClipPlane of 36 or less, such as 36, is replaced with 100, while 37 is
            // kept.
            if (farClipPlaneValue.Value <= 36f) { farClipPlaneValue.Value = 100f; viewOn = true; }

            configSchema.Value = ConfigSchema;
            // Saving persists the new schema, so the next launch returns at the first check.
            Config.Save();

            if (overCap) ModLog.LogWarning("FogClear: 检出旧版超限值（LightDistance>30 或 ShadowDistance>25），已压回游戏画质档上限 (LightDistance=30, ShadowDistance=25)。超出上限才是旧版一开视距就卡的原因。");
            if (enableTouched) ModLog.LogInfo("FogClear: 灯光 / 阴影 / 逐像素光护栏已按新版默认值全部启用。");
            if (viewOn) ModLog.LogInfo("FogClear: 视距扩展已设为默认开启，FarClipPlane=" + farClipPlaneValue.Value.ToString("F0") + "。卡不卡看灯光：按 " + toggleKey.Value + " 切换时日志会打印当前激活灯数量。");
        }

        void Update()
        {
            // Unscaled time keeps the 0.3 second debounce working when the game's time scale is 0.
            if (toggleKey.Value.IsDown() && Time.unscaledTime > nextToggleTime)
            {
                nextToggleTime = Time.unscaledTime + 0.3f;
                active = !active;
                // Mirrors the toggle into the Enabled entry, which Awake reads at startup.
                modEnabled.Value = active;
                if (active)
                {
                    ModLog.LogInfo("去雾已开启");
                    LogSnapshot("开启");
                }
                else
                {
                    // Restores immediately instead of waiting for the next hook; ApplyCore's
                    // inactive branch then keeps fog on and the far clip capped on each later
                    // call.
                    RestoreOriginal();
                    LogSnapshot("关闭");
                }
            }

            // Counts unscaled time so the one-second stats window also runs while paused.
            statsTimer += Time.unscaledDeltaTime;
            if (statsTimer >= 1.0f)
            {
                statsTimer = 0f;
                applyCallsThisSecond = 0;
                writesThisSecond = 0;
            }
        }

        // ---------------- 取值 ----------------

        private static Camera GetMainCamera()
        {
            EnvironmentDirector ed = EnvironmentDirector.Instance;
            if (ed == null || edMainCameraField == null) return null;
            // Returns null when the director instance or field is missing, the read throws, or the
            // value is not a Camera; callers then skip that camera.
            try { return edMainCameraField.GetValue(ed) as Camera; } catch { return null; }
        }

        private static Camera GetSpectateCamera()
        {
            SpectateCamera sc = SpectateCamera.instance;
            if (sc == null || spectateMainCameraField == null) return null;
            try { return spectateMainCameraField.GetValue(sc) as Camera; } catch { return null; }
        }

        // ---------------- 去雾核心 ----------------

        private static void ApplyCore()
        {
            // Counted even on the inactive path, so the snapshot shows every hook call.
            applyCallsThisSecond++;

            // Inactive path: forces fog on, lowers an extended far clip, reverts only touched
            // light and shadow values, and releases the pixel light guard because its condition
            // requires active.
            if (!active)
            {
                EnsureFog(true);
                EnsureFarClipRestored();
                RevertLightShadow();
                EnsurePixelLightGuard();
                return;
            }

            // While active, fog is turned off and the fog range is also moved out to the target
            // far clip.
            EnsureFog(false);
            EnsureFogParams();

            if (extendViewDistance.Value)
            {
                float target = TargetFarClip();
                Camera main = GetMainCamera();
                // The 0.5 tolerance means a camera already at the target is left alone, so
                // repeated calls in one frame add no writes.
                if (main != null && Mathf.Abs(main.farClipPlane - target) > 0.5f)
                {
                    main.farClipPlane = target;
                    writesThisSecond++;
                }
                Camera spec = GetSpectateCamera();
                // Skips the spectate camera when it is the same object as the main camera,
                // avoiding a second write.
                if (spec != null && !ReferenceEquals(spec, main) && Mathf.Abs(spec.farClipPlane - target) > 0.5f)
                {
                    spec.farClipPlane = target;
                    writesThisSecond++;
                }
            }
            else
            {
                EnsureFarClipRestored();
            }

            EnsureLightShadow();
            EnsurePixelLightGuard();
        }

        private static float TargetFarClip()
        {
            // Example: a configured 5 becomes 10, 5000 becomes 2000, and 100 stays 100.
            float target = farClipPlaneValue.Value;
            if (target < 10f) target = 10f;
            if (target > FarClipHardCap) target = FarClipHardCap;
            return target;
        }

        // ---------------- fog ----------------

        private static void EnsureFog(bool fogOn)
        {
            // Writes only on a change, so the writes counter counts real flips.
            if (RenderSettings.fog != fogOn)
            {
                RenderSettings.fog = fogOn;
                writesThisSecond++;
            }
        }

        private static void EnsureFogParams()
        {
            // Example: with a target of 100, fog starts at 90 and ends at 100; the 1 metre
            // tolerance avoids rewriting nearly equal values.
            float far = TargetFarClip();
            float start = far * 0.9f;
            if (Mathf.Abs(RenderSettings.fogStartDistance - start) > 1f)
            {
                RenderSettings.fogStartDistance = start;
                writesThisSecond++;
            }
            if (Mathf.Abs(RenderSettings.fogEndDistance - far) > 1f)
            {
                RenderSettings.fogEndDistance = far;
                writesThisSecond++;
            }
        }

        private static void EnsureFarClipRestored()
        {
            // Example: fog end 30 gives a baseline of 31, and a camera at 100 is pulled to 31,
            // while one at 36 or less is left. A fog end below 9 gives a baseline under 10 and
            // nothing is changed.
            float baseline = RenderSettings.fogEndDistance + 1f;
            if (baseline < 10f) return;
            Camera main = GetMainCamera();
            if (main != null && main.farClipPlane > baseline + 5f)
            {
                main.farClipPlane = baseline;
                writesThisSecond++;
            }
            Camera spec = GetSpectateCamera();
            if (spec != null && !ReferenceEquals(spec, main) && spec.farClipPlane > baseline + 5f)
            {
                spec.farClipPlane = baseline;
                writesThisSecond++;
            }
        }

        // ---------------- 灯光 / 阴影 ----------------

        private static void EnsureLightShadow()
        {
            // With both options off, any earlier change is undone instead.
            if (!extendLightDistance.Value && !extendShadowDistance.Value)
            {
                RevertLightShadow();
                return;
            }

            if (extendLightDistance.Value)
            {
                GraphicsManager gm = GraphicsManager.instance;
                if (gm != null && lightDistanceField != null)
                {
                    // Captures the game's value before the first write on this path.
                    CaptureLightBaseline(gm);

                    float target = Mathf.Clamp(lightDistanceValue.Value, 5f, LightDistanceHardCap);
                    try
                    {
                        object v = lightDistanceField.GetValue(gm);
                        // A null value becomes -1, which forces a write; Convert.ToSingle accepts
                        // any boxed numeric type.
                        float current = v == null ? -1f : Convert.ToSingle(v);
                        if (current < 0f || Mathf.Abs(current - target) > 0.01f)
                        {
                            lightDistanceField.SetValue(gm, target);
                            lightTouched = true;
                            writesThisSecond++;
                            // The refresh is throttled, so it may be skipped on this call.
                            RequestLightRefresh();
                        }
                    }
                    catch { /* 字段访问失败 */ }
                }
            }

            if (extendShadowDistance.Value)
            {
                // Example: ShadowDistance 100 becomes 60, and 2 becomes 5.
                float target = Mathf.Clamp(shadowDistanceValue.Value, 5f, ShadowDistanceHardCap);
                if (Mathf.Abs(QualitySettings.shadowDistance - target) > 0.01f)
                {
                    // The baseline is read only just before the first write, while the value is
                    // still the game's.
                    if (!baselineShadowCaptured)
                    {
                        baselineShadowDistance = QualitySettings.shadowDistance;
                        baselineShadowCaptured = true;
                    }
                    QualitySettings.shadowDistance = target;
                    shadowTouched = true;
                    writesThisSecond++;
                }
            }
        }

        private static void CaptureLightBaseline(GraphicsManager gm)
        {
            if (baselineLightCaptured) return;
            try
            {
                object v = lightDistanceField.GetValue(gm);
                if (v != null)
                {
                    baselineLightDistance = Convert.ToSingle(v);
                    baselineLightCaptured = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// 节流调用 UpdateInstant。该方法会让每盏灯各起一条淡入淡出协程，频繁调用会直接掉帧，
        /// 所以最小间隔 = Max(0.5, lightRefreshInterval.Value)，默认 3 秒。
        /// </summary>
        private static void RequestLightRefresh()
        {
            // Example: with an interval of 3 and the last refresh at 10 seconds, a request at 12
            // returns, while one at 13.1 runs; an interval of 0.2 is raised to 0.5.
            float interval = lightRefreshInterval.Value;
            if (interval < 0.5f) interval = 0.5f;
            if (Time.unscaledTime - lastLightRefreshTime < interval) return;
            lastLightRefreshTime = Time.unscaledTime;

            LightManager lm = LightManager.instance;
            if (lm != null) lm.UpdateInstant();
        }

        private static void RevertLightShadow()
        {
            if (lightTouched)
            {
                GraphicsManager gm = GraphicsManager.instance;
                if (gm != null && lightDistanceField != null)
                {
                    try { lightDistanceField.SetValue(gm, baselineLightDistance); }
                    catch { }
                }
                // Cleared even if the write above failed, so the revert is not retried on each
                // call.
                lightTouched = false;
                RequestLightRefresh();
            }
            if (shadowTouched)
            {
                QualitySettings.shadowDistance = baselineShadowDistance;
                shadowTouched = false;
            }
        }

        // ---------------- 逐像素光护栏 ----------------

        private static void EnsurePixelLightGuard()
        {
            // The guard applies only when it is enabled, view distance is extended and the plugin
            // is active; any other case releases it.
            bool need = pixelLightGuard.Value && extendViewDistance.Value && active;
            if (!need)
            {
                if (pixelLightTouched)
                {
                    // Puts back the count saved when the guard first changed it.
                    QualitySettings.pixelLightCount = baselinePixelLightCount;
                    pixelLightTouched = false;
                }
                return;
            }

            int target = Mathf.Clamp(pixelLightCountTarget.Value, 1, 8);
            if (QualitySettings.pixelLightCount != target)
            {
                // Only the first change after a release saves the baseline, so the guard's own
                // target is never saved as the original.
                if (!pixelLightTouched)
                {
                    baselinePixelLightCount = QualitySettings.pixelLightCount;
                    pixelLightTouched = true;
                }
                QualitySettings.pixelLightCount = target;
            }
        }

        // ---------------- 恢复 + 日志 ----------------

        private static void RestoreOriginal()
        {
            // Unlike EnsureFarClipRestored, which only lowers, this sets the cameras to fog end
            // plus 1 in either direction; pixel light count is left to ApplyCore's inactive branch
            // on the next hook.
            RenderSettings.fog = true;
            float baseline = RenderSettings.fogEndDistance + 1f;
            if (baseline >= 10f)
            {
                Camera main = GetMainCamera();
                if (main != null && Mathf.Abs(main.farClipPlane - baseline) > 0.5f) main.farClipPlane = baseline;
                Camera spec = GetSpectateCamera();
                if (spec != null && !ReferenceEquals(spec, main) && Mathf.Abs(spec.farClipPlane - baseline) > 0.5f) spec.farClipPlane = baseline;
            }
            RevertLightShadow();
            // When no light baseline was captured, the log shows a placeholder instead of the 30
            // fallback.
            ModLog.LogInfo("FogClear: 已恢复（雾=" + RenderSettings.fog + ", fogStart=" + RenderSettings.fogStartDistance + ", fogEnd=" + RenderSettings.fogEndDistance + ", lightDistance=" + (baselineLightCaptured ? baselineLightDistance.ToString() : "未改") + ", shadowDistance=" + QualitySettings.shadowDistance + "）");
        }

        private static void LogSnapshot(string tag)
        {
            try
            {
                Camera main = GetMainCamera();
                Camera spec = GetSpectateCamera();

                // Counts stay -1 when the light manager or its list is absent.
                int activeCount = -1;
                int allCount = -1;
                LightManager lm = LightManager.instance;
                if (lm != null)
                {
                    // Reads private fields by name; any failure is caught by the surrounding try
                    // and logged as a warning.
                    Traverse lt = Traverse.Create(lm);
                    activeCount = lt.Field("activeLightsAmount").GetValue<int>();
                    List<PropLight> pl = lt.Field("propLights").GetValue<List<PropLight>>();
                    if (pl != null) allCount = pl.Count;
                }

                // The counters cover only the part of the current one-second window elapsed so
                // far.
                ModLog.LogInfo("[" + tag + "] 雾=" + RenderSettings.fog + " fogStart=" + RenderSettings.fogStartDistance.ToString("F1") + " fogEnd=" + RenderSettings.fogEndDistance.ToString("F1") + " | farClip 主=" + (main != null ? main.farClipPlane.ToString("F0") : "无") + " 观战=" + (spec != null ? spec.farClipPlane.ToString("F0") : "无") + " | shadowDistance=" + QualitySettings.shadowDistance.ToString("F1") + " pixelLightCount=" + QualitySettings.pixelLightCount + " | 灯 " + activeCount + "/" + allCount + " | 近1秒 ApplyCore " + applyCallsThisSecond + " 次写入 " + writesThisSecond + " 次");
            }
            catch (Exception e)
            {
                ModLog.LogWarning("FogClear: 状态快照输出失败: " + e.Message);
            }
        }

        // ---------------- 补丁 ----------------

        [HarmonyPrefix]
        [HarmonyPatch(typeof(CameraUpdate), "LateUpdate")]
        private static void CameraUpdateLateUpdatePrefix()
        {
            // Runs before the game's camera LateUpdate; with the postfixes below, ApplyCore can
            // run several times per frame, which is why each of its steps compares before writing.
            ApplyCore();
        }

        /// <summary>
        /// Runs after the game's fog logic, so fog settings it changed that frame are set again
        /// while active or forced back on while inactive.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(EnvironmentDirector), "FogLogic")]
        private static void FogLogicPostfix()
        {
            ApplyCore();
        }

        /// <summary>
        /// Runs after the director's Update, covering frames in which the game changes fog or far
        /// clip there.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(EnvironmentDirector), "Update")]
        private static void EnvUpdatePostfix()
        {
            ApplyCore();
        }

        /// <summary>
        /// Runs after the spectate camera updates, so its far clip is set again while spectating.
        /// </summary>
        [HarmonyPatch(typeof(SpectateCamera), "LateUpdate")]
        [HarmonyPostfix]
        private static void SpectateLateUpdatePostfix()
        {
            ApplyCore();
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SpectateCamera), "StopSpectate")]
        private static void SpectateStopPostfix()
        {
            // Reapplies once spectating stops, so the camera now in use gets the current settings.
            ApplyCore();
        }

        /// <summary>
        /// As a postfix, this runs after GraphicsManager.Update, so light and shadow values set
        /// there are rewritten when they differ, only while active.
        /// </summary>
        [HarmonyPatch(typeof(GraphicsManager), "Update")]
        [HarmonyPostfix]
        private static void GfxUpdatePostfix()
        {
            // Calls only EnsureLightShadow and does nothing while inactive; reverting is left to
            // ApplyCore's inactive branch and RestoreOriginal.
            if (active) EnsureLightShadow();
        }
    }
}
