/*
 * Runs Windows text-to-speech and dictation on one background thread, with every public method
 * only queuing work for it. Each queued action runs in order on that thread, and results go back
 * through HeardQueue, SpokenQueue and LogQueue for the main thread to drain. Speaking picks a
 * voice by sex and VoiceSpec.Pick, wraps the text in pitch XML and records it to 22 kHz PCM in
 * memory; a voice that fails is dropped, and if recording never works at all, lines go straight to
 * the speakers. Listening builds the recognizer lazily, then Begin, Poll and Finish run one
 * session per ticket. A self-test feeds a generated wav to the recognizer instead of the mic.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using MelonLoader;

namespace StreetTalkMod;

// Windows' own voices and ears (SAPI 5, driven through COM).
// Speaking records to a memory stream that the main thread plays back. If recording to memory
// isn't possible at all, the voice speaks straight to the speakers as a last resort.
// Listening runs dictation on the microphone, so NPCs can talk back.
// Everything COM runs on one dedicated thread.
internal static partial class Speech
{
    // ---- main-thread handoff --------------------------------------------------

    public static volatile bool TtsReady;
    /// <summary>
    /// Set once InitTts has finished, whether or not it succeeded, so the main thread can tell
    /// "still starting" apart from "no voices".
    /// </summary>
    public static volatile bool TtsTried;
    /// <summary>
    /// Live transcript: the confirmed phrases so far, plus the latest unconfirmed hypothesis,
    /// written by the speech thread and read by the main thread.
    /// </summary>
    public static volatile string Partial = "";
    public static volatile string RecoError = "";
    /// <summary>
    /// InitReco is only ever called while this is 0, and it sets 1 at once, so the recognizer is
    /// built at most once; a failure stays at 3 for good.
    /// </summary>
    public static volatile int RecoState; // 0 not tried, 1 starting, 2 ready, 3 unavailable
    public static volatile bool Listening;
    /// <summary>
    /// Latest AudioLevel value, reset to 0 when a session begins and when it finishes.
    /// </summary>
    public static volatile int MicLevel;
    public static string EngineName = "";

    /// <summary>
    /// Each Heard and Spoken carries the ticket or id the caller passed in, so the main thread can
    /// match an answer to its request.
    /// </summary>
    public static readonly ConcurrentQueue<Heard> HeardQueue = new();
    public static readonly ConcurrentQueue<Spoken> SpokenQueue = new();
    public static readonly ConcurrentQueue<string> LogQueue = new();

    /// <summary>
    /// Actions run in posting order on the speech thread; Post also sets Wake, so an idle thread
    /// doesn't sit out its full 100 ms wait.
    /// </summary>
    private static readonly ConcurrentQueue<System.Action> Work = new();
    private static readonly AutoResetEvent Wake = new(false);
    private static Thread _thread;
    private static volatile bool _stop;
    /// <summary>
    /// Only InitTts reads this, and it runs once when the thread starts.
    /// </summary>
    private static bool _extra = true;

    public static void Start(bool extraVoices = true)
    {
        _extra = extraVoices;
        // The thread is created once; a later Start only changes _extra, which by then has already
        // been read.
        if (_thread != null) return;
        _thread = new Thread(Run) { IsBackground = true, Name = "Street Talk speech" };
        try { _thread.SetApartmentState(ApartmentState.MTA); } catch { }
        _thread.Start();
    }

    /// <summary>
    /// The loop checks _stop once per pass, so work still queued after it exits is never run;
    /// Shutdown then releases everything.
    /// </summary>
    public static void Stop() { _stop = true; Wake.Set(); }

    private static void Post(System.Action a) { Work.Enqueue(a); Wake.Set(); }
    private static void Log(string s) { LogQueue.Enqueue(s); }

    public static void Say(int id, string text, VoiceSpec v) => Post(() => DoSay(id, text, v));
    public static void Listen(int ticket) => Post(() => DoListen(ticket));
    public static void Release() => Post(DoRelease);
    public static void Cancel() => Post(DoCancel);
    /// <summary>
    /// Builds the recognizer ahead of time, so the first Listen doesn't have to wait for it.
    /// </summary>
    public static void Prepare() => Post(() => { if (RecoState == 0) InitReco(); });
    public static void SelfTest(string folder, int ticket) => Post(() => DoSelfTest(folder, ticket));
    public static void Describe() => Post(DoDescribe);

    /// <summary>
    /// Monotonic seconds used for the listening timeouts in Poll.
    /// </summary>
    private static readonly Stopwatch Clock = Stopwatch.StartNew();
    private static double Now => Clock.Elapsed.TotalSeconds;

    // ---- the thread ------------------------------------------------------------

    private static void Run()
    {
        // If this throws, TtsReady stays false and DoSay answers every request with an error
        // Spoken.
        try { InitTts(); }
        catch (Exception e) { Log("The Windows voices couldn't start (" + Com.Why(e) + "). People will answer in speech bubbles only."); }
        TtsTried = true;

        while (!_stop)
        {
            try
            {
                // All queued work runs before polling. One action throwing is logged and doesn't
                // stop the ones after it.
                while (Work.TryDequeue(out var a))
                    try { a(); } catch (Exception e) { Log("Speech: " + Com.Why(e)); }
                // While a session runs, Poll waits up to 30 ms for recognizer events; when idle,
                // the thread waits up to 100 ms for Wake, which bounds how late _stop is noticed.
                if (_mode != Mode.Idle) Poll();
                else Wake.WaitOne(100);
            }
            catch (Exception e) { Log("Speech thread: " + Com.Why(e)); Thread.Sleep(200); }
        }
        try { Shutdown(); } catch { }
    }

    // ---- speaking ---------------------------------------------------------------

    private sealed class VoiceToken
    {
        /// <summary>
        /// SAPI voice token. It is owned by the Voices list and freed when the voice is dropped or
        /// at Shutdown.
        /// </summary>
        public object Token;
        public string Name;
        public bool Female;
        public bool English;
        public bool OneCore;
    }

    private static readonly List<VoiceToken> Voices = new();
    public static string VoiceNames = "";
    /// <summary>
    /// _voice renders into memory streams and the self-test file; _direct is made only for the
    /// speak-to-speakers fallback.
    /// </summary>
    private static object _voice, _direct;
    /// <summary>
    /// Neither flag is ever reset: the first success or the proof of failure decides how every
    /// later line is spoken.
    /// </summary>
    private static bool _memoryOk, _memoryBroken;

    private static void InitTts()
    {
        _voice = Com.Create("SAPI.SpVoice");
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        object coll = null, cat = null, coll2 = null;
        try
        {
            // Empty required and optional attribute strings list every installed voice.
            coll = Com.Call(_voice, "GetVoices", "", "");
            AddVoices(coll, seen, false);
        }
        finally { Com.Free(ref coll); }

        // Windows keeps further voices in a separate OneCore catalogue.
        if (_extra)
        {
            try
            {
                cat = Com.Create("SAPI.SpObjectTokenCategory");
                Com.Call(cat, "SetId", @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Speech_OneCore\Voices", false);
                coll2 = Com.Call(cat, "EnumerateTokens", "", "");
                // The same seen set spans both catalogues, so a voice present in both is kept only
                // once.
                AddVoices(coll2, seen, true);
            }
            catch (Exception e) { Log("Extra Windows voices skipped (" + Com.Why(e) + ")."); }
            finally { Com.Free(ref coll2); Com.Free(ref cat); }
        }

        // Voices reading another language (French, German...) just mispronounce everything.
        if (Voices.Exists(t => t.English)) Voices.RemoveAll(t => !t.English);
        // Voices holds only English voices when any exist, and all voices otherwise.
        RefreshNames();
        TtsReady = Voices.Count > 0;
        Log(TtsReady ? "Windows voices: " + VoiceNames + "." : "No Windows voices found. People will answer in speech bubbles only.");
    }

    private static void AddVoices(object list, HashSet<string> seen, bool oneCore)
    {
        int n = Com.Int(Com.Get(list, "Count"), 0);
        for (int i = 0; i < n; i++)
        {
            object tok = null;
            try
            {
                tok = Com.Call(list, "Item", i);
                string name = Com.Str(Com.Call(tok, "GetDescription", 0));
                string gender = "", lang = "";
                try { gender = Com.Str(Com.Call(tok, "GetAttribute", "Gender")); } catch { }
                try { lang = Com.Str(Com.Call(tok, "GetAttribute", "Language")); } catch { }
                // Duplicates are matched by ShortName: "Microsoft Zira Desktop - English (United
                // States)" and "Microsoft Zira - English (United States)" both give "Zira".
                if (!seen.Add(ShortName(name))) { Com.Free(ref tok); continue; } // same voice installed twice
                // The Gender attribute decides; the name list is used only when that attribute is
                // missing, and anything else counts as male.
                bool female = gender.Equals("Female", StringComparison.OrdinalIgnoreCase)
                              || (gender.Length == 0 && (name.Contains("Zira") || name.Contains("Hazel") || name.Contains("Susan")
                                  || name.Contains("Eva") || name.Contains("Linda") || name.Contains("Catherine") || name.Contains("Heera")));
                Voices.Add(new VoiceToken { Token = tok, Name = name, Female = female, English = IsEnglish(lang, name), OneCore = oneCore });
                // Ownership has passed to Voices, so the finally must not free it.
                tok = null;
            }
            catch (Exception e) { Log($"Voice {i} skipped ({Com.Why(e)})."); }
            finally { Com.Free(ref tok); }
        }
    }

    /// <summary>
    /// Cuts the name at " - " and removes "Microsoft " and " Desktop", e.g. "Microsoft David
    /// Desktop - English" becomes "David".
    /// </summary>
    private static string ShortName(string name)
    {
        string n = name ?? "";
        int dash = n.IndexOf(" - ", StringComparison.Ordinal);
        if (dash > 0) n = n.Substring(0, dash);
        return n.Replace("Microsoft ", "").Replace(" Desktop", "").Trim();
    }

    /// <summary>
    /// The Language attribute lists hex Windows language ids. The low 10 bits are the primary
    /// language, where 9 is English, e.g. "809;409" gives 0x809 &amp; 0x3FF = 9. Without the
    /// attribute, the name must contain "English".
    /// </summary>
    private static bool IsEnglish(string lang, string name)
    {
        if (string.IsNullOrWhiteSpace(lang))
            return (name ?? "").IndexOf("English", StringComparison.OrdinalIgnoreCase) >= 0;
        foreach (var part in lang.Split(';', ',', ' '))
            if (int.TryParse(part.Trim(), System.Globalization.NumberStyles.HexNumber, null, out int id))
                if ((id & 0x3FF) == 9) return true;
        return false;
    }

    /// <summary>
    /// Produces the list shown in the log, e.g. "Zira (f), David (m)".
    /// </summary>
    private static void RefreshNames()
    {
        var sb = new StringBuilder();
        foreach (var v in Voices)
        {
            if (sb.Length > 0) sb.Append(", ");
            sb.Append(ShortName(v.Name)).Append(v.Female ? " (f)" : " (m)");
        }
        VoiceNames = sb.ToString();
    }

    /// <summary>
    /// Draws from the voices of the body's sex, or from all voices if there are none of that sex.
    /// The uint modulo keeps a negative Pick in range: -1 becomes 4294967295, and % 3 gives 0.
    /// Dropping a voice can move a person to a different one.
    /// </summary>
    private static VoiceToken PickVoice(VoiceSpec v)
    {
        if (Voices.Count == 0) return null;
        var pool = new List<VoiceToken>();
        foreach (var t in Voices) if (t.Female == v.Female) pool.Add(t);
        var use = pool.Count > 0 ? pool : Voices;
        return use[(int)((uint)v.Pick % (uint)use.Count)];
    }

    // A body that happens to get a voice of the other sex is nudged in pitch toward its own.
    private static int PitchFor(VoiceSpec v, VoiceToken t)
    {
        // Example: Pitch 3, male body, female voice gives 3 - 5 = -2, then it is clamped to SAPI's
        // -10..10.
        int p = v.Pitch;
        if (t != null && t.Female != v.Female) p += v.Female ? 5 : -5;
        return Math.Clamp(p, -10, 10);
    }

    /// <summary>
    /// Wraps the text in a SAPI pitch element, escaping &amp;, &lt; and &gt; so that spoken text
    /// can't break the XML.
    /// </summary>
    private static string Xml(string text, int pitch)
    {
        var sb = new StringBuilder(text.Length + 40);
        sb.Append("<pitch absmiddle=\"").Append(pitch).Append("\">");
        foreach (char c in text)
        {
            switch (c)
            {
                case '&': sb.Append("&amp;"); break;
                case '<': sb.Append("&lt;"); break;
                case '>': sb.Append("&gt;"); break;
                default: sb.Append(c); break;
            }
        }
        sb.Append("</pitch>");
        return sb.ToString();
    }

    private static void DoSay(int id, string text, VoiceSpec v)
    {
        // Every path through DoSay enqueues exactly one Spoken with this id, so the caller always
        // gets an answer.
        if (!TtsReady || string.IsNullOrWhiteSpace(text))
        {
            SpokenQueue.Enqueue(new Spoken { Id = id, Error = "no Windows voice" });
            return;
        }

        Exception lastErr = null;
        var dropped = new List<VoiceToken>();
        // Up to three tries, each dropping the voice that failed; until recording has worked once,
        // every voice gets its try. The loop stops once recording is known not to work.
        for (int attempt = 0; (attempt < 3 || !_memoryOk) && !_memoryBroken; attempt++)
        {
            // PickVoice is called again on each try, because a failed voice has been removed from
            // the pool in the meantime.
            var tok = PickVoice(v);
            try
            {
                // ToMemory throws on any failure, including near-silent output, which sends
                // control to the catch.
                SpokenQueue.Enqueue(ToMemory(id, Xml(text, PitchFor(v, tok)), tok, v));
                _memoryOk = true;
                // Recording works, so the voices that failed before this one were broken.
                foreach (var d in dropped) { object o = d.Token; Com.Free(ref o); }
                return;
            }
            catch (Exception e)
            {
                lastErr = e;
                // One voice being broken shouldn't cost the whole feature.
                if (tok != null && Voices.Count > 1)
                {
                    Voices.Remove(tok);
                    // Once recording is known to work, the failed voice is freed at once; before
                    // that it is kept so it can be restored.
                    if (_memoryOk) { object o = tok.Token; Com.Free(ref o); } else dropped.Add(tok);
                    RefreshNames();
                    Log($"The Windows voice \"{ShortName(tok.Name)}\" didn't work ({Com.Why(e)}); nobody will use it.");
                    continue;
                }
                // Reached with one voice left and no recording ever made: the fault is blamed on
                // recording, and not on the voices.
                if (!_memoryOk)
                {
                    // Recording to memory wasn't possible at all on this machine, so the voices
                    // dropped on the way weren't at fault: they come back and speak straight to
                    // the speakers from here on.
                    Voices.AddRange(dropped); RefreshNames();
                    _memoryBroken = true;
                    Log("Couldn't record the Windows voice (" + Com.Why(e) + "); it will speak straight to your speakers instead.");
                }
                // With _memoryOk already true, this line simply fails with the error and later
                // lines try again.
                break;
            }
        }

        // Also true from an earlier call, in which case the recording loop above never ran.
        if (_memoryBroken)
        {
            // Last resort: straight to the speakers.
            try
            {
                var tok = PickVoice(v);
                // A separate object, so _voice's output stream stays pointed at memory or file.
                if (_direct == null) _direct = Com.Create("SAPI.SpVoice");
                if (tok != null) Com.SetRef(_direct, "Voice", tok.Token);
                Com.Set(_direct, "Rate", Math.Clamp(v.Rate, -10, 10));
                // The app's volume applies here because Windows plays this itself; ToMemory
                // renders at full volume instead.
                Com.Set(_direct, "Volume", (int)Math.Clamp(Settings.Volume * 100f, 0f, 100f));
                Com.Call(_direct, "Speak", Xml(text, PitchFor(v, tok)), 11); // async, purge before speak, XML
                // Direct marks that there is no PCM to play and the sound is already going out.
                SpokenQueue.Enqueue(new Spoken { Id = id, Direct = true });
            }
            catch (Exception e) { SpokenQueue.Enqueue(new Spoken { Id = id, Error = Com.Why(e) }); }
            return;
        }
        SpokenQueue.Enqueue(new Spoken { Id = id, Error = lastErr != null ? Com.Why(lastErr) : "no voice" });
    }

    /// <summary>
    /// Speaks synchronously (flag 8 alone, without async) into a fresh memory stream, then reads
    /// back the bytes and their actual wave format. It defaults to 22050 Hz, mono, 16-bit if that
    /// query fails, and frees every temporary COM object on the way out.
    /// </summary>
    private static Spoken ToMemory(int id, string xml, VoiceToken tok, VoiceSpec v)
    {
        object fmt = null, mem = null, fi = null, pcm = null;
        try
        {
            fmt = Com.Create("SAPI.SpAudioFormat");
            Com.Set(fmt, "Type", 22); // 22 kHz, 16-bit mono
            mem = Com.Create("SAPI.SpMemoryStream");
            Com.SetRef(mem, "Format", fmt);
            // Keeps the voice from switching the stream to the engine's own format when the output
            // is set.
            Com.Set(_voice, "AllowAudioOutputFormatChangesOnNextSet", false);
            Com.SetRef(_voice, "AudioOutputStream", mem);
            if (tok != null) Com.SetRef(_voice, "Voice", tok.Token);
            Com.Set(_voice, "Rate", Math.Clamp(v.Rate, -10, 10));
            Com.Set(_voice, "Volume", 100);
            Com.Call(_voice, "Speak", xml, 8); // XML
            byte[] data = Com.Call(mem, "GetData") as byte[];
            var line = new Spoken { Id = id, Pcm = data };
            try
            {
                pcm = Com.Get(mem, "Format");
                fi = Com.Call(pcm, "GetWaveFormatEx");
                line.Rate = Com.Int(Com.Get(fi, "SamplesPerSec"), 22050);
                line.Channels = Com.Int(Com.Get(fi, "Channels"), 1);
                line.Bits = Com.Int(Com.Get(fi, "BitsPerSample"), 16);
            }
            catch { }
            // Near-empty output counts as a failure, so DoSay treats it like a broken voice.
            if (data == null || data.Length < 64) throw new InvalidOperationException("the voice made no sound");
            return line;
        }
        finally { Com.Free(ref fi); Com.Free(ref pcm); Com.Free(ref mem); Com.Free(ref fmt); }
    }

    // ---- listening --------------------------------------------------------------

    private enum Mode { Idle, Mic, File }

    private static Mode _mode = Mode.Idle;
    /// <summary>
    /// Confirmed phrases of the current session, joined by single spaces.
    /// </summary>
    private static readonly StringBuilder Said = new();
    /// <summary>
    /// -1 until the key is let go or the 30-second cap is hit; Poll counts the grace period from
    /// this.
    /// </summary>
    private static double _releasedAt = -1;

    private static object _reco, _ctx, _grammar, _fileIn;
    /// <summary>
    /// Raw recognition context pointer from SapiNative, released by hand in FreeReco.
    /// </summary>
    private static nint _ctxNative;
    /// <summary>
    /// When no event handle could be set up, Poll sleeps 30 ms instead of waiting on events.
    /// </summary>
    private static bool _notify;
    private static bool _inPhrase, _sound, _ended;
    private static int _maxLevel;
    private static int _ticket;
    private static double _startedAt;

    private const string RecognizerCategory = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Speech\Recognizers";
    private const string AudioInCategory = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Speech\AudioInput";

    /// <summary>
    /// Returns a token for the category's default entry, or null when there is no default; the
    /// caller owns the token.
    /// </summary>
    private static object DefaultToken(string category)
    {
        object cat = null;
        try
        {
            cat = Com.Create("SAPI.SpObjectTokenCategory");
            Com.Call(cat, "SetId", category, false);
            string id = Com.Str(Com.Get(cat, "Default"));
            if (id.Length == 0) return null;
            var tok = Com.Create("SAPI.SpObjectToken");
            Com.Call(tok, "SetId", id, "", false);
            return tok;
        }
        finally { Com.Free(ref cat); }
    }

    private static void InitReco()
    {
        RecoState = 1;
        try
        {
            _reco = Com.Create("SAPI.SpInprocRecognizer");
            try
            {
                // EngineName doubles as the sign that a recognizer was set: if it is still empty
                // afterwards, the first listed recognizer is used.
                object tok = DefaultToken(RecognizerCategory);
                if (tok != null)
                {
                    Com.SetRef(_reco, "Recognizer", tok);
                    try { EngineName = Com.Str(Com.Call(tok, "GetDescription", 0)); } catch { }
                }
            }
            catch (Exception e) { Log("Using the first speech recognizer found (" + Com.Why(e) + ")."); }
            if (EngineName.Length == 0)
            {
                var all = Com.Call(_reco, "GetRecognizers", "", "");
                if (Com.Int(Com.Get(all, "Count"), 0) == 0) throw new InvalidOperationException("Windows has no speech recognizer installed for your language");
                var first = Com.Call(all, "Item", 0);
                Com.SetRef(_reco, "Recognizer", first);
                try { EngineName = Com.Str(Com.Call(first, "GetDescription", 0)); } catch { }
            }

            // The input must be attached before CreateRecoContext.
            UseMic();

            _ctx = Com.Call(_reco, "CreateRecoContext");
            _grammar = Com.Call(_ctx, "CreateGrammar", 0);
            Com.Call(_grammar, "DictationLoad", "", 0);   // default topic
            Com.Call(_grammar, "DictationSetState", 0);   // inactive

            _ctxNative = SapiNative.Context(_ctx);
            // The same mask is passed as both interest and queued interest, so every one of these
            // events waits in the queue for Drain.
            ulong events = SapiNative.Mask(SapiNative.EndStream, SapiNative.SoundStart, SapiNative.SoundEnd, SapiNative.PhraseStart,
                SapiNative.Recognition, SapiNative.Hypothesis, SapiNative.FalseRecognition, SapiNative.AudioLevel);
            int hr = SapiNative.SetInterest(_ctxNative, events, events);
            if (hr < 0) throw new InvalidOperationException($"the recognizer wouldn't report what it hears (0x{hr:X8})");
            // The event handle only makes Poll wake sooner; without it, the session still works by
            // polling.
            _notify = SapiNative.SetNotifyWin32Event(_ctxNative) >= 0;

            // State 0 is inactive: nothing is heard until Begin sets it to active (1).
            Com.Set(_reco, "State", 0);
            RecoState = 2;
            Log("Speech recognition ready (" + (EngineName.Length > 0 ? EngineName : "Windows speech recognizer") + ").");
        }
        catch (Exception e)
        {
            RecoError = Com.Why(e);
            RecoState = 3;
            Log("Speech recognition isn't available: " + RecoError + ". You can still type to people (Y).");
            // Anything built before the failure is released, so a failed start leaves no COM
            // objects behind.
            FreeReco();
        }
    }

    /// <summary>
    /// Tries, in order, the default audio-input token, a fresh SpMMAudioIn stream and the first
    /// listed input; it throws only when all three fail.
    /// </summary>
    private static void UseMic()
    {
        // Make sure something is actually feeding the recognizer.
        try
        {
            object t = DefaultToken(AudioInCategory);
            if (t != null) { Com.SetRef(_reco, "AudioInput", t); return; }
        }
        catch (Exception e) { Log("Default mic token: " + Com.Why(e)); }
        try
        {
            object s = Com.Create("SAPI.SpMMAudioIn");
            Com.SetRef(_reco, "AudioInputStream", s);
            return;
        }
        catch (Exception e) { Log("Default mic stream: " + Com.Why(e)); }
        var inputs = Com.Call(_reco, "GetAudioInputs", "", "");
        if (Com.Int(Com.Get(inputs, "Count"), 0) == 0) throw new InvalidOperationException("no microphone found");
        Com.SetRef(_reco, "AudioInput", Com.Call(inputs, "Item", 0));
    }

    /// <summary>
    /// Resets all per-session state and stores the ticket for Finish. _mode and Listening are set
    /// only after both COM calls succeed, so a throw leaves the thread idle.
    /// </summary>
    private static void Begin(Mode mode, int ticket)
    {
        Said.Clear();
        Partial = "";
        MicLevel = 0;
        _maxLevel = 0;
        _inPhrase = _sound = _ended = false;
        _ticket = ticket;
        _startedAt = Now;
        _releasedAt = -1;
        Com.Call(_grammar, "DictationSetState", 1);   // active
        Com.Set(_reco, "State", 1);
        _mode = mode;
        Listening = mode == Mode.Mic;
    }

    private static void DoListen(int ticket)
    {
        // A session still running is finished and reported first, so its caller still gets its
        // Heard.
        if (_mode != Mode.Idle) Finish(report: true);
        if (RecoState == 0) InitReco();
        if (RecoState != 2)
        {
            // The caller falls back to typing on its own.
            HeardQueue.Enqueue(new Heard { Ticket = ticket, Failed = true, Error = RecoError });
            return;
        }
        try { Begin(Mode.Mic, ticket); }
        catch (Exception e)
        {
            _mode = Mode.Idle; Listening = false;
            HeardQueue.Enqueue(new Heard { Ticket = ticket, Failed = true, Error = Com.Why(e) });
        }
    }

    private static void DoRelease()
    {
        // Only the first release counts, and only in mic mode.
        if (_mode == Mode.Mic && _releasedAt < 0) _releasedAt = Now;
    }

    private static void DoCancel() { if (_mode != Mode.Idle) Finish(report: false); }

    // ---- the loop that runs a session ----------------------------------------

    private static void Poll()
    {
        if (_notify) SapiNative.WaitForNotifyEvent(_ctxNative, 30u);
        else Thread.Sleep(30);
        Drain();

        double t = Now;
        if (_mode == Mode.Mic)
        {
            // Holding the key for more than 30 seconds counts as letting it go.
            if (_releasedAt < 0 && t - _startedAt > 30) _releasedAt = t;
            if (_releasedAt >= 0)
            {
                double left = t - _releasedAt;
                // Example: released at t=10, and with no phrase in progress, it finishes after
                // 10.9. If a phrase is still being recognised, it waits for that phrase's end, but
                // no later than 14.5.
                if ((!_inPhrase && left > 0.9) || left > 4.5) Finish(report: true);
            }
        }
        else if (_mode == Mode.File)
        {
            // Ends once the file is used up and no phrase is pending, or after 25 seconds.
            if ((_ended && !_inPhrase) || t - _startedAt > 25) Finish(report: true);
        }
    }

    private static void Handle(ref SpEvent e)
    {
        switch (e.Id)
        {
            case SapiNative.SoundStart:
                _sound = true;
                break;
            case SapiNative.EndStream:
                _ended = true;
                break;
            case SapiNative.PhraseStart:
                _inPhrase = true;
                _sound = true;
                break;
            case SapiNative.Recognition:
                // A confirmed phrase is appended for good, and Partial drops back to the confirmed
                // text alone.
                string final = SapiNative.Text(e.LParam);
                if (!string.IsNullOrWhiteSpace(final))
                {
                    if (Said.Length > 0) Said.Append(' ');
                    Said.Append(final.Trim());
                }
                _inPhrase = false;
                Partial = Said.ToString();
                break;
            case SapiNative.Hypothesis:
                string hyp = SapiNative.Text(e.LParam);
                if (!string.IsNullOrWhiteSpace(hyp))
                {
                    // A hypothesis is only shown, never stored; the next hypothesis or recognition
                    // replaces it.
                    string done = Said.Length > 0 ? Said + " " : "";
                    Partial = done + hyp.Trim();
                }
                break;
            case SapiNative.FalseRecognition:
                _inPhrase = false;
                break;
            case SapiNative.AudioLevel:
                // The level arrives in WParam; the peak feeds the Sound check in Finish.
                int lvl = (int)e.WParam.ToInt64();
                MicLevel = lvl;
                if (lvl > _maxLevel) _maxLevel = lvl;
                break;
        }
    }

    // Hands every queued event to Handle, letting go of what each one holds once handled.
    private static void Drain()
    {
        // Zero when the recognizer never started, or was freed.
        if (_ctxNative == 0) return;
        while (SapiNative.Next(_ctxNative, out SpEvent e))
        {
            try { Handle(ref e); }
            finally { SapiNative.Clear(ref e); }
        }
    }

    // Lets go of all that InitReco built, so its failure path and Shutdown leave nothing behind.
    private static void FreeReco()
    {
        // Released by hand because it came as a raw pointer and not through Com.
        if (_ctxNative != 0) { try { System.Runtime.InteropServices.Marshal.Release(_ctxNative); } catch { } _ctxNative = 0; }
        _notify = false;
        try { if (_fileIn != null) Com.Call(_fileIn, "Close"); } catch { }
        Com.Free(ref _fileIn); Com.Free(ref _grammar); Com.Free(ref _ctx); Com.Free(ref _reco);
    }

    /// <summary>
    /// Stops the recognizer (state 3) and drains before deactivating dictation, so events already
    /// queued still count toward the result.
    /// </summary>
    private static void Finish(bool report)
    {
        Mode was = _mode;
        try { Com.Set(_reco, "State", 3); } catch { }
        try { Drain(); } catch { }
        try { Com.Call(_grammar, "DictationSetState", 0); } catch { }
        _mode = Mode.Idle; Listening = false; MicLevel = 0;

        if (was == Mode.File)
        {
            try { Com.Call(_fileIn, "Close"); } catch { }
            Com.Free(ref _fileIn);
            // Reattaches the mic, so the next Listen hears the microphone and not the closed file.
            try { UseMic(); } catch (Exception e) { Log("Couldn't switch back to the mic: " + Com.Why(e)); }
        }

        if (report)
        {
            // Sound is true on any sound or phrase event, or on a peak level above 8; Level passes
            // on the peak itself.
            HeardQueue.Enqueue(new Heard
            {
                Ticket = _ticket,
                Text = Said.ToString().Trim(),
                Sound = _sound || _maxLevel > 8, Level = _maxLevel,
                Test = was == Mode.File
            });
        }
    }

    // A clear, spoken test: writes a wav with SAPI itself and listens to it, so someone can
    // check this rig's voice and ear without needing a microphone first.
    private static void DoSelfTest(string folder, int ticket)
    {
        // A running session is dropped without any report.
        if (_mode != Mode.Idle) Finish(report: false);
        string wav = Path.Combine(folder, "selftest.wav");
        object fmt = null, outFs = null;
        try
        {
            if (!TtsReady) throw new InvalidOperationException("no Windows voice to make the test sound");
            Directory.CreateDirectory(folder);
            fmt = Com.Create("SAPI.SpAudioFormat");
            Com.Set(fmt, "Type", 18); // 16 kHz, 16-bit mono
            outFs = Com.Create("SAPI.SpFileStream");
            Com.SetRef(outFs, "Format", fmt);
            Com.Call(outFs, "Open", wav, 3, false); // create for write
            Com.Set(_voice, "AllowAudioOutputFormatChangesOnNextSet", false);
            Com.SetRef(_voice, "AudioOutputStream", outFs);
            Com.Set(_voice, "Rate", 0);
            const string line = "Hello there. What is your name? Do you like pizza?";
            // Flag 0 speaks synchronously as plain text, so the file is complete before Close.
            Com.Call(_voice, "Speak", line, 0);
            Com.Call(outFs, "Close");
            Log($"Self-test: the voice said \"{line}\" into {wav} ({new FileInfo(wav).Length} bytes).");
        }
        catch (Exception e)
        {
            HeardQueue.Enqueue(new Heard { Ticket = ticket, Test = true, Failed = true, Error = "making the test sound: " + Com.Why(e) });
            return;
        }
        finally { Com.Free(ref outFs); Com.Free(ref fmt); }

        // Reached only when the wav was written; a failure above has already reported and
        // returned.
        if (RecoState == 0) InitReco();
        if (RecoState != 2)
        {
            HeardQueue.Enqueue(new Heard { Ticket = ticket, Test = true, Failed = true, Error = RecoError });
            return;
        }
        try
        {
            // The recognizer is made inactive before its input is swapped to the file.
            Com.Set(_reco, "State", 0);
            _fileIn = Com.Create("SAPI.SpFileStream");
            Com.Call(_fileIn, "Open", wav, 0, false); // open for read
            Com.SetRef(_reco, "AudioInputStream", _fileIn);
            Begin(Mode.File, ticket);
        }
        catch (Exception e)
        {
            // Undoes a partial start: the file is closed and the mic reattached before the failure
            // is reported.
            _mode = Mode.Idle;
            try { Com.Call(_fileIn, "Close"); } catch { }
            Com.Free(ref _fileIn);
            try { UseMic(); } catch { }
            HeardQueue.Enqueue(new Heard { Ticket = ticket, Test = true, Failed = true, Error = "hearing the test sound: " + Com.Why(e) });
        }
    }

    private static void DoDescribe()
    {
        // Only logs the state; it changes nothing.
        string rec = RecoState switch { 0 => "not started yet", 1 => "starting", 2 => "ready", _ => "unavailable: " + RecoError };
        Log($"Voices: {(TtsReady ? VoiceNames : "none")}. " +
            $"Recognizer: {(EngineName.Length > 0 ? EngineName : "-")} ({rec}). " +
            $"Recording to memory: {(_memoryBroken ? "no, straight to speakers" : _memoryOk ? "yes" : "not tried yet")}.");
    }

    // ---- teardown ----------------------------------------------------------------

    private static void Shutdown()
    {
        // A running session ends unreported before its objects are released; tokens are freed
        // before the voices that used them.
        if (_mode != Mode.Idle) Finish(report: false);
        FreeReco();
        foreach (var t in Voices) { object o = t.Token; Com.Free(ref o); }
        Voices.Clear();
        Com.Free(ref _direct); Com.Free(ref _voice);
    }
}

// How one person sounds: which voice of their sex (Pick), and SAPI's pitch and rate steps.
internal sealed class VoiceSpec
{
    /// <summary>
    /// Pick may be any int and is reduced modulo the number of voices; Pitch and Rate are clamped
    /// to -10..10 before use.
    /// </summary>
    public bool Female;
    public int Pick, Pitch, Rate;
}
