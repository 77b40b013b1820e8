// Stand-in for the game's own assemblies (Il2CppScheduleOne.*): the player, the NPC registry and
// each NPC's parts, the clock, money, saves and menus. They hold state that the host sets and do
// no game logic. What a player would see or hear prints one line: a speech bubble, a voice
// sound, a face, someone turning to face the player.
using System;
using Il2CppFishNet.Connection;
using Il2CppFishNet.Object;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;
using UnityEngine.Events;
using Il2CppList = Il2CppSystem.Collections.Generic.List<Il2CppScheduleOne.NPCs.NPC>;

namespace Il2CppScheduleOne
{
    public static class GameInput { public static bool IsTyping { get; set; } }
}

// Talk.cs imports these; the mod uses nothing in them.
namespace Il2CppScheduleOne.Guns { internal sealed class Unused { } }
namespace Il2CppScheduleOne.Messaging { internal sealed class Unused { } }
namespace Il2CppScheduleOne.Quests { internal sealed class Unused { } }

namespace Il2CppScheduleOne.DevUtilities
{
    public class Singleton<T> : MonoBehaviour where T : class { public static T Instance { get; set; } }
    public class PlayerSingleton<T> : MonoBehaviour where T : class { public static T Instance { get; set; } }
    public class NetworkSingleton<T> : NetworkBehaviour where T : class { public static T Instance { get; set; } }
}

namespace Il2CppScheduleOne.Core.Avatar
{
    public enum EGender { Male, Female }
}

namespace Il2CppScheduleOne.AvatarFramework
{
    public sealed class Avatar
    {
        public Avatar(NPCs.NPC npc) { EmotionManager = new Emotions.AvatarEmotionManager(npc); }
        public Animation.AvatarAnimation Animation = new();
        public Animation.AvatarLookController LookController = new();
        public Emotions.AvatarEmotionManager EmotionManager;
    }
}

namespace Il2CppScheduleOne.AvatarFramework.Animation
{
    public sealed class AvatarAnimation { public bool IsSeated; }

    public sealed class AvatarLookController
    {
        public Transform HeadBone;
        public void OverrideLookTarget(Vector3 at, int priority, bool rotateBody) { }
    }
}

namespace Il2CppScheduleOne.AvatarFramework.Emotions
{
    public sealed class AvatarEmotionManager
    {
        private readonly NPCs.NPC _npc;
        internal AvatarEmotionManager(NPCs.NPC npc) { _npc = npc; }
        // The faces this avatar has.
        public System.Collections.Generic.List<string> Emotions = new() { "Happy", "Sad", "Angry", "Annoyed", "Scared", "Concerned", "Surprised" };
        public bool HasEmotion(string name) => Emotions.Contains(name);
        public void AddEmotionOverride(string emotion, string reason, float seconds, int priority) =>
            Console.WriteLine($"[face] {_npc.FirstName} looks {emotion}");
    }
}

namespace Il2CppScheduleOne.NPCs
{
    public enum EMapRegion { Northtown, Westville, Downtown, Docks, Suburbia, Uptown }

    public class NPC : NetworkBehaviour
    {
        public NPC()
        {
            Avatar = new AvatarFramework.Avatar(this);
            Behaviour = new Behaviour.NPCBehaviour(this);
            DialogueHandler = new Dialogue.DialogueHandler(this);
        }
        public string ID = "", FirstName = "", LastName = "";
        public string FullName => (FirstName + " " + LastName).Trim();
        public bool IsConscious = true, IsInVehicle, IsPanicked;
        public float _wetness;
        public EMapRegion Region;
        public Core.Avatar.EGender Gender;
        public NPCHealth Health = new();
        public AvatarFramework.Avatar Avatar;
        public Behaviour.NPCBehaviour Behaviour;
        public NPCMovement Movement = new();
        public Dialogue.DialogueHandler DialogueHandler;
        public Relation.NPCRelationData RelationData = new();
        public VoiceOver.VOEmitter VoiceOverEmitter = new();
        public void PlayVO(VoiceOver.EVOLineType line, bool important) => Console.WriteLine($"[voice] {FirstName}: {line}");
    }

    public sealed class NPCHealth { public bool IsDead, IsKnockedOut; }
    public sealed class NPCMovement { public bool IsOnLadder; }

    public static class NPCManager { public static Il2CppList NPCRegistry { get; } = new(); }
}

namespace Il2CppScheduleOne.NPCs.Behaviour
{
    public class NPCAction : Il2CppObjectBase
    {
        protected readonly NPC Npc;
        internal NPCAction(NPC npc) { Npc = npc; }
        public bool Enabled { get; protected set; }
        public void Disable_Networked(NetworkConnection conn) => Enabled = false;
    }

    public sealed class FaceTargetBehaviour : NPCAction
    {
        internal FaceTargetBehaviour(NPC npc) : base(npc) { }
        public void SetTarget(NetworkObject target, float seconds) { }
        public void Enable_Networked() { Enabled = true; Console.WriteLine($"[turn] {Npc.FirstName} turns to face you"); }
    }

    public sealed class StationaryBehaviour : NPCAction { internal StationaryBehaviour(NPC npc) : base(npc) { } }

    public sealed class NPCBehaviour
    {
        internal NPCBehaviour(NPC npc) { FaceTargetBehaviour = new(npc); StationaryBehaviour = new(npc); }
        public FaceTargetBehaviour FaceTargetBehaviour;
        public StationaryBehaviour StationaryBehaviour;
        // What they are busy with; null when idle.
        public NPCAction activeBehaviour;
    }
}

namespace Il2CppScheduleOne.NPCs.Relation
{
    public sealed class NPCRelationData
    {
        public float NormalizedRelationDelta = 0.5f;
        public bool Unlocked;
        public Il2CppList Connections = new();
    }
}

namespace Il2CppScheduleOne.Dialogue
{
    public sealed class DialogueHandler
    {
        private readonly NPCs.NPC _npc;
        internal DialogueHandler(NPCs.NPC npc) { _npc = npc; }
        // A scripted conversation the game has open, if any.
        public static object ActiveDialogue { get; set; }
        public bool IsDialogueInProgress;
        public void ShowWorldspaceDialogue(string text, float seconds) => Console.WriteLine($"[bubble] {_npc.FirstName}: {text}");
        public void HideWorldspaceDialogue() { }
    }
}

namespace Il2CppScheduleOne.VoiceOver
{
    // The default value is no sound.
    public enum EVOLineType { None, Hey, No, Thanks, Question, AskingQuestion, Taunt, Angry, Annoyed, Scared, Surprised, CalmingDown }

    public sealed class AudioSourceController { public AudioSource _audioSource; }

    public sealed class VOEmitter
    {
        public float _defaultPitch = 1f;
        public AudioSourceController _audioSourceController;
    }
}

namespace Il2CppScheduleOne.PlayerScripts
{
    public sealed class Player : NetworkBehaviour
    {
        public static Player Local { get; set; }
        public bool IsSleeping, IsArrested, IsUnconscious;
        public PlayerHealth Health = new();
        public NetworkObject NetworkObject = new();
        public PlayerCrimeData CrimeData = new();
    }

    public sealed class PlayerHealth { public bool IsAlive = true; }

    public sealed class PlayerCrimeData
    {
        public enum EPursuitLevel { None, Investigating, Arresting, NonLethal, Lethal }
        public EPursuitLevel CurrentPursuitLevel;
    }

    public sealed class PlayerCamera : DevUtilities.PlayerSingleton<PlayerCamera>
    {
        private readonly System.Collections.Generic.List<string> _open = new();
        public Camera Camera;
        public int ActiveUIElementCount => _open.Count;
        public void AddActiveUIElement(string name) => _open.Add(name);
        public void RemoveActiveUIElement(string name) => _open.Remove(name);
    }

    public sealed class PlayerMovement : DevUtilities.PlayerSingleton<PlayerMovement> { public bool CanMove = true; }
}

namespace Il2CppScheduleOne.UI
{
    public sealed class PauseMenu : DevUtilities.Singleton<PauseMenu> { public bool IsPaused; }
}

namespace Il2CppScheduleOne.UI.Phone
{
    public sealed class Phone : DevUtilities.PlayerSingleton<Phone> { public bool IsOpen; }
}

namespace Il2CppScheduleOne.GameTime
{
    public enum EDay { Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday }

    // The host runs the clock: CurrentTime is HHMM.
    public sealed class TimeManager : DevUtilities.NetworkSingleton<TimeManager>
    {
        public int CurrentTime = 1200, ElapsedDays;
        public EDay CurrentDay;
        public bool IsNight;
    }
}

namespace Il2CppScheduleOne.Money
{
    public sealed class MoneyManager : DevUtilities.NetworkSingleton<MoneyManager> { public float cashBalance; }
}

namespace Il2CppScheduleOne.Economy
{
    public sealed class Customer : MonoBehaviour
    {
        public static Il2CppSystem.Collections.Generic.List<Customer> UnlockedCustomers { get; } = new();
        public float CurrentAddiction;
        public int CompletedDeliveries;
    }

    public sealed class Dealer : NPCs.NPC
    {
        public bool IsRecruited;
        public float Cash;
        public Il2CppSystem.Collections.Generic.List<Customer> AssignedCustomers = new();
    }

    public sealed class Supplier : NPCs.NPC { }
}

namespace Il2CppScheduleOne.Employees
{
    public enum EEmployeeType { Botanist, Handler, Chemist, Cleaner }

    public sealed class Employee : NPCs.NPC
    {
        public bool PaidForToday = true;
        public EEmployeeType EmployeeType;
    }
}

namespace Il2CppScheduleOne.Police
{
    public sealed class PoliceOfficer : NPCs.NPC { }
}

namespace Il2CppScheduleOne.Persistence
{
    // The host raises onSaveStart when the game writes its save, into LoadedGameFolderPath.
    public sealed class SaveManager : DevUtilities.Singleton<SaveManager> { public UnityEvent onSaveStart = new(); }
    public sealed class LoadManager : DevUtilities.Singleton<LoadManager> { public string LoadedGameFolderPath; }
}
