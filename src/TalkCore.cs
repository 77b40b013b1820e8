/*
 * Entry point that MelonLoader instantiates: it sets up the settings, hooks and speech at load,
 * then passes each frame's update, late update and GUI callbacks on to the talking and HUD code.
 * Ok is set only after every setup step succeeds, and each per-frame callback returns early while
 * it is false. A failed start therefore leaves the mod inactive instead of throwing every frame.
 */
using System;
using FybCommon;
using MelonLoader;
using UnityEngine;

// How MelonLoader finds the mod and what it calls it.
[assembly: MelonInfo(typeof(StreetTalkMod.TalkCore), "Street Talk", "1.0", null)]

namespace StreetTalkMod;

public sealed class TalkCore : MelonMod
{
    /// <summary>
    /// Starts far in the past so the first Update exception is logged at once; further ones within
    /// 30 seconds of the last logged one are dropped.
    /// </summary>
    private static float _warnedAt = -100f;
    internal static MelonLogger.Instance Log;
    internal static bool Ok;

    public override void OnInitializeMelon()
    {
        Log = LoggerInstance;
        try
        {
            FortifyApi.Init(this, "StreetTalk", "Street Talk");
            // Must come before Speech.Start reads ExtraVoices and before the log line below reads
            // the key settings.
            Settings.Create();
            Minds.Hook();
            FortifyApi.AfterLoad += Talk.Loaded;
            FortifyApi.Unloaded += Talk.Unloaded;
            Speech.Start(Settings.ExtraVoices);
            Ok = true;
            Log.Msg("Street Talk loaded. Look at someone and hold " + Settings.TalkKey +
                    " to talk with your voice, or press " + Settings.TypeKey + " to type." +
                    (Ai.Configured ? " AI replies: " + Ai.Describe() + "." : ""));
        }
        catch (Exception e) { LoggerInstance.Error("Street Talk couldn't start: " + e.Message +
                ". It needs MelonLoader 0.7 and S1API (Bars fork) 3.2.3 or newer."); }
    }

    public override void OnUpdate()
    {
        if (!Ok) return;
        try { FortifyApi.Frame(); } catch { }
        try { Talk.Update(); }
        catch (Exception ex)
        {
            if (Time.unscaledTime - _warnedAt > 30f)
            {
                _warnedAt = Time.unscaledTime;
                LoggerInstance.Warning("Street Talk: " + ex);
            }
        }
    }

    public override void OnLateUpdate()
    {
        if (!Ok) return;
        try { Talk.LateUpdate(); } catch { }
    }

    public override void OnGUI()
    {
        if (!Ok || !FortifyApi.InGame) return;
        try { Hud.Draw(); } catch { }
    }

    public override void OnDeinitializeMelon()
    {
        try { Speech.Stop(); } catch { }
        try { Ai.Shutdown(); } catch { }
    }
}
