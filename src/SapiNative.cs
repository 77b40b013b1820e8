using System;
using System.Runtime.InteropServices;

#pragma warning disable CS0169

namespace StreetTalkMod
{
    // Low-level helpers for the SAPI recognition context: building event interest masks and getting
    // at the context's raw interface pointer.
    internal static class SapiNative
    {
        private static readonly Guid IidRecoContext = new Guid("F740A62F-7C15-489E-8234-940A33D9272D");

        // SPEVENTENUM
        public const int EndStream = 34, SoundStart = 35, SoundEnd = 36, PhraseStart = 37,
                         Recognition = 38, Hypothesis = 39, FalseRecognition = 43, AudioLevel = 50;

        public static ulong Mask(params int[] ids)
        {
            // SAPI's two reserved flag-check bits, 30 and 33, are always set.
            ulong m = (1UL << 30) | (1UL << 33);
            // Each event id sets the bit of its own number, so Mask(Recognition) sets bits 30, 33
            // and 38. Ids must stay within 0 to 63, because a ulong shift only uses the low six
            // bits.
            foreach (int id in ids) m |= 1UL << id;
            return m;
        }

        public static IntPtr Context(object ctx)
        {
            // This reference is released in finally. The pointer from QueryInterface carries its
            // own reference, which the caller must release.
            IntPtr unk = Marshal.GetIUnknownForObject(ctx);
            try
            {
                Guid iid = IidRecoContext; IntPtr p; int hr = Marshal.QueryInterface(unk, ref iid, out p);
                // A negative HRESULT means failure.
                if (hr < 0 || p == IntPtr.Zero) throw new COMException("The recognizer has no event queue", hr);
                return p;
            }
            finally { Marshal.Release(unk); }
        }

        private static IntPtr Slot(IntPtr obj, int i) { return Marshal.ReadIntPtr(Marshal.ReadIntPtr(obj), i * IntPtr.Size); }

        // The vtable methods used here, each taking the object pointer first and returning an HRESULT.
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate int NoArgs(IntPtr self);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate int WaitFn(IntPtr self, uint ms);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate int InterestFn(IntPtr self, ulong interest, ulong queued);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate int EventsFn(IntPtr self, uint count, ref SpEvent e, out uint fetched);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate int TextFn(IntPtr self, uint start, uint count, int replace, out IntPtr text, IntPtr attributes);

        private static T Fn<T>(IntPtr obj, int slot) { return Marshal.GetDelegateForFunctionPointer<T>(Slot(obj, slot)); }

        // ISpNotifySource: 7 and 8. ISpEventSource: 10 and 11.
        public static int SetNotifyWin32Event(IntPtr ctx) { return Fn<NoArgs>(ctx, 7)(ctx); }
        public static int WaitForNotifyEvent(IntPtr ctx, uint ms) { return Fn<WaitFn>(ctx, 8)(ctx, ms); }
        public static int SetInterest(IntPtr ctx, ulong interest, ulong queued) { return Fn<InterestFn>(ctx, 10)(ctx, interest, queued); }

        // One event off the queue at a time; false once it is empty. The caller clears each one.
        public static bool Next(IntPtr ctx, out SpEvent e)
        {
            e = default;
            return Fn<EventsFn>(ctx, 11)(ctx, 1, ref e, out uint n) >= 0 && n == 1;
        }

        // The whole phrase of a recognition or hypothesis result (ISpPhrase::GetText, slot 5), or
        // "" when it has none. The text is the caller's to free, so it is freed here once copied.
        public static string Text(IntPtr result)
        {
            if (result == IntPtr.Zero) return "";
            if (Fn<TextFn>(result, 5)(result, 0, 0xFFFFFFFF, 1, out IntPtr p, IntPtr.Zero) < 0 || p == IntPtr.Zero) return "";
            try { return Marshal.PtrToStringUni(p) ?? ""; }
            finally { Marshal.FreeCoTaskMem(p); }
        }

        // Lets go of whatever an event's parameter holds: an interface is released, a pointer or a
        // string is freed.
        public static void Clear(ref SpEvent e)
        {
            // The field is zeroed before freeing, so clearing the same event again returns early
            // instead of freeing twice.
            IntPtr p = e.LParam; e.LParam = IntPtr.Zero;
            if (p == IntPtr.Zero) return;
            try
            {
                if (e.ParamType == 1 || e.ParamType == 2) Marshal.Release(p);
                else if (e.ParamType == 3 || e.ParamType == 4) Marshal.FreeCoTaskMem(p);
            }
            catch { }
        }
    }

    // SPEVENT as SAPI fills it. The stream number and offset are never read.
    [StructLayout(LayoutKind.Sequential)]
    internal struct SpEvent
    {
        private uint _idAndType;   // low 16 bits the event id, high 16 the lParam type
        private uint _stream;
        private ulong _offset;
        public IntPtr WParam;
        public IntPtr LParam;

        public int Id { get { return (int)(_idAndType & 0xFFFF); } }
        public int ParamType { get { return (int)(_idAndType >> 16); } }
    }

    // One finished piece of microphone speech.
    internal sealed class Heard
    {
        public int Ticket;
        public string Text = "";
        public bool Sound;
        public int Level;
        public bool Failed, Test;
        public string Error;
    }

    // One finished piece of the engine's own speech, as PCM audio.
    internal sealed class Spoken
    {
        /// <summary>
        /// When the engine reports no format, 22050 Hz mono 16-bit is assumed.
        /// </summary>
        public int Id, Rate = 22050, Channels = 1, Bits = 16;
        public byte[] Pcm;
        public bool Direct;
        public string Error;
    }
}
