/*
 * Finds NPCs around the player's camera and turns one NPC into a Situation snapshot of identity,
 * role, time, relations and surroundings. Cam supplies the view; LookingAt scans the NPC registry
 * with a cheap distance cut, Usable, an angle cone and a raycast through Clear, while Nearest does
 * a plain distance scan. Read fills fields one guarded step at a time, calling RoleOf and
 * RegionName, so a failing game property leaves only that field at its default. Names builds a
 * first-name lookup over the whole registry, and no state is kept beyond the fixed region table.
 */
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppScheduleOne.AvatarFramework.Animation;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.Employees;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.NPCs.Relation;
using Il2CppScheduleOne.Police;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.VoiceOver;
using UnityEngine;

namespace StreetTalkMod;

/// <summary>Finds the NPC the player is facing, and reads what StreetTalk needs to know about them.</summary>
internal static class People
{
    /// <summary>
    /// RegionName indexes this by the numeric value of the NPC's Region, so an entry's position
    /// decides which region it names; RandomRegion samples it too.
    /// </summary>
    static readonly string[] RegionNames = { "Northtown", "Westville", "Downtown", "the Docks", "Suburbia", "Uptown" };

    /// <summary>
    /// Prefers the player camera singleton's camera, then Camera.main, and returns null if neither
    /// exists; exceptions are swallowed so callers only need a null check.
    /// </summary>
    public static Transform Cam()
    {
        try { PlayerCamera pc = PlayerSingleton<PlayerCamera>.Instance; if (pc != null && pc.Camera != null) return pc.Camera.transform; } catch { }
        try { Camera c = Camera.main; return c != null ? c.transform : null; } catch { return null; }
    }

    /// <summary>Can be spoken TO: active, conscious, not dead or knocked out, and with an avatar.</summary>
    public static bool Usable(NPC n)
    {
        try
        {
            if (n == null || n.gameObject == null || !n.gameObject.activeInHierarchy) return false;
            if (!n.IsConscious) return false;
            NPCHealth h = n.Health;
            // A missing Health component counts as alive.
            if (h != null && (h.IsDead || h.IsKnockedOut)) return false;
            return n.Avatar != null;
        }
        catch { return false; }
    }

    /// <summary>
    /// Uses the look controller's head bone when there is one, otherwise the root position raised
    /// 1.65 m, and Vector3.zero if even the transform cannot be read.
    /// </summary>
    public static Vector3 Head(NPC n)
    {
        try
        {
            AvatarLookController lc = n.Avatar != null ? n.Avatar.LookController : null;
            if (lc != null && lc.HeadBone != null) return lc.HeadBone.position;
        }
        catch { }
        try { return n.transform.position + Vector3.up * 1.65f; } catch { return Vector3.zero; }
    }

    /// <summary>
    /// Falls back to the NPC's root transform, so callers may get a point at ground level rather
    /// than head height.
    /// </summary>
    public static Transform HeadBone(NPC n)
    {
        try { AvatarLookController lc = n.Avatar != null ? n.Avatar.LookController : null; if (lc != null && lc.HeadBone != null) return lc.HeadBone; } catch { }
        try { return n.transform; } catch { return null; }
    }

    /// <summary>Who the camera is aimed at: in cone of maxAngle deg, within range, nearest unobstructed face.</summary>
    public static NPC LookingAt(float range, float maxAngle)
    {
        Transform cam = Cam();
        if (cam == null) return null;
        Vector3 eye = cam.position, fwd = cam.forward;
        NPC best = null; float bestScore = float.MaxValue;
        try
        {
            Il2CppSystem.Collections.Generic.List<NPC> reg = NPCManager.NPCRegistry;
            for (int i = 0; reg != null && i < reg.Count; i++)
            {
                NPC n = reg[i]; if (n == null) continue;
                Vector3 p; try { p = n.transform.position; } catch { continue; }
                // Cheap squared-distance cut on the root position, with 2.5 m of slack because the
                // root sits at the feet while range applies to the head: range 4 gives a limit of
                // 6.5² = 42.25.
                if ((p - eye).sqrMagnitude > (range + 2.5f) * (range + 2.5f)) continue;
                if (!Usable(n)) continue;
                Vector3 head = Head(n), to = head - eye; float dist = to.magnitude;
                // Heads closer than 0.15 m to the eye are skipped.
                if (dist > range || dist < 0.15f) continue;
                // Head or chest, whichever the player is closer to facing.
                float ang = Math.Min(Vector3.Angle(fwd, to), Vector3.Angle(fwd, head - Vector3.up * 0.55f - eye));
                if (ang > maxAngle) continue;
                // Mixes degrees with metres at two per metre: 10° at 3 m scores 16 and beats 4° at
                // 7 m, which scores 18.
                float score = ang + dist * 2f;
                // The raycast in Clear only runs for candidates that would beat the current best.
                if (score >= bestScore) continue;
                if (!Clear(eye, head, n)) continue;
                best = n; bestScore = score;
            }
        }
        catch { }
        // Null when nothing qualifies; an exception while walking the registry ends the scan and
        // keeps the best found so far.
        return best;
    }

    /// <summary>The nearest usable NPC to a point, within range.</summary>
    public static NPC Nearest(Vector3 from, float range)
    {
        // Starting at range² means only NPCs strictly inside range can win, and the distance test
        // runs before the costlier Usable check.
        NPC best = null; float bestSq = range * range;
        try
        {
            Il2CppSystem.Collections.Generic.List<NPC> reg = NPCManager.NPCRegistry;
            for (int i = 0; reg != null && i < reg.Count; i++)
            {
                NPC n = reg[i]; if (n == null) continue;
                float sq; try { sq = (n.transform.position - from).sqrMagnitude; } catch { continue; }
                // On equal distance the earlier registry entry stays.
                if (sq >= bestSq || !Usable(n)) continue;
                best = n; bestSq = sq;
            }
        }
        catch { }
        return best;
    }

    /// <summary>Nothing but the NPC itself between the two points.</summary>
    static bool Clear(Vector3 from, Vector3 to, NPC n)
    {
        try
        {
            Vector3 dir = to - from; float len = dir.magnitude;
            // Points under 0.8 m apart are treated as clear without casting.
            if (len < 0.8f) return true;
            // Casts against all layers, ignoring triggers, and stops 0.3 m short of the target
            // point; no hit means clear.
            if (!Physics.Raycast(from, dir / len, out RaycastHit hit, len - 0.3f, -1, QueryTriggerInteraction.Ignore)) return true;
            // Hits within 0.6 m of the start are ignored and count as clear.
            if (hit.distance < 0.6f) return true;
            Collider col = hit.collider;
            if (col == null) return true;
            NPC owner = col.GetComponentInParent<NPC>();
            // Otherwise clear only if the hit collider belongs to this same NPC, compared by
            // native Pointer so two managed wrappers of one object still match; any exception also
            // counts as clear.
            return owner != null && owner.Pointer == n.Pointer;
        }
        catch { return true; }
    }

    public static float Distance(NPC n)
    {
        Transform cam = Cam();
        // float.MaxValue is the answer when there is no camera or NPC.
        if (cam == null || n == null) return float.MaxValue;
        try { return Vector3.Distance(cam.position, Head(n)); } catch { return float.MaxValue; }
    }

    /// <summary>The NPC's role, read from its ID prefix, last name and class.</summary>
    public static Role RoleOf(NPC n, out string kind, out string home)
    {
        // Both outs are set before any return, so roles with no subtype, such as Cop, come back
        // with kind empty.
        kind = ""; home = "";
        string id = "", k = "", last = "";
        try { id = (n.ID ?? "").ToLowerInvariant(); } catch { }
        try { k = n.GetIl2CppType().Name; } catch { }
        try { last = n.LastName ?? ""; } catch { }

        // home = which turf this NPC belongs to, not where they are standing right now.
        if (id.StartsWith("bs_")) home = "Bayside"; else if (id.StartsWith("cm_")) home = "Copper Mesa";

        // Home was set above, before any role rule, so a bs_ or cm_ prefix keeps its home whatever
        // role follows; the ID rules run in order and the first match wins, so "club_bouncer_x"
        // gives Staff with kind "bouncer".
        if (id.StartsWith("pf_")) { kind = "fighter"; return Role.Fighter; }
        if (id.StartsWith("club_")) { kind = id.Contains("bouncer") ? "bouncer" : id.Contains("bartender") ? "bartender" : id.Contains("dj") ? "dj" : id.Contains("dancer") ? "dancer" : "club"; return Role.Staff; }
        if (id.StartsWith("turf_rojo"))  { kind = "Los Rojos";  return Role.Rival; }
        if (id.StartsWith("turf_tide"))  { kind = "Blue Tide";  return Role.Rival; }
        if (id.StartsWith("htf_crew") || id.StartsWith("turf_crew")) { kind = "crew"; return Role.Crew; }
        if (id == "htf_guard") { kind = "guard"; return Role.Crew; }
        if (id == "sn_guard")  { kind = "prison"; return Role.Guard; }
        if (id == "htf_jimbonds") { kind = "pal"; return Role.Townie; }
        if (id == "htf_ezzy")     { kind = "artist"; return Role.Townie; }
        // Matches "pilot" anywhere in the ID, checked only after the exact-ID rules.
        if (id.Contains("pilot")) { kind = "pilot"; return Role.Crew; }
        if (id == "htf_frankie" || id.StartsWith("ft_")) { kind = "cook"; return Role.Cook; }

        // Reached only when no ID rule matched.
        if (last == "Rojo" || last == "Tide" || id.Contains("benzie"))
        { kind = last == "Rojo" ? "Los Rojos" : last == "Tide" ? "Blue Tide" : "the Benzies"; return Role.Rival; }
        if (id.Contains("clerk") || id.Contains("staff") || id.Contains("cashier") || id.Contains("budtender") || id.Contains("shopkeep"))
        { kind = "shop"; return Role.Staff; }

        // Each type is found either by casting the NPC itself or as a component on the same
        // GameObject; the order gives Cop over Dealer over Supplier over Worker.
        try { if (n.TryCast<PoliceOfficer>() != null)                         return Role.Cop; } catch { }
        try { if (n.TryCast<Dealer>() != null || n.GetComponent<Dealer>() != null)    return Role.Dealer; } catch { }
        try { if (n.TryCast<Supplier>() != null || n.GetComponent<Supplier>() != null) return Role.Supplier; } catch { }
        try { if (n.TryCast<Employee>() != null || n.GetComponent<Employee>() != null) return Role.Worker; } catch { }

        // k is the runtime class name; these cases set kind without returning, so such NPCs still
        // end as Customer or Townie.
        switch (k) // shop owners
        {
            case "Dan":    kind = "hardware"; break;
            case "Jeremy": kind = "cars"; break;
            case "Ray":    kind = "realty"; break;
            case "Fixer":  kind = "fixer"; break;
        }
        try { if (n.GetComponent<Customer>() != null) return Role.Customer; } catch { }
        // Anything unmatched is a Townie.
        return Role.Townie;
    }

    public static string RegionName(NPC n)
    {
        try
        {
            // An out-of-range value or an exception gives "Hyland Point".
            int r = (int)n.Region;
            if (r >= 0 && r < RegionNames.Length) return RegionNames[r];
        }
        catch { }
        return "Hyland Point";
    }

    /// <summary>
    /// Makes up to six draws and returns the first name unlike "not"; if all six match it,
    /// "Downtown" is returned even when that equals "not".
    /// </summary>
    public static string RandomRegion(System.Random rng, string not)
    {
        // "not" is where they actually are; the point is for that NOT to be where the line is ABOUT.
        for (int t = 0; t < 6; t++) { string s = RegionNames[rng.Next(RegionNames.Length)]; if (s != not) return s; }
        return "Downtown";
    }

    /// <summary>Everything the line may be written from.</summary>
    public static Situation Read(NPC n)
    {
        Situation s = new Situation();
        try { s.Id = n.ID ?? ""; } catch { }
        try { s.First = n.FirstName ?? ""; } catch { }
        try { s.Last = n.LastName ?? ""; } catch { }
        // A null FullName or a failed read falls back to first and last name joined and trimmed.
        try { s.Full = n.FullName ?? (s.First + " " + s.Last).Trim(); } catch { s.Full = (s.First + " " + s.Last).Trim(); }
        // An empty first name takes the first word of Full, or "Someone" when Full is empty too.
        if (s.First.Length == 0) s.First = s.Full.Length > 0 ? s.Full.Split(' ')[0] : "Someone";
        try { s.Class = n.GetIl2CppType().Name; } catch { }
        s.Role = RoleOf(n, out s.Kind, out s.Home);
        try { s.Female = n.Gender == Il2CppScheduleOne.Core.Avatar.EGender.Female; } catch { }
        s.Region = RegionName(n);
        // With no home turf from RoleOf, home is the region the NPC is in.
        if (s.Home.Length == 0) s.Home = s.Region;
        try
        {
            TimeManager tm = NetworkSingleton<TimeManager>.Instance;
            if (tm != null)
            {
                s.Clock = tm.CurrentTime;
                // CurrentTime is read as an HHMM integer, so 1430 gives Hour 14.
                s.Hour = s.Clock / 100;
                s.Day = tm.CurrentDay.ToString();
                s.DayIndex = tm.ElapsedDays;
                s.Night = tm.IsNight;
            }
        }
        catch { }
        // True for hours 0 to 4.
        s.LateNight = s.Hour < 5;
        try
        {
            NPCRelationData rd = n.RelationData;
            // The relation value is clamped into 0..1.
            if (rd != null) { s.Rel = Mathf.Clamp01(rd.NormalizedRelationDelta); s.Known = rd.Unlocked; }
        }
        catch { }
        try
        {
            Customer cust = n.GetComponent<Customer>();
            if (cust != null) { s.Addiction = cust.CurrentAddiction; s.Deliveries = cust.CompletedDeliveries; }
        }
        catch { }
        try
        {
            // Dealer and Employee below use the same cast-or-component lookup as RoleOf.
            Dealer dealer = n.TryCast<Dealer>() ?? n.GetComponent<Dealer>();
            if (dealer != null) { s.Recruited = dealer.IsRecruited; s.DealerCash = dealer.Cash; s.DealerCustomers = dealer.AssignedCustomers != null ? dealer.AssignedCustomers.Count : 0; }
        }
        catch { }
        try
        {
            Employee emp = n.TryCast<Employee>() ?? n.GetComponent<Employee>();
            if (emp != null)
            {
                s.Unpaid = !emp.PaidForToday;
                s.WorkerType = emp.EmployeeType.ToString();
            }
        }
        catch { }
        // Counts as wet only above 0.25.
        try { s.Wet = n._wetness > 0.25f; } catch { }
        try { s.Panicked = n.IsPanicked; } catch { }
        // A pitch of 0.3 or less is ignored and the Situation default kept.
        try { VOEmitter vo = n.VoiceOverEmitter; if (vo != null && vo._defaultPitch > 0.3f) s.VoicePitch = vo._defaultPitch; } catch { }
        try
        {
            Player pl = Player.Local;
            // Pursuit is the local player's level, not this NPC's.
            if (pl != null && pl.CrimeData != null) s.Pursuit = (int)pl.CrimeData.CurrentPursuitLevel;
        }
        catch { }
        try { MoneyManager mm = NetworkSingleton<MoneyManager>.Instance; if (mm != null) s.PlayerCash = mm.cashBalance; } catch { }
        // TownCustomers counts unlocked customers across the whole town, not this NPC's.
        try { Il2CppSystem.Collections.Generic.List<Customer> uc = Customer.UnlockedCustomers; s.TownCustomers = uc != null ? uc.Count : 0; } catch { }
        // Cops within 25 m of this NPC.
        try
        {
            Vector3 ho = n.transform.position;
            Il2CppSystem.Collections.Generic.List<NPC> all = NPCManager.NPCRegistry;
            for (int i = 0; all != null && i < all.Count; i++)
            {
                NPC c = all[i];
                // Skips the NPC itself, matched by Pointer.
                if (c == null || c.Pointer == n.Pointer) continue;
                try
                {
                    if (c.TryCast<PoliceOfficer>() == null) continue;
                    // 25 m radius tested against 625 to avoid a square root.
                    if ((c.transform.position - ho).sqrMagnitude >= 25f * 25f) continue;
                    if (!c.gameObject.activeInHierarchy) continue;
                    s.CopsNear++;
                }
                catch { }
            }
        }
        catch { }

        // Friends: the NPC's own connections, a handful.
        try
        {
            NPCRelationData rd = n.RelationData;
            Il2CppSystem.Collections.Generic.List<NPC> conn = rd != null ? rd.Connections : null;
            // Stops once 8 distinct first names are collected; repeated names are skipped rather
            // than counted.
            for (int i = 0; conn != null && i < conn.Count && s.Friends.Count < 8; i++)
            {
                NPC f = conn[i]; if (f == null) continue;
                string name = f.FirstName;
                if (!string.IsNullOrEmpty(name) && !s.Friends.Contains(name)) s.Friends.Add(name);
            }
        }
        catch { }

        return s;
    }

    /// <summary>
    /// Maps first names to NPC IDs, case-insensitively, falling back to the name itself when ID is
    /// null; names of two characters or fewer are left out, and on a clash such as "Sam" and "sam"
    /// the first registry entry wins.
    /// </summary>
    public static Dictionary<string, string> Names()
    {
        Dictionary<string, string> m = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            Il2CppSystem.Collections.Generic.List<NPC> reg = NPCManager.NPCRegistry;
            for (int i = 0; reg != null && i < reg.Count; i++)
            {
                NPC n = reg[i]; if (n == null) continue;
                try { string f = n.FirstName; if (!string.IsNullOrEmpty(f) && f.Length > 2 && !m.ContainsKey(f)) m[f] = n.ID ?? f; } catch { }
            }
        }
        catch { }
        return m;
    }
}
