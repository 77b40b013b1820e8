using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace StreetTalkMod
{
    // Small helpers for calling COM objects late-bound, through reflection, by member name.
    internal static class Com
    {
        public static object Create(string progId)
        {
            // Passing throwOnError false turns an unregistered ProgID into a null here, so the
            // caller gets this readable message instead of a bare lookup failure.
            Type t = Type.GetTypeFromProgID(progId, throwOnError: false);
            if (t == null) throw new InvalidOperationException(progId + " isn't on this PC");
            return Activator.CreateInstance(t);
        }

        public static object Get(object o, string name, params object[] args)
        { return o.GetType().InvokeMember(name, BindingFlags.GetProperty, null, o, args); }

        public static void Set(object o, string name, object value)
        { o.GetType().InvokeMember(name, BindingFlags.SetProperty, null, o, new object[] { value }); }

        // A COM object that wants the whole interface handed over is set with PUTREF, which is a
        // different invoke flag from a property SET.
        public static void SetRef(object o, string name, object value)
        { o.GetType().InvokeMember(name, BindingFlags.PutRefDispProperty, null, o, new object[] { value }); }

        public static object Call(object o, string name, params object[] args)
        { return o.GetType().InvokeMember(name, BindingFlags.InvokeMethod, null, o, args); }

        /// <summary>
        /// Anything Convert.ToInt32 rejects, such as a non-numeric string or 3e10, gives the
        /// fallback instead of throwing.
        /// </summary>
        public static int Int(object v, int fallback = 0)
        { try { return v == null ? fallback : Convert.ToInt32(v); } catch { return fallback; } }

        /// <summary>
        /// Only real strings pass through. A boxed number or null comes back as "".
        /// </summary>
        public static string Str(object v) { return v as string ?? ""; }

        // Lets go of a COM object right away instead of waiting for the runtime to do it.
        public static void Free(ref object o)
        {
            // The caller's reference is cleared first, so it is already null even if the release
            // throws.
            object x = o; o = null;
            try { if (x != null && Marshal.IsComObject(x)) Marshal.FinalReleaseComObject(x); }
            catch { }
        }

        // the error message a COM call gives back is usually only a HRESULT number, so names it
        public static string Why(Exception ex)
        {
            while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
            string s = ex.Message ?? ex.GetType().Name;
            COMException ce = ex as COMException;
            // ErrorCode is signed, so it is printed as eight hex digits. For example, -2147467259
            // shows as (0x80004005).
            if (ce != null) s += string.Format(" (0x{0:X8})", ce.ErrorCode);
            return s;
        }
    }
}
