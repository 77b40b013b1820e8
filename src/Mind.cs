/*
 * Keeps each NPC's conversational state. Some of it is saved memory (MindData, plus TownData for
 * the whole town), written as JSON through the FortifyApi save events. The rest is feelings (Mood,
 * Fear, Annoy) that exist only while the game runs. Minds.Get reuses or builds one Mind per
 * person, keyed by Situation.Id or by the full name when Id is empty, and seeds it from what Load
 * read. Settle moves feelings back toward Baseline, Emotion reads them, and Remember, Fact and
 * Topic add to lists with fixed size limits so saved records stay small.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Il2CppScheduleOne.NPCs;
using UnityEngine;

namespace StreetTalkMod
{
    // ---- Saved data ----------------------------------------------------

    sealed class FactData { public string Kind { get; set; } public string Value { get; set; } public int Day { get; set; } }
    sealed class LineData { public string You { get; set; } public string Them { get; set; } }

    /// <summary>
    /// Everything about one person that survives a save; Minds.Save copies a live record into the
    /// saved set only once Talks is above zero.
    /// </summary>
    sealed class MindData
    {
        public List<FactData> Facts { get; set; } = new List<FactData>();
        public List<LineData> Recent { get; set; } = new List<LineData>();
        public int Talks { get; set; }
        public int Insults { get; set; }
        public int Compliments { get; set; }
        public int Threats { get; set; }
        public int Flirts { get; set; }
        /// <summary>
        /// -1 means they have never been spoken to; Remember overwrites it with the game day.
        /// </summary>
        public int  LastDay { get; set; } = -1;
        public float Warmth { get; set; }
        public string PlayerName { get; set; }
        public bool ToldName { get; set; }
        // Topics that have come up, and how often.
        public Dictionary<string, int> Topics { get; set; } = new Dictionary<string, int>();
        public List<int> Jokes { get; set; } = new List<int>();
    }

    /// <summary>
    /// Who is the first name and WhoId the Situation.Id at the moment of the deed; Minds.Deed keeps
    /// only the newest 30.
    /// </summary>
    sealed class DeedData { public string Kind { get; set; } public string Who { get; set; } public string WhoId { get; set; } public int Day { get; set; } }
    sealed class TownData { public List<DeedData> Deeds { get; set; } = new List<DeedData>(); public string PlayerName { get; set; } }

    // ---- Runtime -------------------------------------------------------

    sealed class Mind
    {
        public string Id;
        public Traits T;
        public MindData D;

        // feelings, which change within a conversation
        public float Mood;     // -1 hostile .. 1 delighted
        public float Fear;     // 0 calm .. 1 terrified
        public float Annoy;    // 0 fine .. 1 done with you
        public float IgnoreUntil;
        public float BusyUntil;   // ignores you while something else is going on
        public Ask    Pending;

        // When the last thing happened.
        public float LastSeen = -1000f;
        public float LastHeard = -1000f;
        public string LastSaidNorm = "";

        // The last few things this person said aloud, newest last. Only kept in memory; never saved.
        public readonly Queue<string> UsedLines = new Queue<string>();

        /// <summary>
        /// Stays zero until the first Settle, which is how Settle tells that a Mind is fresh.
        /// </summary>
        float _lastDecay;

        /// <summary>
        /// Mood this person drifts back to. Example: Warm 0.8, Grumpy 0.2, Warmth 0.5 gives 0.12 -
        /// 0.05 + 0.15 = 0.22, and an unpaid debt drops it to -0.08; the result is always kept
        /// within -0.8..0.8.
        /// </summary>
        public float Baseline(Situation s)
        {
            float b = (T.Warm - 0.5f) * 0.4f - T.Grumpy * 0.25f + D.Warmth * 0.3f;
            if (s.Unpaid) b -= 0.3f;
            if (s.Wet) b -= 0.1f;
            if (s.LateNight && s.Role == Role.Townie) b -= 0.15f;
            if (s.Role == Role.Customer && s.Addiction > 0.6f) b -= 0.1f;
            return Mathf.Clamp(b, -0.8f, 0.8f);
        }

        /// <summary>Drift back toward baseline over real time, so a long pause isn't still murder.</summary>
        public void Settle(Situation s)
        {
            float now = Time.unscaledTime;
            // The first call only sets Mood to the baseline and applies no decay, so a new
            // acquaintance starts from their usual temper.
            if (_lastDecay <= 0f) { _lastDecay = now; Mood = Baseline(s); return; }
            // The cap stops a very long gap from being treated as more than an hour.
            float dt = Mathf.Clamp(now - _lastDecay, 0f, 3600f);   // capped at one real hour
            _lastDecay = now;

            // Fear fades fastest, annoyance takes longer, mood drifts back slowest.
            Fear *= Mathf.Exp(-dt / 70f);
            // Each factor is e^(-dt/τ), so after 70 s Fear is about 37% of what it was, while
            // Annoy needs 110 s to fall that far.
            Annoy *= Mathf.Exp(-dt / 110f);

            float b = Baseline(s);
            // Closes the gap to baseline rather than moving Mood toward zero. Example: b 0.2, Mood
            // -0.6, dt 150 gives 0.2 + (-0.8 × 0.37) ≈ -0.09.
            Mood = b + (Mood - b) * Mathf.Exp(-dt / 150f);
        }

        public int Familiarity(Situation s)
        {
            // Someone who is Known starts from 4 + Rel×10; otherwise only the part of Rel above
            // 0.55 counts. Example: Known, Rel 0.5, Talks 3, Warmth 0.5 gives 9 + 3 + 3 = 15,
            // which is level 2.
            float score = s.Known ? 4f + s.Rel * 10f : Math.Max(0f, s.Rel - 0.55f) * 10f;
            score += D.Talks + D.Warmth * 6f;
            int lvl = score < 3 ? 0 : score < 9 ? 1 : score < 20 ? 2 : 3;
            // Recruited dealers and anyone who works for you are at least familiar.
            if (s.Role == Role.Dealer && s.Recruited || (s.Role == Role.Worker || s.Role == Role.Crew)) lvl = Math.Max(lvl, 1);
            return lvl;
        }

        /// <summary>The face to show above their head, if their mood has got strong enough to show.</summary>
        public string Emotion()
        {
            // The first match wins, so fear above 0.5 hides any anger or good mood.
            if (Fear > 0.5f) return "Scared";
            if (Annoy > 0.62f) return "Angry";
            if (Annoy > 0.3f) return "Annoyed";
            if (Mood > 0.55f) return "Cheery";
            if (Mood > 0.25f) return "Happy";
            if (Mood < -0.3f || Fear > 0.25f) return "Concerned";
            return null;
        }

        /// <summary>How they feel, in words, for the prompt.</summary>
        public string MoodWords()
        {
            // The case labels must match the strings Emotion returns; a null result, or any
            // unmatched one, falls through to "calm".
            string e = Emotion();
            switch (e)
            {
                case "Scared": return "scared and nervous";
                case "Angry": return "angry";
                case "Annoyed": return "annoyed";
                case "Cheery": return "in a great mood";
                case "Happy": return "in a good mood";
                case "Concerned": return "worried and a bit down";
            }
            return "calm";
        }

        public void Remember(string you, string them, int day)
        {
            // Each line is cut to 140 or 200 characters, and only the newest 8 exchanges are kept.
            D.Recent.Add(new LineData { You = Trim(you, 140), Them = Trim(them, 200) });
            while (D.Recent.Count > 8) D.Recent.RemoveAt(0);
            D.Talks++;
            D.LastDay = day;
        }

        public void Fact(string kind, string value, int day)
        {
            if (string.IsNullOrWhiteSpace(value)) return;
            // job, home and feel hold one value each, so any older fact of that kind is replaced.
            // Other kinds only drop an older fact with the same value, ignoring case. The oldest
            // facts then go once there are more than 10.
            D.Facts.RemoveAll(f => f.Kind == kind && (kind == "job" || kind == "home" || kind == "feel" || string.Equals(f.Value, value, StringComparison.OrdinalIgnoreCase)));
            D.Facts.Add(new FactData { Kind = kind, Value = Trim(value, 40), Day = day });
            while (D.Facts.Count > 10) D.Facts.RemoveAt(0);
        }

        /// <summary>
        /// Scans from newest to oldest and returns the first fact whose kind is in the list, or
        /// null if none matches.
        /// </summary>
        public FactData LatestFact(params string[] kinds)
        {
            for (int i = D.Facts.Count - 1; i >= 0; i--)
                foreach (var k in kinds) if (D.Facts[i].Kind == k) return D.Facts[i];
            return null;
        }

        public void Topic(string t)
        {
            // Empty topics and topics longer than 30 characters are not counted.
            if (string.IsNullOrWhiteSpace(t) || t.Length > 30) return;
            D.Topics.TryGetValue(t, out int n);
            D.Topics[t] = n + 1;
            // Don't let it grow without limit; drop whatever came up least often.
            if (D.Topics.Count > 24)
            {
                string least = null; int ln = int.MaxValue;
                // The topic just counted is left out of the search, so a new topic can't evict
                // itself; on a tie, the first one met in enumeration order is dropped.
                foreach (var kv in D.Topics) if (kv.Value < ln && kv.Key != t) { ln = kv.Value; least = kv.Key; }
                if (least != null) D.Topics.Remove(least);
            }
        }

        /// <summary>
        /// Null or empty input becomes "" so saved lines never hold null.
        /// </summary>
        static string Trim(string s, int n) => string.IsNullOrEmpty(s) ? "" : (s.Length > n ? s.Substring(0, n) : s);
    }

    static class Minds
    {
        const string Key = "minds";
        const string TownKey = "town";

        /// <summary>
        /// All holds live minds for this session; _saved holds loaded records plus whatever Save
        /// has copied into it.
        /// </summary>
        static readonly Dictionary<string, Mind> All = new Dictionary<string, Mind>();
        static Dictionary<string, MindData> _saved = new Dictionary<string, MindData>();
        public static TownData Town = new TownData();

        public static void Hook()
        {
            FybCommon.FortifyApi.AfterLoad += Load;
            FybCommon.FortifyApi.BeforeSave += Save;
            FybCommon.FortifyApi.Unloaded += Reset;
        }

        public static Mind Get(Situation s)
        {
            // Same key rule as Traits.For, so memory and personality line up for the same person.
            string id = s.Id.Length > 0 ? s.Id : s.Full;
            if (All.TryGetValue(id, out Mind m)) return m;

            // A null entry in the saved JSON is replaced with a blank record.
            if (!_saved.TryGetValue(id, out MindData d) || d == null) d = new MindData();
            m = new Mind { Id = id, T = Traits.For(s), D = d };
            All[id] = m;
            return m;
        }

        /// <summary>Forget one person so their next entry builds a fresh Mind instead of
        /// inheriting what was remembered before.</summary>
        public static void Forget(Situation s)
        {
            string id = s.Id.Length > 0 ? s.Id : s.Full;
            All.Remove(id);
            // Removing the saved record too means the next Save writes nothing for them unless
            // they talk again.
            _saved.Remove(id);
        }

        public static void Deed(string kind, Situation s)
        {
            Town.Deeds.Add(new DeedData { Kind = kind, Who = s.First, WhoId = s.Id, Day = s.DayIndex });
            while (Town.Deeds.Count > 30) Town.Deeds.RemoveAt(0);
        }

        private static void Load()
        {
            // Clears everything before reading, so a failed read leaves empty state rather than
            // the previous save's.
            All.Clear();
            _saved = new Dictionary<string, MindData>();
            Town = new TownData();
            try
            {
                string t = FybCommon.FortifyApi.GetData(Key);
                if (!string.IsNullOrEmpty(t))
                    _saved = JsonSerializer.Deserialize<Dictionary<string, MindData>>(t) ?? new Dictionary<string, MindData>();
            }
            catch (Exception e) { TalkCore.Log?.Warning("Couldn't read what people remember (" + e.Message + "); they start fresh."); }

            try
            {
                string t = FybCommon.FortifyApi.GetData(TownKey);
                if (!string.IsNullOrEmpty(t)) Town = JsonSerializer.Deserialize<TownData>(t) ?? new TownData();
            }
            catch { Town = new TownData(); }
        }

        private static void Save()
        {
            try
            {
                // Live records are merged over the saved set, so people not met this session keep
                // their earlier records unchanged.
                foreach (var kv in All)
                    if (kv.Value.D.Talks > 0)
                        _saved[kv.Key] = kv.Value.D;

                FybCommon.FortifyApi.SetData(Key, JsonSerializer.Serialize(_saved));
                FybCommon.FortifyApi.SetData(TownKey, JsonSerializer.Serialize(Town));
            }
            catch (Exception e) { TalkCore.Log?.Warning("Couldn't save what people remember: " + e.Message); }
        }

        /// <summary>
        /// Drops all memory without saving it.
        /// </summary>
        private static void Reset()
        {
            All.Clear();
            _saved = new Dictionary<string, MindData>();
            Town = new TownData();
        }
    }
}
