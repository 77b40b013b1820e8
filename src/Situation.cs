using System.Collections.Generic;

namespace StreetTalkMod
{
    /// <summary>
    /// The truth about where a conversation takes place, gathered from the game before anything is
    /// asked. This is the whole of what any NPC "knows".
    /// </summary>
    sealed class Situation
    {
        /// <summary>
        /// Empty when the game gives none; memory and traits then key on Full.
        /// </summary>
        public string Id = "";                 // a stable key for remembering someone
        public string First = "";
        public string Last = "";
        public string Full = "";
        public bool   Female;

        /// <summary>
        /// Cop, Dealer and the other roles nudge personality in Traits.For.
        /// </summary>
        public Role   Role;
        public string Class = "";              // what the game calls them, e.g. "Uniformed Officer"
        public string Kind = "";               // a standing, in the game's words: "stranger", "trusted customer"
        public string Region = "Hyland Point"; // the game has only this one
        public string Home = "";               // where they actually live, if the save keeps that
        public int    DayIndex;
        public string Day = "Monday";
        public int    Clock = 1200;
        public int    Hour = 12;
        public bool   Night;
        /// <summary>
        /// For citizens, lowers their baseline mood by 0.15.
        /// </summary>
        public bool   LateNight;

        /// <summary>
        /// For strangers only the part above 0.55 counts toward familiarity.
        /// </summary>
        public float  Rel = 0.5f;              // 0..1, from game data
        public bool   Known;                   // in their directory of people they know

        // a customer
        public float  Addiction;
        public int    Deliveries;

        // a dealer
        public bool   Recruited;                 // from game data, not a guess
        public float  DealerCash;
        public int    DealerCustomers;

        /// <summary>
        /// Lowers the baseline mood by 0.3.
        /// </summary>
        public bool   Unpaid;                    // is money owed that you haven't handed over
        public int    CopsNear;
        public int    Pursuit;
        /// <summary>
        /// Lowers the baseline mood by 0.1.
        /// </summary>
        public bool   Wet;
        public bool   Panicked;
        public float  PlayerCash;
        public int    TownCustomers;
        public readonly List<string> Friends = new List<string>();
        public string WorkerType = "";
        public float  VoicePitch = 1f;
    }
}
