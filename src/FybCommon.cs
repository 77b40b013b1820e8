/*
 * Bridges the mod to the game and its loader. Frame must be called every frame: it watches for the
 * main scene with a local player, and on each change raises AfterLoad or Unloaded. On entry it
 * loads a per-save dictionary of key and text from a JSON file in the save folder, and on exit it
 * clears it. The dictionary is written back whenever the SaveManager's onSaveStart fires, after
 * BeforeSave handlers have had a chance to put their data in with SetData. The rest wraps the host
 * and guest checks, menu registration with the camera, the typing flag, movement locking and an
 * IMGUI hint bar drawn through Ui.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Il2CppFishNet;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FybCommon;

// The mod's joins to the loader and the game: when a save is in play, data kept with the save,
// who runs the session, and the menus, typing flag and movement that a text box has to hold.
internal static class FortifyApi
{
    /// <summary>
    /// AfterLoad and Unloaded run inside Frame with no catch around them; BeforeSave runs inside
    /// Save, where a throw is caught and logged.
    /// </summary>
    public static event Action AfterLoad, Unloaded, BeforeSave;

    private static MelonLogger.Instance _log;
    private static string _id;
    private static MelonPreferences_Entry<bool> _devKeys;
    private static bool _inGame;
    private static SaveManager _hooked;
    private static Dictionary<string, string> _data = new();

    /// <summary>
    /// Run this before anything else here: _id names both the preference category and the data
    /// file. Until it runs, DevKeys reads false and warnings go nowhere.
    /// </summary>
    public static void Init(MelonMod mod, string id, string title)
    {
        _log = mod.LoggerInstance; _id = id;
        var c = MelonPreferences.GetCategory(id) ?? MelonPreferences.CreateCategory(id, title);
        _devKeys = c.CreateEntry("DevKeys", false, "Developer commands", "Lets the type box take slash commands (/selftest, /info...).");
    }

    public static bool DevKeys => _devKeys?.Value ?? false;

    // The game's main scene is up and the local player exists.
    public static bool InGame
    {
        get
        {
            // Any exception from the scene or player lookup counts as not in game instead of
            // escaping to the caller.
            try { return SceneManager.GetActiveScene().name == "Main" && Player.Local != null; }
            catch { return false; }
        }
    }

    public static void Frame()
    {
        bool now = InGame;
        // Only a change of state acts, so AfterLoad fires once per entry into a game, not on every
        // frame.
        if (now == _inGame) return;
        _inGame = now;
        if (now)
        {
            var sm = Singleton<SaveManager>.Instance;
            // Comparing with _hooked keeps a second entry into a game with the same SaveManager
            // from registering Save twice, while a new manager gets its own listener.
            if (sm != null && sm != _hooked) { sm.onSaveStart.AddListener(Save); _hooked = sm; }
            // The data is read before AfterLoad so its handlers can call GetData straight away.
            _data = Read();
            AfterLoad?.Invoke();
        }
        else { _data = new(); Unloaded?.Invoke(); }
    }

    /// <summary>
    /// Gives null when the key was never set or the save had no data file.
    /// </summary>
    public static string GetData(string key) => _data.TryGetValue(key, out var t) ? t : null;
    public static void SetData(string key, string text) => _data[key] = text;

    // Kept beside the save it belongs to, so each save has its own.
    private static string DataFile()
    {
        // A null or empty folder gives a null path, which makes Read return an empty dictionary
        // and Save skip writing. With a folder ending in SaveGame_1 and id StreetTalk, the path
        // ends SaveGame_1/StreetTalk.json.
        var folder = Singleton<LoadManager>.Instance?.LoadedGameFolderPath;
        return string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, _id + ".json");
    }

    private static Dictionary<string, string> Read()
    {
        try
        {
            var f = DataFile();
            // A file holding the JSON literal null deserializes to null and is replaced by an
            // empty dictionary; a malformed file lands in the catch below.
            if (f != null && File.Exists(f)) return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(f)) ?? new();
        }
        catch (Exception e) { _log?.Warning("Couldn't read the mod's data from this save: " + e.Message); }
        return new();
    }

    private static void Save()
    {
        // BeforeSave runs first so the SetData calls of its handlers are in the written file. If
        // one handler throws, the handlers after it are skipped, but the write still happens.
        try { BeforeSave?.Invoke(); } catch (Exception e) { _log?.Warning("Before save: " + e.Message); }
        try
        {
            var f = DataFile();
            if (f != null) File.WriteAllText(f, JsonSerializer.Serialize(_data));
        }
        catch (Exception e) { _log?.Warning("Couldn't write the mod's data into the save: " + e.Message); }
    }

    public static bool IsHost => InstanceFinder.IsServer;
    /// <summary>
    /// True only on a pure client; a host is both server and client, so IsHost and IsGuest never
    /// hold together.
    /// </summary>
    public static bool IsGuest => InstanceFinder.IsClient && !InstanceFinder.IsServer;

    /// <summary>
    /// Pair each OpenMenu with a CloseMenu of the same name.
    /// </summary>
    public static void OpenMenu(string name) => PlayerSingleton<PlayerCamera>.Instance?.AddActiveUIElement(name);
    public static void CloseMenu(string name) => PlayerSingleton<PlayerCamera>.Instance?.RemoveActiveUIElement(name);

    public static void Typing(bool on) => GameInput.IsTyping = on;

    public static bool GameKeysOff { get; private set; }

    // Only movement this stopped is given back.
    public static void GameKeys(bool on)
    {
        var pm = PlayerSingleton<PlayerMovement>.Instance;
        if (on) { if (GameKeysOff && pm != null) pm.CanMove = true; GameKeysOff = false; }
        else if (pm != null && pm.CanMove) { pm.CanMove = false; GameKeysOff = true; }
    }

    public static void Hint(string text)
    {
        // The width is 9 pixels per character plus 40, capped at the screen width less 40. On a
        // 1920 screen, a 20-character hint is 220 wide with its left edge at 850, and a
        // 300-character one is capped at 1880. Call this from OnGUI, since it draws with IMGUI.
        float w = Mathf.Min(Screen.width - 40f, text.Length * 9f + 40f), h = 34f;
        var r = new Rect((Screen.width - w) * 0.5f, Screen.height - h - 70f, w, h);
        Ui.Fill(r, new Color(0f, 0f, 0f, 0.6f));
        // Wrapping is off and clipping is on, so overlong text is cut at the bar's edge.
        Ui.Text(r, text, 16, Color.white, TextAnchor.MiddleCenter, false, true);
    }
}

internal static class Keys
{
    // "v", "CapsLock", "Mouse3"; a lone digit is its Alpha key.
    public static KeyCode Parse(string name, KeyCode fallback)
    {
        var s = (name ?? "").Trim();
        // A single digit maps by its offset from Alpha0, so "7" gives Alpha7. Enum.TryParse would
        // read "7" as the raw enum value 7.
        if (s.Length == 1 && char.IsDigit(s[0])) return KeyCode.Alpha0 + (s[0] - '0');
        // Null or blank input and names not starting with a letter give the fallback, which also
        // keeps numeric strings such as "13" or "-1" away from TryParse.
        if (s.Length == 0 || !char.IsLetter(s[0])) return fallback;
        // The match ignores case, so "capslock" works; an unknown name gives the fallback.
        return Enum.TryParse(s, true, out KeyCode k) ? k : fallback;
    }

    public static bool RawHeld(KeyCode k) => Input.GetKey(k);
    public static bool RawDown(KeyCode k) => Input.GetKeyDown(k);

    /// <summary>
    /// Starts at -10 so Suppressed is false in the first frames, before any box was marked.
    /// </summary>
    private static int _boxFrame = -10;
    /// <summary>
    /// Call this every frame a text box is showing. With a mark at frame 100, Suppressed is true in
    /// frames 100 and 101 and false from 102.
    /// </summary>
    public static void MarkTextBox() => _boxFrame = Time.frameCount;
    // The key that sends or closes a box is still down the frame after, and mustn't act in the game.
    public static bool Suppressed => Time.frameCount - _boxFrame <= 1;
}

// Plain IMGUI drawing.
internal static class Ui
{
    public static void Fill(Rect r, Color c)
    {
        // GUI.color tints everything drawn after it, so the previous colour is put back.
        var was = GUI.color;
        GUI.color = c;
        GUI.DrawTexture(r, Texture2D.whiteTexture);
        GUI.color = was;
    }

    /// <summary>
    /// Draws four strips of thickness t inside r, so the border never grows the rectangle.
    /// </summary>
    public static void Frame(Rect r, Color c, float t)
    {
        Fill(new Rect(r.x, r.y, r.width, t), c);
        Fill(new Rect(r.x, r.yMax - t, r.width, t), c);
        Fill(new Rect(r.x, r.y, t, r.height), c);
        Fill(new Rect(r.x + r.width - t, r.y, t, r.height), c);
    }

    public static void Text(Rect r, string text, int size, Color c, TextAnchor anchor, bool wrap = true, bool clip = false)
    {
        // A new style copied from the skin's label on each call, so size, alignment and colour
        // changes never reach GUI.skin.label.
        var st = new GUIStyle(GUI.skin.label) { fontSize = size, alignment = anchor, wordWrap = wrap, clipping = clip ? TextClipping.Clip : TextClipping.Overflow };
        st.normal.textColor = c;
        GUI.Label(r, text, st);
    }
}
