/*
 * Registers the mod's MelonPreferences entries in the StreetTalk category and exposes them as
 * static read-only properties that other code reads whenever it needs a value. Create must run
 * before the entries hold the player's values. Until then every property falls back to its
 * built-in default, because the entry fields are still null. Numbers are clamped and strings
 * trimmed on each read, so callers get usable values even when the file holds out-of-range or
 * padded text.
 */
using FybCommon;
using MelonLoader;
using UnityEngine;

namespace StreetTalkMod;

internal static class Settings
{
    /// <summary>
    /// Backing entries filled by Create; they stay null until it runs, and the getters below handle
    /// that with ?. and a default.
    /// </summary>
    private static MelonPreferences_Entry<string> _talkKey, _typeKey, _chatKey;
    private static MelonPreferences_Entry<string> _aiMode, _aiKey, _aiModel, _aiUrl;
    private static MelonPreferences_Entry<bool> _voices, _subtitles, _hints, _extraVoices, _stopToTalk, _grunts;
    private static MelonPreferences_Entry<float> _range, _volume, _aiTimeout;

    public static void Create()
    {
        // Reuses the category if it is already registered, otherwise creates it with its display
        // name.
        var c = MelonPreferences.GetCategory("StreetTalk") ?? MelonPreferences.CreateCategory("StreetTalk", "Street Talk");
        _talkKey = c.CreateEntry("TalkKey", "Z", "Hold to talk", "Hold this key and speak to the person you're looking at. Let go when you're done. (Not T: the game opens your texts with T.)");
        // This hidden flag makes the T-to-Z migration below run once per preferences file; after
        // it is true, a player who sets T again keeps it.
        var moved = c.CreateEntry("TalkKeyMoved", false, "Talk key moved off T", "Set by the mod after it moves the talk key off T once. Leave it.", is_hidden: true);
        if (!moved.Value)
        {
            // One-time migration from the old T default (which the game stole for texting).
            if (string.Equals((_talkKey.Value ?? "").Trim(), "T", System.StringComparison.OrdinalIgnoreCase)) _talkKey.Value = "Z";
            // Set even when the key was not T, so the check is skipped on every later start.
            moved.Value = true;
            // Saves at once so the flag and any changed key persist; an exception from the save is
            // swallowed, so the rest of Create still runs.
            try { c.SaveToFile(false); } catch { }
        }
        _typeKey = c.CreateEntry("TypeKey", "Y", "Type to talk", "Opens a small box to type what you want to say (for players without a mic).");
        _chatKey = c.CreateEntry("VoiceChatKey", "", "Your voice chat key (optional)", "If you use push-to-talk in Discord or another voice chat, put that key here (for example V, CapsLock or Mouse4) and people will also listen while you hold it. Empty = off.");
        _range = c.CreateEntry("Range", 7f, "How far you can talk (metres)", "How close someone has to be to hear you (3 to 15).");
        _voices = c.CreateEntry("Voices", true, "Spoken replies", "People answer out loud with the Windows voices (each person has their own voice). Off = speech bubbles only.");
        _volume = c.CreateEntry("VoiceVolume", 1f, "Voice volume", "How loud people's voices are (0 to 2).");
        _extraVoices = c.CreateEntry("ExtraVoices", true, "Use every installed voice", "Also use the extra Windows voices installed with language packs (Mark, George, Hazel...), so more people sound different.");
        _grunts = c.CreateEntry("GameSounds", true, "Game voice sounds", "When spoken replies are off (or Windows has no voices), people make the game's own voice sounds as they answer.");
        _subtitles = c.CreateEntry("Subtitles", true, "Subtitles", "Shows what you said and their answer at the bottom of the screen too.");
        _hints = c.CreateEntry("Hints", true, "Key hints", "Shows a small hint when you look at someone you can talk to (it hides itself after a few chats).");
        _stopToTalk = c.CreateEntry("StopToTalk", true, "People stop to talk", "People stop and turn to you while you talk to them (never cops chasing you or anyone busy).");
        _aiMode = c.CreateEntry("AIMode", "Off", "AI replies",
            "Off = the mod's own reply generator (no internet, nothing to set up). Claude or OpenAI = free-form replies with your own API key. Ollama = a free AI running on your own PC (ollama.com). Custom = any OpenAI-compatible server (LM Studio, etc.) at AIUrl.");
        _aiKey = c.CreateEntry("AIKey", "", "AI API key", "Your own Claude or OpenAI API key. It stays on your PC and is only sent to that company. Leave empty for Ollama.");
        _aiModel = c.CreateEntry("AIModel", "", "AI model", "Leave empty for the default (claude-haiku-4-5, gpt-4o-mini or llama3.2), or name another model.");
        _aiUrl = c.CreateEntry("AIUrl", "", "AI server address", "Only for Ollama or Custom. Empty = Ollama's default (http://localhost:11434). For Custom, the full chat completions address.");
        _aiTimeout = c.CreateEntry("AITimeout", 10f, "AI time limit (seconds)", "If the AI takes longer than this, the person answers with the mod's own generator instead (3 to 60).");
    }

    /// <summary>
    /// Z (or Y for TypeKey) is passed to Keys.Parse as the fallback, and a null value reaches it if
    /// Create has not run.
    /// </summary>
    public static KeyCode TalkKey => Keys.Parse(_talkKey?.Value, KeyCode.Z);
    public static KeyCode TypeKey => Keys.Parse(_typeKey?.Value, KeyCode.Y);
    /// <summary>
    /// Empty text turns the voice chat key off by returning KeyCode.None. Mouse4 and Mouse5 are
    /// mapped by hand because Unity numbers mouse buttons from Mouse0 (left), so the fourth button
    /// is KeyCode.Mouse3. Any other text goes through Keys.Parse with None as the fallback.
    /// </summary>
    public static KeyCode ChatKey
    {
        get
        {
            string v = (_chatKey?.Value ?? "").Trim();
            if (v.Length == 0) return KeyCode.None;
            if (v.Equals("Mouse4", System.StringComparison.OrdinalIgnoreCase)) return KeyCode.Mouse3;
            if (v.Equals("Mouse5", System.StringComparison.OrdinalIgnoreCase)) return KeyCode.Mouse4;
            return Keys.Parse(v, KeyCode.None);
        }
    }

    /// <summary>
    /// Clamped on every read, e.g. a stored 20 reads as 15 and a stored 1 as 3.
    /// </summary>
    public static float Range => Mathf.Clamp(_range?.Value ?? 7f, 3f, 15f);
    public static bool Voices => _voices?.Value ?? true;
    public static float Volume => Mathf.Clamp(_volume?.Value ?? 1f, 0f, 2f);
    public static bool ExtraVoices => _extraVoices?.Value ?? true;
    public static bool GameSounds => _grunts?.Value ?? true;
    public static bool Subtitles => _subtitles?.Value ?? true;
    public static bool Hints => _hints?.Value ?? true;
    public static bool StopToTalk => _stopToTalk?.Value ?? true;

    /// <summary>
    /// Trimmed but with its case left as typed, so code that compares against the mode must handle
    /// case itself.
    /// </summary>
    public static string AiMode => (_aiMode?.Value ?? "Off").Trim();
    public static string AiKey => (_aiKey?.Value ?? "").Trim();
    public static string AiModel => (_aiModel?.Value ?? "").Trim();
    public static string AiUrl => (_aiUrl?.Value ?? "").Trim();
    /// <summary>
    /// Same clamping for the time limit: a stored 0 reads as 3 seconds and 120 as 60.
    /// </summary>
    public static float AiTimeout => Mathf.Clamp(_aiTimeout?.Value ?? 10f, 3f, 60f);
}
