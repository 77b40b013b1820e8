// Stand-in for Il2CppInterop's wrapper types, Il2Cpp's own collections and the game's networking
// library (FishNet), as far as the mod uses them.
using System;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    // Every wrapped object has its own native pointer; TryCast is a type test.
    public class Il2CppObjectBase
    {
        private static long _next = 0x10000;
        public IntPtr Pointer { get; } = new IntPtr(Interlocked.Add(ref _next, 16));
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
        public Type GetIl2CppType() => GetType();
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public sealed class Il2CppStructArray<T> where T : struct
    {
        public Il2CppStructArray(T[] items) { Items = items; }
        public T[] Items { get; }
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T> { }
}

namespace Il2CppFishNet
{
    // Who runs the session: the host sets these (single player is a server and a client).
    public static class InstanceFinder
    {
        public static bool IsServer { get; set; } = true;
        public static bool IsClient { get; set; } = true;
    }
}

namespace Il2CppFishNet.Object
{
    public class NetworkObject : UnityEngine.MonoBehaviour { }
    public class NetworkBehaviour : UnityEngine.MonoBehaviour { }
}

namespace Il2CppFishNet.Connection
{
    public class NetworkConnection { }
}
