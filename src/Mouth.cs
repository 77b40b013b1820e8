using System;
using System.Collections.Generic;
using Il2CppScheduleOne.NPCs;
using UnityEngine;

namespace StreetTalkMod
{
    /// <summary>
    /// Their own voice, attached to their head. Every NPC is given one AudioSource the first time
    /// they speak, parented to the head bone so the sound comes from where they actually are —
    /// it follows them down the street, round a corner, in and out of doors. Playback is spatial
    /// (3D, with falloff), so you hear them quieter two gardens down than you do at the door.
    ///
    /// Grunts, laughs and sighs go through the game's own voice set.
    /// </summary>
    static class Mouth
    {
        static int _n;

        /// <summary>
        /// Returns the clip length in seconds, or 0 whenever nothing was played.
        /// </summary>
        public static float Play(NPC npc, Spoken s, float pitch)
        {
            if (npc == null || s?.Pcm == null) return 0f;

            float[] f = Samples(s.Pcm, s.Bits, s.Channels, Settings.Volume);
            // Fewer than 32 samples are treated as nothing to say.
            if (f == null || f.Length < 32) return 0f;

            int ch = Math.Max(1, s.Channels);
            // Samples are interleaved, so frames are samples per channel.
            int frames = f.Length / ch;

            var v = Get(npc);
            if (v == null) return 0f;

            AudioClip clip;
            try
            {
                // The counter keeps clip names distinct. Rates below 8000 Hz are raised to 8000,
                // the same floor used for the length below.
                clip = AudioClip.Create("StreetTalk_" + (++_n), frames, ch, Math.Max(8000, s.Rate), false);
                clip.SetData(new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<float>(f), 0);
            }
            catch (Exception e)
            {
                TalkCore.Log?.Warning("Couldn't make the voice sound: " + e.Message);
                return 0f;
            }

            // Stops the previous line first; its clip is queued for destruction rather than left
            // behind.
            Halt(v);

            pitch = Mathf.Clamp(pitch, 0.85f, 1.15f);
            // Pitch changes playback speed: 48000 frames at 24000 Hz and pitch 0.9 last about 2.22
            // s.
            float len = (float)frames / Math.Max(8000, s.Rate) / pitch;

            try
            {
                v.Src.pitch = pitch;
                v.Src.volume = 0.5f;   // gain is already in the samples; spatial falloff does the rest
                v.Src.clip = clip;
                v.Src.Play();

                v.Clip = clip;
                v.Ends = Time.unscaledTime + len;
            }
            catch (Exception e)
            {
                TalkCore.Log?.Warning("Couldn't play the voice: " + e.Message);
                // The new clip was never stored on the voice, so it has to be destroyed here.
                try { UnityEngine.Object.Destroy(clip); } catch { }
                return 0f;
            }

            return len;
        }

        public static bool Speaking(NPC npc)
        {
            if (npc == null) return false;
            // Keyed by the NPC's native pointer, the same key Get stores under.
            return Voices.TryGetValue(npc.Pointer, out var v) && v.Clip != null && Time.unscaledTime < v.Ends;
        }

        public static void Stop(NPC npc)
        {
            if (npc == null) return;
            if (Voices.TryGetValue(npc.Pointer, out var v)) Halt(v);
        }

        static void Halt(Voice v)
        {
            try { if (v.Src != null) v.Src.Stop(); } catch { }
            // Destruction waits half a second and is done by Update.
            if (v.Clip != null) { Trash.Add((v.Clip, Time.unscaledTime + 0.5f)); v.Clip = null; }
            v.Ends = 0f;
        }

        static Voice Get(NPC npc)
        {
            // Reused only while both the object and its source are still there; otherwise a new
            // one is built and replaces the entry.
            if (Voices.TryGetValue(npc.Pointer, out var v) && v.Go != null && v.Src != null) return v;

            try
            {
                Transform head = People.HeadBone(npc);
                if (head == null) return null;

                var go = new GameObject("StreetTalk_Voice");
                go.transform.SetParent(head, false);
                go.transform.localPosition = Vector3.zero;

                var src = go.AddComponent<AudioSource>();
                src.playOnAwake = false;
                src.loop = false;
                src.spatialBlend = 1f;                 // fully 3D
                // No Doppler, so a walking speaker keeps the same pitch.
                src.dopplerLevel = 0f;
                // Linear rolloff: full volume within 2 m, silent at 24 m.
                src.rolloffMode = AudioRolloffMode.Linear;
                src.minDistance = 2f;
                src.maxDistance = 24f;
                src.priority = 60;

                // Put it through the NPC's own voice group, if the emitter has one, so it is mixed
                // like a voice.
                try
                {
                    // A failure here only loses the mixer group, not the voice.
                    var emitter = npc.VoiceOverEmitter;
                    var controller = emitter != null ? emitter._audioSourceController : null;
                    var voice = controller != null ? controller._audioSource : null;
                    if (voice != null && voice.outputAudioMixerGroup != null)
                        src.outputAudioMixerGroup = voice.outputAudioMixerGroup;
                }
                catch { }

                v = new Voice { Go = go, Src = src };
                Voices[npc.Pointer] = v;
                return v;
            }
            catch (Exception e)
            {
                TalkCore.Log?.Warning("Couldn't give " + SafeName(npc) + " a voice: " + e.Message);
                return null;
            }
        }

        // ---- samples ---------------------------------------------------

        /// <summary>
        /// To -1..1 floats, with `gain` applied to the samples here.
        /// </summary>
        public static float[] Samples(byte[] pcm, int bits, int channels, float gain)
        {
            if (pcm == null) return null;
            gain = Mathf.Clamp(gain, 0f, 2f);
            // 8-bit PCM is unsigned with 128 as silence. No fade is applied to it.
            if (bits == 8)
            {
                var f8 = new float[pcm.Length];
                for (int i = 0; i < pcm.Length; i++) f8[i] = Mathf.Clamp(((pcm[i] - 128) / 128f) * gain, -1f, 1f);
                return f8;
            }

            int n = pcm.Length / 2;
            var f = new float[n];
            for (int i = 0; i < n; i++)
            {
                // 16-bit PCM is signed little-endian; an odd trailing byte is ignored.
                short s = (short)(pcm[2 * i] | (pcm[2 * i + 1] << 8));
                f[i] = Mathf.Clamp((s / 32768f) * gain, -1f, 1f);
            }

            // A short fade at each end, so there is no click at the start or end.
            int ramp = Math.Min(n / 4, 120 * Math.Max(1, channels));
            // Counted in samples, so 120 per channel: at 24000 Hz that is 5 ms. Never more than a
            // quarter of the clip from each end, so the two fades never overlap; under 4 samples
            // there is no fade.
            for (int i = 0; i < ramp; i++)
            {
                float k = (float)i / ramp;
                f[i] *= k;
                f[n - 1 - i] *= k;
            }
            return f;
        }

        /// <summary>
        /// A grunt, laugh, sigh or gasp through the game's own voice.
        /// </summary>
        public static void Grunt(NPC npc, Il2CppScheduleOne.VoiceOver.EVOLineType kind)
        {
            // The enum's default value stands for no sound.
            if (npc == null || kind == default(Il2CppScheduleOne.VoiceOver.EVOLineType)) return;
            try { npc.PlayVO(kind, false); } catch { }
        }

        // ---- housekeeping ----------------------------------------------

        static readonly Dictionary<IntPtr, Voice> Voices = new Dictionary<IntPtr, Voice>();

        sealed class Voice
        {
            public AudioSource Src;
            public GameObject Go;
            public AudioClip Clip;
            public float Ends;
        }

        static readonly List<(AudioClip clip, float die)> Trash = new List<(AudioClip, float)>();

        public static void Update()
        {
            if (Trash.Count == 0) return;
            float now = Time.unscaledTime;
            // Walks backwards so RemoveAt doesn't skip entries.
            for (int i = Trash.Count - 1; i >= 0; i--)
                if (now >= Trash[i].die)
                {
                    try { if (Trash[i].clip != null) UnityEngine.Object.Destroy(Trash[i].clip); } catch { }
                    Trash.RemoveAt(i);
                }

            // A clip is released once its owner has been silent for a moment.
            foreach (var v in Voices.Values)
                if (v.Clip != null && now > v.Ends + 1f)
                {
                    // A clip is queued once a second has passed after its end time.
                    Trash.Add((v.Clip, now + 0.5f));
                    v.Clip = null;
                }
        }

        /// <summary>
        /// Unlike Halt, destroys everything at once, including queued clips.
        /// </summary>
        public static void Reset()
        {
            foreach (var v in Voices.Values)
            {
                try { if (v.Src != null) v.Src.Stop(); } catch { }
                try { if (v.Clip != null) UnityEngine.Object.Destroy(v.Clip); } catch { }
                try { if (v.Go != null) UnityEngine.Object.Destroy(v.Go); } catch { }
            }
            Voices.Clear();
            foreach (var t in Trash)
                try { if (t.clip != null) UnityEngine.Object.Destroy(t.clip); } catch { }
            Trash.Clear();
        }

        private static string SafeName(NPC n) { try { return n.FirstName; } catch { return "someone"; } }
    }
}
