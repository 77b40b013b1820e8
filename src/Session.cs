using System.Collections.Generic;
using Il2CppScheduleOne.NPCs;

namespace StreetTalkMod;

// All of the state about one conversation. Sessions are keyed by the NPC object's pointer, so anybody
// we've never talked to gets one the first time you speak to them. Dormant sessions age out.
internal sealed class Session
{
    // Which of them it is. The pointer is the lookup key; the name only shows up in the log.
    public nint Ptr; public string Id = ""; public string First = ""; public string Full = "";
    /// <summary>
    /// SessionFor replaces a session whose Npc is null with a new one under the same pointer key,
    /// so this is only null on a session that is about to be replaced.
    /// </summary>
    public NPC Npc;

    // False until the first time we decide whether to turn the NPC towards us at all.
    public bool Decided, LookOnly, Faced;

    // What's being said to the player right now, if anything.
    public string Line;     // the whole thing, for the log
    public float LineSince; // when it was set
    public bool LineShown;  // whether the bubbles have appeared yet
    public float Rate;      // the voice's rate, remembered so the bubbles can be timed after the clip comes back from the TTS worker
    public float Pitch;     // how high the grunt plays; nothing to do with the Windows voice
    public float SpeakEnds; // when the line should be finished being spoken
    /// <summary>
    /// Hush sets this back to 0, so a clip that arrives after the player interrupts finds no
    /// session and is dropped.
    /// </summary>
    public int SayId;       // which clip from the TTS worker belongs to this (1, 2, 3...), 0 if it doesn't
    public float AttendUntil; // while speaking or listening, they keep facing the player until about then
    public float EndAt;       // if they were meant to walk off, when they should actually go (-1 once done)
    public int AiTicket;      // non-zero while an answer from the AI is still being waited on
    public float AiSince;
    public Reply Fallback;         // the built-in reply, used if the AI falls over
    public string FallbackSaid;    // what the player said, for that reply and for the log
    public Situation AiSit;
    public Mind AiMind;
    public bool EndAfterLine;      // set by a reply that says good bye, picked up when the line starts going out

    public float LastActive; // for sweeping dormant sessions out

    /// <summary>
    /// Each entry is shown once Time.unscaledTime reaches at and is then removed. life is how many
    /// seconds the bubble stays up.
    /// </summary>
    public readonly List<(string text, float at, float life)> Bubbles = new();
}
