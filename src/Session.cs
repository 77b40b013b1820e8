using Il2CppScheduleOne.NPCs;

namespace StreetTalkMod;

// State of one conversation with an NPC.
internal sealed class Session
{
    public NPC Npc;
    public nint Ptr;
    public string Id = "";
    public string First = "";
    public string Full = "";

    public float LastActive;
    public float AttendUntil;
    public float EndAt = -1f;
    public bool Faced;
    public bool LookOnly;
    public bool Decided;

    public int SayId;
    public string Line;
    public float LineSince;
    public float SpeakEnds;
    public float Rate;
    public float Pitch = 1f;
    public bool LineShown;
    public bool EndAfterLine;

    public int AiTicket;
    public float AiSince;
    public Reply Fallback;
    public string FallbackSaid;
    public Situation AiSit;
    public Mind AiMind;

    /// <summary>
    /// Each bubble stores its text with only an x and z position; no height is kept.
    /// </summary>
    public readonly System.Collections.Generic.List<(string text, float x, float z)> Bubbles = new();
}
