/*
 * Derives a fixed personality and life details for an NPC from a hash of their id, or of their
 * full name when the id is empty, so the drawn values repeat for the same key. Eight 0..1 scores
 * are drawn first, then picks from fixed word lists, all from one seeded System.Random in a set
 * order. Role then narrows some scores into a higher or lower range, and Cast.Apply runs last on
 * the result. Describe turns the scores into a short phrase list for the prompt.
 */
using System;
using System.Collections.Generic;
using Il2CppScheduleOne.NPCs;
using UnityEngine;

namespace StreetTalkMod
{
    /// <summary>
    /// Who a person is. Each NPC gets personality numbers from their own identity, so they stay
    /// the same person between visits and the village has character. Two people who work the same
    /// job still differ.
    /// </summary>
    sealed class Traits
    {
        // personality, 0..1
        public float Warm, Humor, Nerve, Chatty, Slang, Polite, Grumpy, Paranoid;

        // their life
        public string Hobby;
        public string Food;
        public string Pet;          // null if none
        public string PetName;
        public string Dream;
        public string Peeve;        // what irritates them
        public string Fear;
        public string Family;
        public string Job;          // their own way of putting it
        public int    Years;        // how long they've been around here

        /// <summary>
        /// The hash of the person's key, which seeds every draw in For.
        /// </summary>
        public uint   Seed;

        // what causes their troubles
        public Bio Bio;

        static readonly string[] Hobbies = {
            "fishing","bowling","collecting old records","playing guitar","gardening","old movies",
            "fixing up cars","baking","chess","skateboarding","bird watching","lifting weights",
            "poker night","painting","jogging","video games","karaoke","camping","crossword puzzles",
            "model trains","darts","cooking","yoga","comic books","pool" };

        static readonly string[] Foods = {
            "tacos","pizza","burgers","fried chicken","noodles","pancakes","chili","hot dogs","sushi",
            "barbecue","mac and cheese","apple pie","burritos","wings","grilled cheese","donuts",
            "meatloaf","pho","curry","fish and chips" };

        static readonly string[] Pets = { "dog","cat","parrot","lizard","rabbit","goldfish","hamster","turtle" };

        static readonly string[] PetNames = {
            "Biscuit","Pickles","Duke","Waffles","Captain","Noodle","Rocky","Peaches","Tank","Mittens",
            "Sergeant","Bean","Ziggy","Pepper","Moose","Gizmo" };

        static readonly string[] Dreams = {
            "open my own diner","get out of Hyland Point","buy a boat","start a band",
            "retire somewhere warm","write a book","run a marathon","own a bar","travel the world",
            "build my own house","learn to fly a plane","open a little bakery","win the lottery",
            "become a famous chef","go back to school" };

        static readonly string[] Peeves = {
            "People who chew with their mouth open","Slow walkers","Car alarms at three in the morning",
            "People who don't tip","Loud music after midnight","Litterbugs","The price of gas",
            "People who don't use their turn signal","Cold coffee","Bad parking",
            "People who talk in movies","Rain on my day off" };

        static readonly string[] Fears = {
            "The dark","Dogs","Heights","The cops","Hospitals","Deep water","Clowns","Losing my job",
            "Spiders","Being broke","Snakes","Thunderstorms" };

        static readonly string[] Families = { "sister","brother","mom","grandpa","cousin","aunt","dad","grandma","uncle","ex" };

        static readonly string[] Jobs = {
            "work at the docks","drive a delivery truck","do construction","work nights at a warehouse",
            "cut hair","wait tables at a diner","fix cars","do a little bit of everything",
            "clean offices downtown","sell insurance","work at the gas station","paint houses",
            "deliver pizzas","work at the laundromat","tend bar on weekends","run a food cart",
            "do plumbing","teach piano lessons","walk dogs","answer phones at a call center",
            "stock shelves at the supermarket","drive a tow truck" };

        /// <summary>
        /// 32-bit FNV-1a over lowercased characters, so names differing only in case hash alike;
        /// multiplication wraps silently by default, and null hashes the same as "".
        /// </summary>
        public static uint Hash(string s)
        {
            uint h = 2166136261;
            string t = s ?? "";
            for (int i = 0; i < t.Length; i++) { h ^= char.ToLowerInvariant(t[i]); h *= 16777619; }
            return h;
        }

        public static Traits For(Situation s)
        {
            // Same key rule as Minds.Get.
            var t = new Traits { Seed = Hash(s.Id.Length > 0 ? s.Id : s.Full) };
            // A hash above int.MaxValue becomes a negative seed when cast, which System.Random
            // accepts.
            var r = new System.Random((int)t.Seed);
            float F() => (float)r.NextDouble();

            // The draw order is fixed, so inserting a new draw anywhere before the end shifts
            // every later value for every NPC.
            t.Warm = F();
            t.Humor = F();
            t.Nerve = F();
            t.Chatty = F();
            t.Slang = F();
            t.Polite = F();
            t.Grumpy = F();
            t.Paranoid = F();

            t.Hobby = Hobbies[r.Next(Hobbies.Length)];
            t.Food = Foods[r.Next(Foods.Length)];
            // 55 in 100 have a pet; a pet name is drawn regardless so later draws stay in step.
            t.Pet = r.Next(100) < 55 ? Pets[r.Next(Pets.Length)] : null;
            t.PetName = PetNames[r.Next(PetNames.Length)];
            t.Dream = Dreams[r.Next(Dreams.Length)];
            t.Peeve = Peeves[r.Next(Peeves.Length)];
            t.Fear = Fears[r.Next(Fears.Length)];
            t.Family = Families[r.Next(Families.Length)];
            t.Job = Jobs[r.Next(Jobs.Length)];
            // Gives 2 to 31 years.
            t.Years = 2 + r.Next(30);

            // The job nudges the personality, but only nudges — so two people in the same role
            // each have their own character rather than being identical to their role.
            switch (s.Role)
            {
                case Role.Cop:
                    // lo + x×(1 - lo) keeps the score within 0..1 but raises its floor. Example:
                    // Polite 0.2 becomes 0.55 + 0.09 = 0.64.
                    t.Polite = 0.55f + t.Polite * 0.45f;
                    t.Slang *= 0.3f;
                    t.Nerve = 0.6f + t.Nerve * 0.4f;
                    t.Paranoid = 0.5f + t.Paranoid * 0.5f;
                    break;
                case Role.Dealer:
                    t.Slang = 0.4f + t.Slang * 0.6f;
                    t.Nerve = 0.4f + t.Nerve * 0.6f;
                    break;
                case Role.Supplier:
                    // Plain multiplication only lowers the ceiling: Chatty here ends up at most
                    // 0.5.
                    t.Chatty *= 0.5f;
                    t.Paranoid = 0.5f + t.Paranoid * 0.5f;
                    t.Nerve = 0.5f + t.Nerve * 0.5f;
                    break;
                case Role.Fighter:
                    t.Nerve = 0.75f + t.Nerve * 0.25f;
                    t.Polite *= 0.6f;
                    break;
                case Role.Rival:
                    t.Warm *= 0.4f;
                    t.Grumpy = 0.5f + t.Grumpy * 0.5f;
                    t.Nerve = 0.6f + t.Nerve * 0.4f;
                    t.Slang = 0.4f + t.Slang * 0.6f;
                    break;
                case Role.Crew:
                case Role.Guard:
                    t.Nerve = 0.6f + t.Nerve * 0.4f;
                    break;
                case Role.Staff:
                case Role.Cook:
                    t.Warm = 0.3f + t.Warm * 0.7f;
                    t.Chatty = 0.3f + t.Chatty * 0.7f;
                    break;
            }

            // Runs after the role changes, so a cop with Polite above 0.7 has Slang scaled by 0.3
            // and then by 0.4.
            if (t.Polite > 0.7f) t.Slang *= 0.4f;

            // Who they are. Done last so it can pull them hard toward what they became.
            var cast = Cast.For(s);
            // Applied after everything else, so it can override any score set above.
            Cast.Apply(t, cast);

            return t;
        }

        /// <summary>A short account of who this is, for the prompt.</summary>
        public string Describe()
        {
            var parts = new List<string>();
            // The middle band of each score gets the in-between phrase. Example: Warm 0.45 reads
            // "polite but guarded".
            parts.Add(Warm > 0.6f ? "warm and friendly" : Warm < 0.3f ? "cold toward strangers" : "polite but guarded");
            parts.Add(Humor > 0.65f ? "jokes a lot" : Humor < 0.3f ? "very serious" : "dry sense of humor");
            parts.Add(Nerve > 0.65f ? "tough and fearless" : Nerve < 0.3f ? "easily scared" : "level-headed");
            parts.Add(Chatty > 0.65f ? "talkative" : Chatty < 0.3f ? "a person of few words" : "chats when it suits them");
            if (Grumpy > 0.65f) parts.Add("grumpy");
            if (Paranoid > 0.7f) parts.Add("suspicious and a little paranoid");
            // High Slang takes priority, so "speaks properly and politely" appears only when Slang
            // is 0.65 or below.
            if (Slang > 0.65f) parts.Add("talks in street slang");
            else if (Polite > 0.7f) parts.Add("speaks properly and politely");
            return string.Join(", ", parts);
        }
    }
}
