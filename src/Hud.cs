/*
 * Draws the conversation HUD from Draw, which picks one main panel by priority from Talk's state
 * (typing box, then listening meter, then talk hint) and then layers subtitles and a timed notice
 * on top. Notice, You and Them store their text with an expiry on Time.unscaledTime, and Draw
 * checks against the same clock, so messages keep counting down while the game is paused or
 * slowed. Clear wipes all three at once. Every size goes through K, so the layout scales with
 * screen height, and Lines lets boxes grow with the text they hold.
 */
using System;
using FybCommon;
using UnityEngine;

namespace StreetTalkMod
{
    // All the things StreetTalk draws: the talk prompt, "Listening" with a live level meter, the
    // type-it box, notices, and optional subtitles.
    internal static class Hud
    {
        /// <summary>
        /// Panel is the shared backing of the notice, listening and typing panels; each frame
        /// reuses Gold's RGB with its own alpha.
        /// </summary>
        static readonly Color Panel = new(0.05f, 0.05f, 0.07f, 0.82f);
        static readonly Color Gold = new(1f, 0.78f, 0.3f);
        static readonly Color Soft = new(0.82f, 0.82f, 0.86f);
        static readonly Color YouColor = new(0.62f, 0.85f, 1f);

        /// <summary>
        /// A message shows only while its text is non-null and now is before its expiry time, in
        /// unscaled seconds.
        /// </summary>
        static string _notice; static float _noticeUntil;
        static string _you, _themName, _them; static float _youUntil, _themUntil;

        /// <summary>
        /// Only one notice exists at a time, so a newer call replaces the older one and resets the
        /// timer.
        /// </summary>
        public static void Notice(string text, float seconds) { _notice = text; _noticeUntil = Time.unscaledTime + seconds; }

        // A line of the back-and-forth, so you can read what was said and not just hear it.
        public static void You(string text) { _you = text; _youUntil = Time.unscaledTime + 5f; }
        /// <summary>
        /// The reply lingers at least 3 seconds: seconds of 1.5 gives 3, and 6 gives 6.
        /// </summary>
        public static void Them(string name, string text, float seconds)
        {
            _themName = name; _them = text;
            _themUntil = Time.unscaledTime + Mathf.Max(3f, seconds);
        }

        public static void Clear() { _you = _them = _notice = null; _themUntil = _youUntil = _noticeUntil = 0; }

        /// <summary>
        /// K is screen height over 1080, clamped to 0.9..2: 1080 gives 1, 720 gives 0.67 raised to
        /// 0.9, and 4320 gives 4 capped at 2.
        /// </summary>
        static float K => Mathf.Clamp(Screen.height / 1080f, 0.9f, 2f);
        /// <summary>
        /// At 1440 px high, K is 1.333, so Font(19f) is 25.33, rounded to 25.
        /// </summary>
        static int Font(float px) => Mathf.RoundToInt(px * K);

        /// <summary>
        /// Rough wrap estimate assuming each glyph is 0.55 of the font size wide: 100 characters at
        /// size 19 in 600 px give 1045 / 600 = 1.74, so 2 lines. Results are kept to 1..5, so boxes
        /// stop growing after five lines, and the 60 px floor keeps a tiny width from inflating the
        /// count.
        /// </summary>
        static int Lines(string text, int size, float width) =>
            Mathf.Clamp(Mathf.CeilToInt(text.Length * size * 0.55f / Mathf.Max(60f, width)), 1, 5);

        public static void Draw()
        {
            float now = Time.unscaledTime;

            // At most one of these three is drawn, so the hint disappears while typing or
            // listening.
            if (Talk.TypingOpen) DrawTyping();
            else if (Talk.Listening || Talk.WaitingForWords) DrawListening();
            else if (Talk.HintsWanted && Talk.HintName != null) DrawHint(Talk.HintName);

            // Drawn after the panel so subtitles and then the notice paint over it.
            if (Settings.Subtitles) DrawSubtitles(now);
            if (_notice != null && now < _noticeUntil) DrawNotice(_notice);
        }

        static void DrawNotice(string text)
        {
            float w = Mathf.Min(Screen.width - 40f, 820f * K);
            int size = Font(19f);
            // Height is lines times a 1.4 line spacing plus padding: 2 lines at size 19 give 53.2
            // + 14 = 67.2 at K 1.
            float h = Lines(text, size, w - 28f * K) * size * 1.4f + 14f * K;
            var r = new Rect((Screen.width - w) * 0.5f, Screen.height * 0.58f, w, h);
            Ui.Fill(r, Panel);
            Ui.Frame(r, new Color(Gold.r, Gold.g, Gold.b, 0.45f), 1f);
            Ui.Text(new Rect(r.x + 14f * K, r.y, r.width - 28f * K, r.height), text, size, Color.white, TextAnchor.MiddleCenter);
        }

        static void DrawHint(string name)
        {
            // The chat key is mentioned only when one is bound, meaning anything other than
            // KeyCode.None.
            string chat = Settings.ChatKey != KeyCode.None ? $" (or {Settings.ChatKey})" : "";
            FortifyApi.Hint($"[{Settings.TalkKey}]{chat} Hold to talk to {name}      [{Settings.TypeKey}] Type to {name}");
        }

        static void DrawListening()
        {
            float w = Mathf.Min(Screen.width - 40f, 680f * K);
            float h = 140f * K;
            var r = new Rect((Screen.width - w) * 0.5f, Screen.height * 0.62f, w, h);
            Ui.Fill(r, Panel);
            Ui.Frame(r, new Color(Gold.r, Gold.g, Gold.b, 0.6f), 2f);

            float pad = 16f * K;
            // While RecoState is 0 or 1, the header says recognition is still starting rather than
            // claiming to listen.
            string head = Talk.WaitingForWords ? "Got it..."
                : (Speech.RecoState == 1 || Speech.RecoState == 0) ? "Starting Windows speech recognition..."
                : "Listening...";
            string who = "talking to " + Talk.ListenName;
            Ui.Text(new Rect(r.x + pad, r.y + 8f * K, w * 0.5f, 28f * K), head, Font(21f), Color.white, TextAnchor.MiddleLeft);
            Ui.Text(new Rect(r.x + w * 0.45f, r.y + 8f * K, w * 0.55f - pad, 28f * K), who, Font(19f), Gold, TextAnchor.MiddleRight);

            // the honest bit: a bar that moves when there is actually sound getting through
            int level = Talk.WaitingForWords ? 0 : Mathf.Clamp(Speech.MicLevel, 0, 100);
            // Each bar covers 100 / 12 = 8 level points after integer division.
            const int bars = 12;
            float bx = r.x + pad, by = r.y + 42f * K, bw = 10f * K, barGap = 4f * K, barH = 18f * K;
            for (int i = 0; i < bars; i++)
            {
                // Bar i lights when level exceeds 8i + 2: level 3 lights bar 0 only, and 91 lights
                // all twelve. Level is forced to 0 while waiting for words, so every bar goes
                // dark.
                bool on = level > i * (100 / bars) + 2;
                // Bars 0..7 are green, 8..10 gold and the last one red.
                Color c = on ? (i < bars * 2 / 3 ? new Color(0.45f, 0.9f, 0.5f) : i < bars - 1 ? Gold : new Color(1f, 0.45f, 0.35f))
                             : new Color(1, 1, 1, 0.12f);
                Ui.Fill(new Rect(bx + i * (bw + barGap), by, bw, barH), c);
            }

            string heard = Speech.Partial;
            // Heard text is quoted; with nothing heard, the placeholder shows only while still
            // listening.
            string line = string.IsNullOrEmpty(heard) ? (Talk.WaitingForWords ? "" : "Say something...") : "\"" + heard + "\"";
            // The text starts 10 px past the last bar and takes the remaining width inside the
            // padding.
            Ui.Text(new Rect(bx + bars * (bw + barGap) + 10f * K, by - 6f * K, w - pad * 2f - bars * (bw + barGap) - 10f * K, 30f * K),
                line, Font(18f), string.IsNullOrEmpty(heard) ? new Color(1, 1, 1, 0.45f) : Color.white, TextAnchor.MiddleLeft, false, true);

            // The footer names whichever key started this listen, so it matches what the player is
            // holding.
            string how = Talk.ByChatKey ? Settings.ChatKey.ToString() : Settings.TalkKey.ToString();
            string foot = Talk.WaitingForWords ? "Working out what you said..." : "Let go of " + how + " when you're done";
            Ui.Text(new Rect(r.x + pad, r.yMax - 36f * K, w - pad * 2f, 28f * K), foot, Font(16f), Soft, TextAnchor.MiddleLeft, false, true);
        }

        static void DrawTyping()
        {
            float w = Mathf.Min(Screen.width - 40f, 740f * K);
            float h = 164f * K;
            var r = new Rect((Screen.width - w) * 0.5f, Screen.height * 0.6f, w, h);
            Ui.Fill(r, Panel);
            Ui.Frame(r, new Color(Gold.r, Gold.g, Gold.b, 0.6f), 2f);

            float pad = 16f * K;
            // A null TypeName switches the header to the developer-command prompt.
            string who = Talk.TypeName;
            Ui.Text(new Rect(r.x + pad, r.y + 8f * K, w - pad * 2f, 28f * K),
                who != null ? "Say something to " + who : "Developer command", Font(21f), Gold, TextAnchor.MiddleLeft);

            var box = new Rect(r.x + pad, r.y + 46f * K, w - pad * 2f, 60f * K);
            Ui.Fill(box, new Color(0f, 0f, 0f, 0.7f));
            Ui.Frame(box, new Color(1, 1, 1, 0.25f), 1f);
            // The caret flips every half second: floor of time times 2 is even for the first 0.5 s
            // and odd for the next.
            bool caret = (int)(Time.unscaledTime * 2f) % 2 == 0;
            string t = Talk.TypeText;
            // show the end of what's been typed when it gets long, so you always see what you're writing
            int maxChars = Mathf.Max(20, (int)(box.width / (11.2f * K)));
            // TypeText must be non-null here. The 11.2 px-per-character guess sets maxChars (at
            // least 20); with 50 allowed and 70 typed, it shows "..." plus the last 47 characters,
            // 50 in all.
            string shown = t.Length > maxChars ? "..." + t.Substring(t.Length - maxChars + 3) : t;
            Ui.Text(new Rect(box.x + 10f * K, box.y, box.width - 20f * K, box.height),
                shown + (caret ? "_" : " "), Font(21f), Color.white, TextAnchor.MiddleLeft, false, true);

            // One row in the panel, under the box.
            float by = r.yMax - 42f * K;
            // The key labels and their actions sit at fixed scaled offsets along one row.
            float bx = r.x + pad;
            Ui.Text(new Rect(bx, by, 90f * K, 32f * K), "[Enter]", Font(17f), Gold, TextAnchor.MiddleLeft, false, true);
            Ui.Text(new Rect(bx + 74f * K, by, 120f * K, 32f * K), "Say it", Font(17f), Color.white, TextAnchor.MiddleLeft, false, true);
            Ui.Text(new Rect(bx + 170f * K, by, 70f * K, 32f * K), "[Esc]", Font(17f), Gold, TextAnchor.MiddleLeft, false, true);
            Ui.Text(new Rect(bx + 226f * K, by, 120f * K, 32f * K), "Cancel", Font(17f), Color.white, TextAnchor.MiddleLeft, false, true);
        }

        static void DrawSubtitles(float now)
        {
            bool haveYou = _you != null && now < _youUntil;
            bool haveThem = _them != null && now < _themUntil;
            // Each subtitle expires on its own; with both gone nothing is drawn.
            if (!haveYou && !haveThem) return;

            float w = Mathf.Min(Screen.width - 40f, 900f * K);
            // Subtitles stack downward from 76% of the screen height.
            float y = Screen.height * 0.76f;

            if (haveYou)
            {
                string line = "You: " + _you;
                int size = Font(19f);
                float sh = Lines(line, size, w - 24f * K) * size * 1.4f + 10f * K;
                var r = new Rect((Screen.width - w) * 0.5f, y, w, sh);
                Ui.Fill(r, new Color(0f, 0f, 0f, 0.66f));
                Ui.Text(new Rect(r.x + 12f * K, r.y, r.width - 24f * K, r.height), line, size, YouColor, TextAnchor.MiddleCenter);
                // When both lines show, the reply goes under the player's line with a 6 px gap.
                y += sh + 6f * K;
            }

            if (haveThem)
            {
                // Uses the name passed to Them together with the text.
                string line = _themName + ": " + _them;
                int size = Font(19f);
                float sh = Lines(line, size, w - 24f * K) * size * 1.4f + 10f * K;
                var r = new Rect((Screen.width - w) * 0.5f, y, w, sh);
                Ui.Fill(r, new Color(0f, 0f, 0f, 0.66f));
                Ui.Text(new Rect(r.x + 12f * K, r.y, r.width - 24f * K, r.height), line, size, Color.white, TextAnchor.MiddleCenter);
            }
        }
    }
}
