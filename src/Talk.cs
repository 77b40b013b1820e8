/*
 * Runs the player's spoken and typed conversations with nearby NPCs from the per-frame Update,
 * which empties the log, voice-clip, recognition and AI result queues before it reads keys or the
 * open text box. Holding the talk or chat key picks a target and starts recognition tagged with a
 * ticket. Recognised text, or text typed into the box, goes through Converse, which builds a reply
 * and then either asks the AI or answers straight away. Say passes the reply to the voice worker
 * or shows it at once, and ShowLine splits it into timed bubbles that UpdateSessions puts up frame
 * by frame. All per-NPC state lives in Sessions, keyed by the NPC's native pointer, and ResetAll
 * clears it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FybCommon;
using Il2CppFishNet.Connection;
using Il2CppFishNet.Object;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppScheduleOne;
using Il2CppScheduleOne.AvatarFramework.Animation;
using Il2CppScheduleOne.AvatarFramework.Emotions;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Dialogue;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.Guns;
using Il2CppScheduleOne.Messaging;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.NPCs.Behaviour;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.Police;
using Il2CppScheduleOne.Quests;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.VoiceOver;
using MelonLoader;
using MelonLoader.Utils;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityObject = UnityEngine.Object;

namespace StreetTalkMod;

internal static class Talk
{
    public static bool Listening => _listening;
    public static bool WaitingForWords => _waitHeard;
    public static string ListenName => _listenTo?.First ?? "";
    /// <summary>
    /// Seconds the key has been held, measured from the press that started listening; 0 whenever
    /// nothing is being listened to.
    /// </summary>
    public static float ListenSeconds => _listening ? Time.unscaledTime - _pressAt : 0;
    public static bool ByChatKey => _byChatKey;
    public static bool TypingOpen => _typing;
    /// <summary>
    /// Null while typing with no target, which only happens when dev keys let the box open without
    /// anyone in view.
    /// </summary>
    public static string TypeName => _typeTo?.First;
    public static string TypeText => Buf.ToString();

    /// <summary>
    /// Gives a name only if the last hint scan was under half a second ago. UpdateHint rescans
    /// every 0.2 s while hints are wanted, so the name drops to null soon after hints stop being
    /// wanted.
    /// </summary>
    public static string HintName => _hint != null && Time.unscaledTime - _hintAt < 0.5f ? _hintName : null;
    /// <summary>
    /// Hints stop after three conversations. _chats counts replies Converse has produced and is
    /// reset only in Loaded.
    /// </summary>
    public static bool HintsWanted => Settings.Hints && _chats < 3 && !_listening && !_typing && !_waitHeard;

    /// <summary>
    /// Clearing _prepared makes the next in-game frame call Speech.Prepare again, and clearing
    /// _chats brings the hints back; Unloaded leaves both as they are.
    /// </summary>
    public static void Loaded() { ResetAll(); _prepared = false; _chats = 0; }
    public static void Unloaded() => ResetAll();

    public static void Update()
    {
        // Logs are drained before the in-game check, so worker messages still reach the log while
        // at a menu.
        DrainLogs();
        // Any exception from reading the local player is treated the same as having no player.
        Player me = null; try { me = Player.Local; } catch { }
        // Outside a game, state is reset only when something is active, and the worker queues are
        // still emptied so they don't grow.
        if (!FortifyApi.InGame || me == null) { if (_listening || _typing || _waitHeard || Sessions.Count > 0) ResetAll(); DrainStale(); return; }

        // Runs once, on the first frame in a game after Loaded.
        if (!_prepared) { _prepared = true; Speech.Prepare(); }
        // Worker results are consumed before input is read, so a line or reply started by them is
        // in place when the sessions are updated further down.
        DrainSpoken();
        DrainHeard();
        DrainAi();

        // While the box is closed, game keys that were left switched off are switched back on
        // before the talk keys are read.
        if (_typing) UpdateTyping(); else { if (FortifyApi.GameKeysOff) FortifyApi.GameKeys(true); UpdateKeys(); }

        if (_waitHeard && Time.unscaledTime - _releasedAt > 9) { _waitHeard = false; _listenTo = null; } // never heard anything and never heard the player go quiet
        UpdateSessions();
        Mouth.Update();
        UpdateHint();
    }

    public static void LateUpdate() { }

    /// <summary>
    /// Returns false on the first condition that blocks talking. Each probe has its own try, so a
    /// check that throws is treated as not blocking.
    /// </summary>
    private static bool CanAct()
    {
        if (_typing) return false;
        try { if (GameInput.IsTyping) return false; } catch { }
        if (Keys.Suppressed) return false;
        try { var pm = Singleton<PauseMenu>.Instance; if (pm != null && pm.IsPaused) return false; } catch { }
        try { var cam = PlayerSingleton<PlayerCamera>.Instance; if (cam != null && cam.ActiveUIElementCount > 0) return false; } catch { }
        try { var pm = PlayerSingleton<PlayerMovement>.Instance; if (pm != null && !pm.CanMove) return false; } catch { }
        try { var ph = PlayerSingleton<Phone>.Instance; if (ph != null && ph.IsOpen) return false; } catch { }
        try { if (DialogueHandler.ActiveDialogue != null) return false; } catch { }
        try
        {
            var p = Player.Local;
            if (p == null || p.IsSleeping || p.IsArrested || p.IsUnconscious) return false;
            if (p.Health != null && !p.Health.IsAlive) return false;
        }
        catch { }
        return true;
    }

    // Keys.RawHeld(), plus the mouse buttons through Unity's new input system for when the old
    // Input Manager throws on them.
    private static bool Held(KeyCode k)
    {
        if (k == KeyCode.None) return false;
        // The fallback maps only five buttons, so Mouse5 and Mouse6 read as not held once the
        // legacy call throws.
        if (k >= KeyCode.Mouse0 && k <= KeyCode.Mouse6)
        {
            // The legacy input call is tried again on every call, not only until its first
            // failure.
            try { return Input.GetKey(k); } catch { }
            try
            {
                var m = Mouse.current;
                if (m == null) return false;
                switch (k)
                {
                    case KeyCode.Mouse0: return m.leftButton.isPressed;
                    case KeyCode.Mouse1: return m.rightButton.isPressed;
                    case KeyCode.Mouse2: return m.middleButton.isPressed;
                    case KeyCode.Mouse3: return m.backButton.isPressed;
                    case KeyCode.Mouse4: return m.forwardButton.isPressed;
                }
            }
            catch { }
            return false;
        }
        return Keys.RawHeld(k);
    }

    private static void UpdateKeys()
    {
        var ok = CanAct();
        var listen = Settings.TalkKey; var chat = Settings.ChatKey;
        bool holdingListen = ok && Held(listen);
        // The chat key only counts when it is set and differs from the talk key. Holding both keys
        // at once counts as the talk key, because Begin gets chatKey only when the talk key is up.
        bool holdingChat = ok && chat != KeyCode.None && chat != listen && Held(chat);
        bool down = holdingListen || holdingChat;

        // Begin runs only on the frame the key goes down. A press that finds no target therefore
        // does not retry on every frame it stays held; the key has to be released and pressed
        // again.
        if (!_listening && down && !_wasHeld) Begin(holdingChat && !holdingListen);
        else if (_listening && !down) End();
        _wasHeld = down;

        // The text box can't open in the middle of a listen.
        if (ok && !_listening && Keys.RawDown(Settings.TypeKey)) OpenTyping();
    }

    // ---- Listening ------------------------------------------------------

    private static void Begin(bool chatKey)
    {
        var target = PickTarget();
        // Presses of the chat key fail silently; only the talk key explains why nobody was picked.
        if (target == null) { if (!chatKey) Hud.Notice("Look at someone close by to talk to them.", 2.5f); return; }
        // In this recognizer state the press is refused, and again only the talk key shows the
        // reason.
        if (Speech.RecoState == 3) { if (!chatKey) Hud.Notice("Windows speech recognition isn't available (" + Speech.RecoError + "). Press " + Settings.TypeKey + " to type instead.", 7); return; }

        var s = SessionFor(target); if (s == null) return;
        _listenTo = s; _listening = true; _waitHeard = false; _byChatKey = chatKey; _pressAt = Time.unscaledTime;
        // Each press gets a new ticket, so DrainHeard ignores results that belong to earlier
        // presses.
        _ticket++;
        // Anything the NPC was still saying is cut off, so the player can talk over them.
        Hush(s);
        s.LastActive = Time.unscaledTime;
        Attend(s, 14);   // they keep their eyes on you while you're listening
        Speech.Listen(_ticket);
    }

    private static void End()
    {
        _listening = false;
        if (Time.unscaledTime - _pressAt < 0.3f) { Speech.Cancel(); _listenTo = null; return; } // a tap, not close enough to call it speech
        // After a release, recognition finishes what it caught. Update gives up on the result if
        // none comes within 9 seconds.
        Speech.Release();
        _waitHeard = true; _releasedAt = Time.unscaledTime;
    }

    private static void DrainHeard()
    {
        while (Speech.HeardQueue.TryDequeue(out var h))
        {
            // Self-test results skip the ticket and target checks completely.
            if (h.Test) { SelfTestResult(h); continue; }
            if (h.Ticket != _ticket) continue; // a late one from a conversation that's already gone
            // A tap or a timeout has already cleared the target, so a result that arrives
            // afterwards is dropped.
            if (_listenTo == null) continue;

            // Taking the target here means only the first matching result for a press acts on it.
            var s = _listenTo; _listenTo = null; _waitHeard = false;
            if (h.Failed) { Hud.Notice("Couldn't listen to your mic (" + h.Error + "). Press " + Settings.TypeKey + " to type instead.", 8); TalkCore.Log?.Warning("Listening failed: " + h.Error); continue; }

            var said = (h.Text ?? "").Trim();
            // _silent counts empty results in a row where no sound came through. The first gets a
            // short 4 s hint; the second and later get the longer 10 s advice.
            if (said.Length == 0)
            {
                // The engine heard something and then gave up on it, which is what low mic levels look
                // like. Nothing at all came through is a different story, and it usually means the
                // recording device in Windows is wrong or not allowed.
                if (h.Sound) { _silent = 0; if (Alive(s)) Didnt(s); }
                else { _silent++; Hud.Notice(_silent < 2 ? "Nobody heard you. Is your mic on?" : "Your mic stayed silent. Check it's the Windows default recording device and that Windows lets desktop apps use the microphone (Settings, Privacy, Microphone).", _silent < 2 ? 4f : 10f); }
                continue;
            }
            // Any real words reset the silence count.
            _silent = 0;
            Converse(s, said);
        }
    }

    // ---- Typed -----------------------------------------------------------

    private static void OpenTyping()
    {
        var target = PickTarget();
        Session s = target != null ? SessionFor(target) : null;
        // With no target the box opens only when dev keys are on, so that slash commands can still
        // be typed.
        if (s == null && !FortifyApi.DevKeys) { Hud.Notice("Look at someone close by to talk to them.", 2.5f); return; }

        // The frame is recorded so that UpdateTyping can skip the frame in which the opening key
        // is still down.
        _typeTo = s; _typing = true; _typeFrame = Time.frameCount;
        Buf.Clear();
        FortifyApi.OpenMenu(MenuName); FortifyApi.Typing(true); FortifyApi.GameKeys(false); // esc shuts it again, which is what the player expects
        // Facing lasts 25 s here, longer than for speaking, because typing takes more time.
        if (s != null) { Hush(s); Attend(s, 25); s.LastActive = Time.unscaledTime; }
    }

    private static void CloseTyping(bool send)
    {
        // The guard stops a second close from toggling the menu and game keys again.
        if (!_typing) return;
        _typing = false; FortifyApi.Typing(false); FortifyApi.GameKeys(true); FortifyApi.CloseMenu(MenuName);
        var s = _typeTo; _typeTo = null;
        var said = Buf.ToString().Trim(); Buf.Clear();
        if (!send || said.Length == 0) return;

        // Slash commands are run only when dev keys are on; otherwise a line starting with a slash
        // is spoken like any other.
        if (said.StartsWith("/") && FortifyApi.DevKeys) { Dev(s, said); return; }

        // The session is checked again because the NPC may have died or been destroyed while the
        // player was typing.
        if (s == null || !Alive(s)) { Hud.Notice("They walked off before you finished.", 3); return; }
        Converse(s, said);
    }

    private static void UpdateTyping()
    {
        // The box closes once the target is gone or farther than the greater of 12 and twice the
        // range. For example, a range of 5 gives 12 and a range of 8 gives 16.
        if (_typeTo != null && (!Alive(_typeTo) || Distance(_typeTo) > Math.Max(12, Settings.Range * 2)))
        {
            CloseTyping(false);
            Hud.Notice("They walked off.", 3);
            return;
        }
        // The text box is marked on every frame it stays open.
        Keys.MarkTextBox();
        // The key that opened the box is still down on the first frame, and would type a letter.
        if (Time.frameCount - _typeFrame < 2) return;

        // Escape throws away whatever was typed.
        if (Keys.RawDown(KeyCode.Escape)) { CloseTyping(false); return; }

        string add = TypedThisFrame(Keys.RawHeld(KeyCode.LeftShift) || Keys.RawHeld(KeyCode.RightShift));
        for (int i = 0; i < add.Length; i++)
        {
            char c = add[i];
            // Backspace removes the last character and does nothing on an empty buffer.
            if (c == '\b') { if (Buf.Length > 0) Buf.Length--; continue; }
            // Enter sends the line straight away, and any characters that follow it in the same
            // frame are dropped.
            if (c == '\n' || c == '\r') { CloseTyping(true); return; }
            // Other control characters and DEL are dropped.
            if (c < 32 || c == 127) continue;
            // Characters beyond MaxTyped (160) are dropped without any notice.
            if (Buf.Length < MaxTyped) Buf.Append(c);
        }
        // Keypad Enter is checked after this frame's characters, so they are kept in the line it
        // sends.
        if (Keys.RawDown(KeyCode.KeypadEnter)) CloseTyping(true);
    }

    private const string MenuName = "StreetTalk_Type";
    private const int MaxTyped = 160;

    // Turn the physical keys that go into a sentence into characters directly, for when the old
    // input system's text isn't available. Only runs while the box is open.
    private static readonly (KeyCode k, char lower, char upper)[] TypeKeys = BuildTypeKeys();

    /// <summary>
    /// The table follows a US keyboard layout and is built once, when the class is first used.
    /// </summary>
    private static (KeyCode, char, char)[] BuildTypeKeys()
    {
        var list = new List<(KeyCode, char, char)>();
        // This relies on KeyCode.A to KeyCode.Z being consecutive enum values.
        for (char c = 'a'; c <= 'z'; c++) list.Add((KeyCode.A + (c - 'a'), c, char.ToUpperInvariant(c)));
        string shifted = ")!@#$%^&*(";
        // The shifted digits are indexed by the digit itself, so Alpha1 gives '!' and Alpha0 gives
        // ')'.
        for (int i = 0; i <= 9; i++) list.Add((KeyCode.Alpha0 + i, (char)('0' + i), shifted[i]));
        list.Add((KeyCode.Space, ' ', ' '));
        list.Add((KeyCode.Minus, '-', '_'));
        list.Add((KeyCode.Equals, '=', '+'));
        list.Add((KeyCode.Period, '.', '>'));
        list.Add((KeyCode.Comma, ',', '<'));
        list.Add((KeyCode.Quote, '\'', '"'));
        list.Add((KeyCode.Slash, '/', '?'));
        list.Add((KeyCode.Semicolon, ';', ':'));
        // Backspace and Return map to the control characters that UpdateTyping already handles,
        // whichever input path produced them.
        list.Add((KeyCode.Backspace, '\b', '\b'));
        list.Add((KeyCode.Return, '\n', '\n'));
        return list.ToArray();
    }

    /// <summary>
    /// Once legacy text input throws, this stays false for the rest of the process, because nothing
    /// sets it back.
    /// </summary>
    private static bool _legacyTyping = true;
    private static string TypedThisFrame(bool shift)
    {
        if (_legacyTyping)
        {
            // The old input system fills this on its own; once it throws, fall back to the key table.
            try { return Input.inputString ?? ""; }
            catch { _legacyTyping = false; }
        }
        var sb = new StringBuilder();
        // Only keys pressed down this frame are counted, so a held key types a single character
        // with no repeat.
        foreach (var (k, lo, up) in TypeKeys) if (Keys.RawDown(k)) sb.Append(shift ? up : lo);
        return sb.ToString();
    }

    // Who a freshly opened line of chat would go to: whoever's being looked at, and if nobody is most
    // obviously then whoever we were just talking to.
    private static NPC PickTarget()
    {
        // The NPC under the player's gaze comes first. Otherwise the pick falls back to a recent
        // session that is inside a 35 degree cone.
        float range = Settings.Range;
        var seeing = People.LookingAt(range, 14);
        if (seeing != null) return seeing;
        Session best = null;
        float now = Time.unscaledTime;
        foreach (var s in Sessions.Values)
        {
            // Sessions idle for more than 20 seconds are not eligible as the fallback target.
            if (now - s.LastActive > 20) continue;
            if (!Alive(s) || Distance(s) > range || !InView(s.Npc, 35)) continue;
            // Among the eligible sessions, the most recently active one wins.
            if (best == null || s.LastActive > best.LastActive) best = s;
        }
        return best?.Npc;
    }

    private static bool InView(NPC n, float angle)
    {
        var cam = People.Cam(); if (cam == null || n == null) return false;
        // The angle is in degrees, between where the camera points and the direction to the NPC's
        // head.
        try { return Vector3.Angle(cam.forward, People.Head(n) - cam.position) <= angle; }
        catch { return false; }
    }

    private static Session SessionFor(NPC npc)
    {
        if (npc == null) return null;
        // An existing session is reused. One whose NPC reference has gone null is replaced by a
        // new one under the same pointer.
        if (Sessions.TryGetValue(npc.Pointer, out var s) && s.Npc != null) return s;

        s = new Session { Npc = npc, Ptr = npc.Pointer, LastActive = Time.unscaledTime };
        try { s.Id = npc.ID ?? ""; } catch { }
        try { s.First = npc.FirstName ?? ""; } catch { }
        try { s.Full = npc.FullName ?? s.First; } catch { s.Full = s.First; }
        // An empty first name falls back to the first word of the full name, so "Ann Lee" gives
        // "Ann"; with neither name, "They" is used.
        if (s.First.Length == 0) s.First = s.Full.Length > 0 ? s.Full.Split(' ')[0] : "They";
        Sessions[npc.Pointer] = s;
        return s;
    }

    private static bool Alive(Session s)
    {
        if (s?.Npc == null) return false;
        // Counts as alive only if the game object still exists and People.Usable accepts the NPC.
        try { return s.Npc.gameObject != null && People.Usable(s.Npc); }
        catch { return false; } // the NPC has been destroyed since we last looked
    }

    private static float Distance(Session s) => People.Distance(s?.Npc);

    private static NPC _hint; private static float _hintAt; private static string _hintName = "";

    private static void UpdateHint()
    {
        if (!HintsWanted) return;
        // The look test runs at most every 0.2 s, not on every frame.
        if (Time.unscaledTime - _hintAt < 0.2f) return;
        _hintAt = Time.unscaledTime;
        _hint = CanAct() ? People.LookingAt(Settings.Range, 12) : null;
        // The name is read once, when the hint target is picked; if reading it throws, "them" is
        // used.
        if (_hint != null) try { _hintName = _hint.FirstName ?? "them"; } catch { _hintName = "them"; }
    }

    // ---- The exchange ----------------------------------------------------

    private static void Converse(Session s, string said)
    {
        if (!Alive(s)) return;
        // Allows 1.8 times the usual range, so a range of 10 lets a line reach an NPC up to 18
        // away.
        if (Distance(s) > Settings.Range * 1.8f) { Hud.Notice(s.First + " is too far away to hear you.", 3); return; }
        said = said.Trim();
        // Lines longer than 320 characters are cut to 320 before they are shown or answered.
        if (said.Length > 320) said = said.Substring(0, 320);
        // The player's own line goes on the HUD before the reply is worked out, so it still shows
        // when building the reply fails.
        Hud.You(said);

        Situation sit; Mind mind; Reply r;
        // If reading the situation, the mind or the reply throws, the exchange is dropped with
        // only a log warning.
        try
        {
            sit = People.Read(s.Npc);
            mind = Minds.Get(sit);
            r = Brain.Respond(mind, sit, said);
        }
        catch (Exception e) { TalkCore.Log?.Warning("Couldn't work out a reply: " + e.Message); return; }

        // The line counts toward the hint limit only once a reply has been built.
        s.LastActive = Time.unscaledTime; _chats++;
        Attend(s, 16);

        // The AI is asked first when it's set up, with the built-in reply kept for if it fails.
        bool asked = false;
        // Fixed replies skip the AI, and so does everything when the AI isn't configured.
        if (!r.Fixed && Ai.Configured)
        {
            // The built-in reply and its context are stored on the session, so FinishAi can answer
            // with either the AI text or the fallback.
            s.AiTicket = ++_aiTicket; s.AiSince = Time.unscaledTime; s.Fallback = r; s.FallbackSaid = said; s.AiSit = sit; s.AiMind = mind;
            try
            {
                Ai.Ask(Prompt.Build(s.AiTicket, sit, mind, said));
                // The placeholder bubble lasts one second longer than the AI timeout.
                Bubble(s.Npc, "...", Settings.AiTimeout + 1);
                if ((!Settings.Voices || !Speech.TtsReady) && Settings.GameSounds) Mouth.Grunt(s.Npc, EVOLineType.AskingQuestion); // something to watch while the words come in
                asked = true;
            }
            catch (Exception e) { s.AiTicket = 0; TalkCore.Log?.Warning("Couldn't ask the AI: " + e.Message); }
        }
        // Without the AI, the built-in reply is spoken straight away.
        if (!asked) Answer(s, sit, mind, said, r.Text, r.Emotion, r.Ends);
    }

    private static void Didnt(Session s)
    {
        try
        {
            var sit = People.Read(s.Npc);
            var mind = Minds.Get(sit);
            // Errors here are swallowed, so a failed "didn't catch that" just leaves the NPC
            // silent.
            var r = Brain.DidntCatch(mind, sit);
            Say(s, sit, mind, r.Text, r.Emotion);
        }
        catch { }
    }

    private static void Answer(Session s, Situation sit, Mind mind, string said, string text, string emotion, bool ends)
    {
        // A blank reply is neither remembered nor spoken.
        if (string.IsNullOrWhiteSpace(text)) return;
        // The exchange is stored with the current day before the reply is spoken.
        mind.Remember(said, text, sit.DayIndex);
        if (FortifyApi.DevKeys) TalkCore.Log?.Msg($"[dev] You to {sit.Full} ({sit.Role}{(sit.Kind.Length > 0 ? "/" + sit.Kind : "")}): \"{said}\" -> \"{text}\" [{emotion ?? "calm"}{(ends ? ", ends" : "")}]");
        s.EndAfterLine = ends; // only acted on once the line actually begins; an AI reply may still be coming
        Say(s, sit, mind, text, emotion);
    }

    private static void DrainAi()
    {
        while (Ai.Answers.TryDequeue(out var a))
        {
            // Answers above TestTickets belong to /aitest, not to any conversation.
            if (a.Ticket > TestTickets) { AiTestResult(a); continue; }
            Session s = null;
            // An answer whose ticket no session holds, for example after a reset or a Hush, is
            // dropped.
            foreach (var x in Sessions.Values) if (x.AiTicket == a.Ticket) { s = x; break; }
            if (s != null) FinishAi(s, a);
        }
        // The return means at most one timed-out session is finished per frame; any others are
        // caught on later frames.
        foreach (var s in Sessions.Values)
            if (s.AiTicket != 0 && Time.unscaledTime - s.AiSince > Settings.AiTimeout + 4) // the worker is supposed to time itself out; this is a second opinion
            { FinishAi(s, new AiAnswer { Ticket = s.AiTicket, Error = "no answer" }); return; }
    }

    private static void FinishAi(Session s, AiAnswer a)
    {
        var fallback = s.Fallback; var sit = s.AiSit; var mind = s.AiMind; var said = s.FallbackSaid;
        // The request state is cleared before the checks, so a late second answer for the same
        // ticket finds no session.
        s.AiTicket = 0; s.Fallback = null; s.AiSit = null; s.AiMind = null;
        if (fallback == null || sit == null || mind == null || !Alive(s)) return;

        // Only the text can come from the AI; the emotion and whether the talk ends always come
        // from the built-in reply.
        var text = fallback.Text;
        if (!string.IsNullOrWhiteSpace(a.Text))
        {
            text = a.Text;
            mind.Pending = Ask.None; // the AI answered what it was asked, so the 'are you sure' follow up has nothing left to be about
        }
        else if (Time.unscaledTime - _aiWarnedAt > 120) { _aiWarnedAt = Time.unscaledTime; TalkCore.Log?.Warning("AI reply failed (" + a.Error + "); using the built-in generator."); Hud.Notice("AI reply failed: " + a.Error + ". Using the built-in replies.", 5); }
        Answer(s, sit, mind, said, text, fallback.Emotion, fallback.Ends);
    }

    // ---- Them talking back -------------------------------------------------

    private static void Say(Session s, Situation sit, Mind mind, string text, string emotion)
    {
        text = (text ?? "").Trim();
        if (text.Length == 0) return;

        var now = Time.unscaledTime;
        s.Line = text; s.LineSince = now; s.LineShown = false;
        s.LastActive = now;
        // Bubbles still waiting from the previous line are thrown away.
        s.Bubbles.Clear();

        var voice = VoiceFor(sit, mind);
        s.Rate = voice.Rate;                 // the bubbles are timed off this, both while waiting for the clip and after it has come back
        s.Pitch = PlayPitch(mind);
        float estimate = Estimate(text, s.Rate);
        // The expression lasts three seconds past the estimated speech, and facing lasts eight.
        Feel(s.Npc, emotion, estimate + 3);
        Attend(s, estimate + 8);

        if (Settings.Voices && Speech.TtsReady)
        {
            // Nothing is shown yet. The bubbles appear when the clip comes back from the TTS worker,
            // with how long to keep each one up taken from how long the clip actually is.
            s.SayId = ++_sayId;
            // SayId is how DrainSpoken later matches the finished clip to this session.
            Speech.Say(s.SayId, text, voice);
        }
        else
        {
            // Without a voice clip the line is shown now, with the bubbles timed off the text.
            s.SayId = 0;
            // The clip id is set to zero, so no clip can later claim this line.
            ShowLine(s, estimate);
            if (Settings.GameSounds) Mouth.Grunt(s.Npc, GruntFor(emotion, text));
        }
    }

    private static void DrainSpoken()
    {
        while (Speech.SpokenQueue.TryDequeue(out var done))
        {
            Session s = null;
            // A clip with id 0 never matches, so lines shown without a voice are not touched here.
            foreach (var x in Sessions.Values) if (x.SayId == done.Id && done.Id != 0) { s = x; break; }
            if (s == null || !Alive(s) || s.Line == null) continue;

            float played = 0;
            // On error, played stays 0 and the bubbles fall back to the text estimate.
            if (done.Error != null) { if (Time.unscaledTime - _voiceWarnedAt > 120) { _voiceWarnedAt = Time.unscaledTime; TalkCore.Log?.Warning("The Windows voice couldn't speak: " + done.Error); } }
            else if (done.Direct) played = Estimate(s.Line, s.Rate);
            else if (!s.LineShown || Time.unscaledTime - s.LineSince < 6f) // the clip only matters if there's still a moment to point it at
            {
                played = Mouth.Play(s.Npc, done, s.Pitch);
                if (FortifyApi.DevKeys) TalkCore.Log?.Msg($"[dev] {s.First} speaks: {played:0.0} s of sound ({done.Pcm?.Length ?? 0} bytes, {done.Rate} Hz, {done.Bits} bit).");
            }
            // Clips shorter than 0.3 s are timed by the text instead. If the 1.3 s fallback in
            // UpdateSessions has already shown the line, the clip still plays but the bubbles are
            // not re-timed.
            if (!s.LineShown) ShowLine(s, played > 0.3f ? played : Estimate(s.Line, s.Rate));
        }
    }

    // The line is shown as bubbles of whole sentences, each timed by the share of the line it makes up,
    // rather than as one block that waits for the whole thing.
    private static void ShowLine(Session s, float seconds)
    {
        if (s.Line == null) return;
        float now = Time.unscaledTime;
        s.LineShown = true;
        s.SpeakEnds = now + seconds;
        // The line is split into groups of whole sentences of up to 110 characters each; see
        // Split.
        var groups = Split(s.Line, 110);
        // Each bubble stays up for about as long as those words take to say, then waits for the next.
        int total = 0; foreach (var g in groups) total += g.Length;
        float at = now;
        s.Bubbles.Clear();
        foreach (var g in groups)
        {
            // Each group gets a share of the time in proportion to its length. With 6 s and groups
            // of 40 and 20 characters, the first starts now and stays up max(4+1, 2) = 5 s, and
            // the second starts 4 s later and stays up 3 s.
            float part = seconds * g.Length / Math.Max(1, total);
            s.Bubbles.Add((g, at, Math.Max(part + 1, 2)));
            at += part;
        }
        // The HUD copy stays up 2.5 s longer than the speech.
        Hud.Them(s.First, s.Line, seconds + 2.5f);
        Attend(s, seconds + 7);
        if (s.EndAfterLine)
        {
            // The end is scheduled only once the line is actually shown. UpdateSessions cuts the
            // facing time once EndAt has passed.
            s.EndAt = now + seconds + 1.5f;
            s.EndAfterLine = false;
        }
    }

    private static void Bubble(NPC npc, string text, float seconds)
    {
        try { var dh = npc.DialogueHandler; if (dh != null) dh.ShowWorldspaceDialogue(text, seconds); } catch { }
    }

    private static void Hush(Session s)
    {
        // Setting SayId to 0 means a clip still coming back from the worker finds no session and
        // is ignored.
        Mouth.Stop(s.Npc); s.Bubbles.Clear(); s.Line = null; s.SayId = 0;
        try { s.Npc.DialogueHandler?.HideWorldspaceDialogue(); } catch { }
    }

    // ---- Splitting and timing ----------------------------------------------

    // Breaks a line into sentences and packs them into groups of at most max characters.
    public static List<string> Split(string text, int max)
    {
        var groups = new List<string>();
        if (string.IsNullOrEmpty(text)) return groups;
        var sentences = new List<string>();
        int start = 0;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (c != '.' && c != '!' && c != '?') continue;
            // A mark counts only at the end of the text or before a space, so "3.5" or "a.b"
            // doesn't split.
            bool end = i + 1 == text.Length || text[i + 1] == ' ';
            if (!end) continue;
            // Ellipses join the next sentence rather than standing on their own line.
            if (c == '.' && i + 1 < text.Length && i > 0 && text[i - 1] == '.') continue;
            sentences.Add(text.Substring(start, i + 1 - start).Trim());
            start = i + 1;
        }
        // Whatever follows the last sentence mark becomes a sentence of its own.
        if (start < text.Length && text.Substring(start).Trim().Length > 0) sentences.Add(text.Substring(start).Trim());

        var sb = new StringBuilder();
        foreach (var sentence in sentences)
        {
            // A sentence longer than max is never cut; it becomes a group by itself.
            if (sb.Length > 0 && sb.Length + 1 + sentence.Length > max) { groups.Add(sb.ToString()); sb.Clear(); }
            if (sb.Length > 0) sb.Append(' ');
            sb.Append(sentence);
        }
        if (sb.Length > 0) groups.Add(sb.ToString());
        return groups;
    }

    // How long speaking a line takes, counted from its words and the voice's rate, with a short pause
    // for each punctuation mark.
    public static float Estimate(string text, float rate)
    {
        // Empty text counts as one second.
        if (string.IsNullOrEmpty(text)) return 1f;
        int words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
        float perSecond = 2.6f * Mathf.Pow(1.08f, rate);
        float pauses = 0;
        foreach (var c in text) if (c == '.' || c == '!' || c == '?' || c == ',') pauses += 0.18f;
        // For "Hey, how are you?" at rate 0: 4 words at 2.6 a second is about 1.54 s, plus 0.36 s
        // for two marks, plus 0.3 s, giving about 2.2 s. Results are clamped to 1.2 to 20 s.
        return Mathf.Clamp(words / perSecond + pauses + 0.3f, 1.2f, 20f);
    }

    // ---- Voices and moods --------------------------------------------------

    private static VoiceSpec VoiceFor(Situation sit, Mind m)
    {
        var seed = m.T.Seed;
        // Pick takes 16 bits of the seed from bit 3 up, so the same person always gets the same
        // pick.
        var v = new VoiceSpec { Female = sit.Female, Pick = (int)((seed >> 3) & 0xFFFF) };
        // The seed gives a fixed personal offset from seed % 7 minus 3, and the situation's voice
        // pitch adds twelve steps per unit above 1, so 1.25 adds 3.
        int pitch = (int)(seed % 7) - 3 + Mathf.RoundToInt((sit.VoicePitch - 1f) * 12f);
        int rate = Mathf.RoundToInt((m.T.Chatty - 0.5f) * 2f) + (int)((seed >> 9) % 3) - 1; // -2..2

        // Moods without a case here, including no mood at all, leave the voice unchanged.
        switch (m.Emotion())
        {
            case "Scared":   pitch += 2; rate += 2; break;
            case "Angry":    rate += 1; pitch -= 1; break;
            case "Annoyed":  rate += 1; break;
            case "Concerned":rate -= 1; break;
            case "Cheery":   pitch += 1; rate += 1; break;
        }
        if (sit.Role == Role.Fighter || sit.Role == Role.Rival) pitch -= 1; // people in trouble sound rougher
        // A bio that talks in the third person slows the voice by two steps.
        if (m.T.Bio != null && !string.IsNullOrEmpty(m.T.Bio.ThirdPerson)) rate -= 2;
        // The final pitch is kept within -8 to 8 and the rate within -3 to 3, whatever the mood
        // adjustments added.
        v.Pitch = Mathf.Clamp(pitch, -8, 8); v.Rate = Mathf.Clamp(rate, -3, 3);
        return v;
    }

    // How high the game's own grunts play: within about five percent either way of normal, fixed per
    // person, so people can be told apart without a scripted laugh or swear sounding wrong.
    private static float PlayPitch(Mind m)
    {
        // With a non-negative seed, idx runs from -4 to 4, so the pitch runs from 0.952 to 1.048.
        var idx = (int)((m.T.Seed >> 13) % 9) - 4;
        return 1f + idx * 0.012f;
    }

    private static void Feel(NPC n, string emotion, float seconds)
    {
        if (n == null || string.IsNullOrEmpty(emotion)) return;
        try
        {
            var mgr = n.Avatar != null ? n.Avatar.EmotionManager : null;
            if (mgr == null) return;
            // An emotion with no fallback list is tried on its own.
            if (!EmotionFallbacks.TryGetValue(emotion, out var names)) names = new[] { emotion };
            foreach (var candidate in names)
            {
                if (!mgr.HasEmotion(candidate)) continue;
                // The first emotion the avatar has wins, and its duration is clamped to 2 to 30
                // seconds.
                mgr.AddEmotionOverride(candidate, "streettalk", Mathf.Clamp(seconds, 2, 30), 6);
                return;
            }
        }
        catch { }
    }

    // Emotions to try in turn, for when an avatar doesn't have the one asked for.
    private static readonly Dictionary<string, string[]> EmotionFallbacks = new()
    {
        ["Cheery"]    = new[] { "Cheery", "Happy" },
        ["Happy"]     = new[] { "Happy", "Cheery" },
        ["Annoyed"]   = new[] { "Annoyed", "Angry" },
        ["Angry"]     = new[] { "Angry", "Annoyed" },
        ["Scared"]    = new[] { "Scared", "Concerned" },
        ["Concerned"] = new[] { "Concerned", "Sad" },
        ["Surprised"] = new[] { "Surprised", "Concerned" },
    };

    private static EVOLineType GruntFor(string emotion, string text)
    {
        switch (emotion)
        {
            case "Angry":     return EVOLineType.Angry;
            case "Annoyed":   return EVOLineType.Annoyed;
            case "Scared":    return EVOLineType.Scared;
            case "Surprised": return EVOLineType.Surprised;
            case "Concerned": return EVOLineType.CalmingDown;
        }
        // When no emotion matches, the grunt is picked from the text: a greeting, then a refusal,
        // thanks or a question, in that order, with Taunt as the default.
        var t = (text ?? "").ToLowerInvariant();
        if (t.StartsWith("hey") || t.StartsWith("hi") || t.StartsWith("hello") || t.StartsWith("morning") || t.StartsWith("evening")) return EVOLineType.Hey;
        if (t.StartsWith("no") || t.StartsWith("nah") || t.StartsWith("nope")) return EVOLineType.No;
        if (t.Contains("thank")) return EVOLineType.Thanks;
        if (t.TrimEnd().EndsWith("?")) return EVOLineType.Question;
        return EVOLineType.Taunt;
    }

    // ---- Where to look while it's going on ---------------------------------

    private static void Attend(Session s, float seconds)
    {
        float now = Time.unscaledTime;
        // The facing time is clamped to 1 to 60 s and only ever extended here; only UpdateSessions
        // shortens it, after EndAt.
        float until = now + Mathf.Clamp(seconds, 1, 60);
        if (until > s.AttendUntil) s.AttendUntil = until;

        // Turning somebody towards us goes through their networked behaviour, so it is skipped for
        // scripted NPCs, for guests and when stopping to talk is turned off; they only look at the
        // player then.
        if (!s.Decided)
        {
            s.Decided = true;
            var low = (s.Id ?? "").ToLowerInvariant();
            // The id is lowercased before it is compared with the prefixes.
            foreach (var prefix in ScriptedPrefixes) if (low.StartsWith(prefix)) { s.LookOnly = true; break; }
            if (!Settings.StopToTalk || FortifyApi.IsGuest) s.LookOnly = true;
        }
        if (s.LookOnly) return;
        // A busy NPC is let go of instead of being turned towards the player.
        if (Busy(s.Npc)) { if (s.Faced) Release(s); return; } // busy with something else, so let go of them

        try
        {
            var beh = s.Npc.Behaviour;
            var face = beh != null ? beh.FaceTargetBehaviour : null;
            var me = Player.Local;
            var obj = me != null ? me.NetworkObject : null;
            // With no face behaviour or no network object, the session is switched to look-only
            // for good.
            if (face == null || obj == null) { s.LookOnly = true; return; }
            // SetTarget on every refresh, for as long as they should keep facing the player.
            face.SetTarget(obj, s.AttendUntil - now);
            // The behaviour is enabled only when it is off, so repeat calls just refresh the
            // target.
            if (!face.Enabled) face.Enable_Networked();
            s.Faced = true;
        }
        catch (Exception e) { s.LookOnly = true; TalkCore.Log?.Msg(s.First + " will only look at you while you talk (" + e.Message + ")."); }
    }

    // Let FaceTargetBehaviour switch itself off again once the moment is over, rather than pinning
    // their head on the player for good after every line.
    private static void Release(Session s)
    {
        if (!s.Faced) return;
        s.Faced = false;
        try
        {
            var beh = s.Npc != null ? s.Npc.Behaviour : null;
            var face = beh != null ? beh.FaceTargetBehaviour : null;
            // Only the host disables the behaviour. On other machines the Faced flag is cleared
            // but the behaviour is left running.
            if (face != null && face.Enabled && FortifyApi.IsHost) face.Disable_Networked(null);
        }
        catch { }
    }

    private static bool Busy(NPC n)
    {
        if (n == null) return true;
        try { if (n.IsInVehicle || n.IsPanicked) return true; } catch { }
        try { var a = n.Avatar != null ? n.Avatar.Animation : null; if (a != null && a.IsSeated) return true; } catch { }
        try { if (n.Movement != null && n.Movement.IsOnLadder) return true; } catch { }
        try { var d = n.DialogueHandler; if (d != null && d.IsDialogueInProgress) return true; } catch { }
        try
        {
            var beh = n.Behaviour; var active = beh != null ? beh.activeBehaviour : null;
            // Any active behaviour other than facing a target or standing still counts as busy.
            if (active != null && !((beh.FaceTargetBehaviour != null && active.Pointer == beh.FaceTargetBehaviour.Pointer)
                                || (beh.StationaryBehaviour != null && active.Pointer == beh.StationaryBehaviour.Pointer))) return true;
        }
        catch { }
        // Police officers count as busy while the local player is being pursued at any level.
        try { if (n.TryCast<PoliceOfficer>() != null) { var pl = Player.Local; if (pl != null && pl.CrimeData != null && pl.CrimeData.CurrentPursuitLevel > PlayerCrimeData.EPursuitLevel.None) return true; } }
        catch { }
        return false;
    }

    // ---- Housekeeping --------------------------------------------------------

    private static Session _listenTo;
    private static bool _listening, _byChatKey, _wasHeld, _prepared, _waitHeard;
    private static float _pressAt, _releasedAt;
    private static int _ticket, _sayId, _aiTicket, _silent, _chats;
    private static bool _typing; private static Session _typeTo; private static int _typeFrame;

    /// <summary>
    /// Keyed by the NPC's native pointer, which SessionFor reads on every lookup.
    /// </summary>
    private static readonly Dictionary<nint, Session> Sessions = new();
    private static readonly StringBuilder Buf = new();

    private static readonly string[] ScriptedPrefixes = { "pf_", "club_", "htf_", "turf_", "ft_", "sn_", "gr_", "lab_", "ps_" };

    // Test tickets count up from TestTickets, so an answer above it belongs to a test rather than
    // to a conversation.
    private const int TestTickets = 1000000;
    /// <summary>
    /// Shared by /selftest and /aitest, and it only counts up from TestTickets.
    /// </summary>
    private static int _testTicket = TestTickets;
    /// <summary>
    /// Starting at -1000 means the first warning of each kind is never held back.
    /// </summary>
    private static float _aiWarnedAt = -1000, _voiceWarnedAt = -1000;

    private static void UpdateSessions()
    {
        if (Sessions.Count == 0) return;
        float now = Time.unscaledTime;
        var cam = People.Cam(); Vector3 camAt = cam != null ? cam.position : Vector3.zero;

        List<nint> dormant = null;
        foreach (var kv in Sessions)
        {
            var s = kv.Value;
            // Dead sessions are collected and removed after the loop, because Sessions can't
            // change while it is being enumerated.
            if (!Alive(s)) { (dormant ??= new List<nint>()).Add(kv.Key); continue; }
            // With no camera the distance is 0, so every session counts as in range.
            float dist = cam != null ? Vector3.Distance(camAt, People.Head(s.Npc)) : 0;

            for (int i = 0; i < s.Bubbles.Count; i++)
            {
                // Bubbles whose start time has come are shown and removed. Decrementing i keeps
                // the next bubble from being skipped.
                if (now < s.Bubbles[i].at) continue;
                Bubble(s.Npc, s.Bubbles[i].text, s.Bubbles[i].life);
                s.Bubbles.RemoveAt(i); i--;
            }
            // If no clip has come back from the voice worker after a moment, the line is shown anyway,
            // timed off the text.
            if (s.Line != null && !s.LineShown && now - s.LineSince > 1.3f) ShowLine(s, Estimate(s.Line, s.Rate));
            // The line is cleared two seconds after the speech ends, once every bubble has been
            // put up.
            if (s.Line != null && s.LineShown && now > s.SpeakEnds + 2 && s.Bubbles.Count == 0) s.Line = null;
            if (s.EndAt > 0 && now > s.EndAt) { s.EndAt = -1; s.AttendUntil = Math.Min(s.AttendUntil, now + 1); } // the conversation is over, so they stop facing the player shortly

            // Uses the same distance limit as UpdateTyping: the greater of 12 and twice the range.
            bool inRange = dist < Math.Max(12, Settings.Range * 2);
            bool facing = inRange && now < s.AttendUntil;
            if (facing && cam != null)
            {
                // The head is pointed at the camera for as long as facing lasts.
                try { var lc = s.Npc.Avatar != null ? s.Npc.Avatar.LookController : null; if (lc != null) lc.OverrideLookTarget(camAt, 20, s.Faced); }
                catch { }
            }
            else if (s.Faced) Release(s);

            // A line is cut off only when the player is more than 30 away, well past the facing
            // range.
            if (!inRange && s.Line != null && dist > 30) Hush(s);
            // Sessions idle for two minutes, with no line and no pending AI request, are dropped.
            if (!facing && s.Line == null && s.AiTicket == 0 && now - s.LastActive > 120) (dormant ??= new List<nint>()).Add(kv.Key);
        }
        // Each dropped session is released first, so no NPC stays turned towards the player.
        if (dormant != null) foreach (var k in dormant) { if (Sessions.TryGetValue(k, out var x)) Release(x); Sessions.Remove(k); }
    }

    private static void ResetAll()
    {
        // Recognition is cancelled only if a listen or its result is still outstanding.
        if (_listening || _waitHeard) { try { Speech.Cancel(); } catch { } }
        _listening = false; _listenTo = null; _waitHeard = false; _wasHeld = false;
        // Each call has its own try, so one failure doesn't stop the game keys or the menu from
        // being restored.
        if (_typing) { _typing = false; try { FortifyApi.Typing(false); } catch { } try { FortifyApi.GameKeys(true); } catch { } try { FortifyApi.CloseMenu(MenuName); } catch { } }
        _typeTo = null; Buf.Clear();
        foreach (var s in Sessions.Values) { try { Release(s); } catch { } }
        Sessions.Clear(); try { Mouth.Reset(); } catch { } _hint = null; Hud.Clear();
    }

    private static void DrainStale()
    {
        // Workers outlive a scene change, so a late answer arrives at the main menu holding a session
        // from the old one. Drop them quietly rather than letting the queue back up.
        while (Speech.HeardQueue.TryDequeue(out var h)) if (h.Test) SelfTestResult(h);
        while (Speech.SpokenQueue.TryDequeue(out _)) { }
        while (Ai.Answers.TryDequeue(out var a)) if (a.Ticket > TestTickets) AiTestResult(a);
    }

    private static void DrainLogs() { while (Speech.LogQueue.TryDequeue(out var l)) TalkCore.Log?.Msg(l); }

    // Dev commands, typed into the text box starting with a slash.
    private static void Dev(Session s, string text)
    {
        var args = text.Trim();
        string rest = "";
        int sp = args.IndexOf(' ');
        // The first word is the command and the rest is its argument; only the command is
        // lowercased.
        if (sp > 0) { rest = args.Substring(sp + 1).Trim(); args = args.Substring(0, sp); }
        args = args.ToLowerInvariant();

        switch (args)
        {
            case "/selftest":
            {
                // The result comes back through HeardQueue marked as a test, and is handled by
                // SelfTestResult.
                Speech.SelfTest(Path.Combine(MelonEnvironment.UserDataDirectory, "StreetTalk"), ++_testTicket);
                Hud.Notice("Self-test: a Windows voice says a line into a file, then speech recognition listens to it...", 6);
                TalkCore.Log?.Msg("Self-test started.");
                break;
            }
            case "/voices":
                Speech.Describe();
                Hud.Notice("Voices and recognizer written to the MelonLoader log.", 4);
                break;
            case "/info":
            {
                if (s == null || !Alive(s)) { Hud.Notice("Look at someone first.", 3); break; }
                var sit = People.Read(s.Npc); var m = Minds.Get(sit);
                // The mind is settled before its values are read, so the log shows its current
                // state.
                m.Settle(sit);
                string line = $"{sit.Full} (id {sit.Id}, {sit.Class}): {sit.Role}{(sit.Kind.Length > 0 ? "/" + sit.Kind : "")}, {(sit.Female ? "female" : "male")}, home {sit.Home}, "
                            + $"relationship {sit.Rel:0.00}{(sit.Known ? " (known)" : "")}, familiarity {m.Familiarity(sit)}, talks {m.D.Talks}, warmth {m.D.Warmth:0.00}, "
                            + $"mood {m.Mood:0.00}, annoyed {m.Annoy:0.00}, scared {m.Fear:0.00} -> {m.Emotion() ?? "calm"}. Traits: {m.T.Describe()}. Hobby {m.T.Hobby}, food {m.T.Food}, "
                            + $"pet {(m.T.Pet != null ? m.T.Pet + " " + m.T.PetName : "none")}. Your name to them: {m.D.PlayerName ?? "-"}. Facts: {m.D.Facts.Count}. "
                            + $"Busy: {Busy(s.Npc)}, look only: {s.LookOnly}, faced: {s.Faced}. Voice pitch {sit.VoicePitch:0.00}. Cops near {sit.CopsNear}, pursuit {sit.Pursuit}.";
                TalkCore.Log?.Msg(line);
                Hud.Notice($"{sit.First}: {m.Emotion() ?? "calm"}, familiarity {m.Familiarity(sit)}, talks {m.D.Talks}. Details in the log.", 5);
                break;
            }
            case "/aitest":
                if (!Ai.Configured) { Hud.Notice("AI replies aren't set up: " + Ai.Describe() + ".", 5); break; }
                // The ticket is above TestTickets, so DrainAi passes the answer to AiTestResult.
                Ai.Ask(new AiAsk { Ticket = ++_testTicket, Name = "Benji", Full = "Benji Coleman",
                    System = "You are Benji Coleman, a friendly dealer in Hyland Point, a fictional town. Answer in one short, casual sentence. No emojis.",
                    Turns  = { (true, "Hey Benji, how's business today?") } });
                Hud.Notice("Asking the AI (" + Ai.Describe() + ")...", 4);
                break;
            case "/say":
            {
                if (s == null || !Alive(s) || rest.Length == 0) { Hud.Notice("Look at someone and type /say followed by a line.", 3); break; }
                var sit = People.Read(s.Npc); var m = Minds.Get(sit);
                Say(s, sit, m, rest, null);
                break;
            }
            case "/mood":
            {
                if (s == null || !Alive(s)) { Hud.Notice("Look at someone first.", 3); break; }
                var sit = People.Read(s.Npc); var m = Minds.Get(sit);
                m.Settle(sit);
                // Any unknown word, or none, resets the NPC to calm.
                switch (rest.ToLowerInvariant())
                {
                    case "happy": m.Mood = 0.8f; m.Annoy = 0; m.Fear = 0; break;
                    case "angry": m.Annoy = 0.9f; break;
                    case "scared": m.Fear = 0.9f; break;
                    default: m.Mood = 0; m.Annoy = 0; m.Fear = 0; break;
                }
                Feel(s.Npc, m.Emotion(), 8);
                Hud.Notice(sit.First + " is now " + m.MoodWords() + ".", 3);
                break;
            }
            case "/forget":
            {
                if (s == null || !Alive(s)) { Hud.Notice("Look at someone first.", 3); break; }
                var sit = People.Read(s.Npc);
                Minds.Forget(sit);
                Hud.Notice(sit.First + " forgot everything about you.", 3);
                break;
            }
            default:
                Hud.Notice("Dev commands: /selftest /voices /info /aitest /say <line> /mood happy|angry|scared|calm /forget", 6);
                break;
        }
    }

    // ---- The Windows speech round trip test ------------------------------------

    private static void SelfTestResult(Heard h)
    {
        if (h.Failed) { TalkCore.Log?.Warning("Self-test failed: " + h.Error); Hud.Notice("Self-test failed: " + h.Error, 8); return; }
        var heard = (h.Text ?? "").Trim();
        var u = Utterance.Parse(heard);
        int hits = 0;
        string[] markers = { "hello", "there", "what", "is", "your", "name", "do", "you", "like", "pizza" };
        foreach (var w in markers) if (u.Has(w)) hits++;
        // PASS needs at least 8 of the 10 marker words, PARTIAL any 1 to 7, and FAIL none.
        string verdict = hits >= markers.Length - 2 ? "PASS" : (hits > 0 ? "PARTIAL" : "FAIL");
        TalkCore.Log?.Msg($"Self-test {verdict}: heard \"{heard}\" ({hits}/{markers.Length} words, sound {h.Sound}, level {h.Level}).");
        Hud.Notice($"Self-test {verdict}: heard \"{heard}\"", 8);
    }

    private static void AiTestResult(AiAnswer a)
    {
        // A failure reports how long the AI took before it gave up.
        if (a.Error != null) { TalkCore.Log?.Warning($"AI test failed after {a.Seconds:0.0} s: {a.Error}"); Hud.Notice("AI test failed: " + a.Error, 8); return; }
        TalkCore.Log?.Msg($"AI test answered in {a.Seconds:0.0} s: \"{a.Text}\"");
        Hud.Notice($"AI ({a.Seconds:0.0} s): {a.Text}", 8);
    }
}
