/*
 * Declares two classes with fields only and no methods: Reply holds a text with an emotion and
 * three flags, and Ctx bundles references, a Random, flags, a count and strings.
 */
using System;

namespace StreetTalkMod
{
    internal sealed class Reply
    {
        public string Emotion;
        public bool Ends;
        public bool Ignored;
        public bool Fixed;
        /// <summary>
        /// Starts empty rather than null, so it can be read without a null check until something
        /// assigns null.
        /// </summary>
        public string Text = "";
    }

    internal sealed class Ctx
    {
        public Mind M;
        public Situation S;
        public Traits T;
        public Utterance U;
        public Random R;
        public bool Greeted;
        public int Fam;
        public string ForcedEmotion;
        public bool IsGreeting;
        public bool AskedSomething;
        public bool NoExtra;
        /// <summary>
        /// These string fields also start empty, not null.
        /// </summary>
        public string Topic = "";
        public string X = "";
        public string Old = "";
        public string Other = "";
        public string When = "";
        public string Name = "";
        public string Region2 = "";
    }
}
