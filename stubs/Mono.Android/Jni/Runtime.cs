// Stand-in for Xamarin's Android.Runtime: the JNI environment as a handle table of strings, arrays and objects, and the binding attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1 }

    public static class JNIEnv
    {
        static readonly Dictionary<IntPtr, object> refs = new Dictionary<IntPtr, object>();
        static readonly Dictionary<IntPtr, Java.Lang.Object> peers = new Dictionary<IntPtr, Java.Lang.Object>();
        static long next;

        internal static IntPtr Add(object value)
        {
            if (value == null)
                return IntPtr.Zero;
            lock (refs)
            {
                var h = new IntPtr(++next);
                refs[h] = value;
                return h;
            }
        }

        internal static object Get(IntPtr handle)
        {
            lock (refs)
                return handle != IntPtr.Zero && refs.TryGetValue(handle, out var v) ? v : null;
        }

        internal static void SetPeer(IntPtr handle, Java.Lang.Object peer) { lock (refs) peers[handle] = peer; }
        internal static Java.Lang.Object GetPeer(IntPtr handle) { lock (refs) return peers.TryGetValue(handle, out var p) ? p : null; }

        static object Take(IntPtr handle, JniHandleOwnership transfer)
        {
            var v = Get(handle);
            if (transfer != JniHandleOwnership.DoNotTransfer)
                DeleteLocalRef(handle);
            return v;
        }

        public static IntPtr NewString(string text) { return Add(text); }
        public static string GetString(IntPtr handle, JniHandleOwnership transfer) { return Take(handle, transfer)?.ToString(); }
        public static IntPtr NewArray<T>(T[] array) { return Add(array?.Clone()); }
        public static Array GetArray(IntPtr handle, JniHandleOwnership transfer, Type elementType) { return (Array)(Take(handle, transfer) as Array)?.Clone(); }

        public static void CopyArray<T>(IntPtr src, T[] dest)
        {
            if (Get(src) is Array a && dest != null)
                Array.Copy(a, dest, Math.Min(a.Length, dest.Length));
        }

        public static void DeleteLocalRef(IntPtr handle)
        {
            lock (refs)
            {
                refs.Remove(handle);
                peers.Remove(handle);
            }
        }

        internal static MethodInfo FindMethod(Type type, string javaName, int argc, BindingFlags flags)
        {
            return type.GetMethods(flags | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(m => m.GetParameters().Length == argc
                && (m.Name == javaName || m.GetCustomAttributesData().Any(a => a.AttributeType.Name == "RegisterAttribute" && (string)a.ConstructorArguments[0].Value == javaName)));
        }

        internal static object Call(MethodBase m, object target, object[] args)
        {
            try
            {
                return m is ConstructorInfo c ? c.Invoke(args) : m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        /// <summary>
        /// The arguments are not stored in this stub, unlike Xamarin's, which exposes Name,
        /// Signature and Connector; FindMethod reads the name from the attribute data instead.
        /// </summary>
        public RegisterAttribute(string name) { }
        public RegisterAttribute(string name, string signature, string connector) { }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Does nothing in this stub, whereas Xamarin refreshes the resource id fields here.
        /// </summary>
        public static void UpdateIdValues() { }
    }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// Returns the delegate unchanged in this stub, whereas Xamarin wraps it so that managed
        /// exceptions are passed on to Java.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg) { return dlg; }
    }

    public static class Extensions
    {
        /// <summary>
        /// A plain C# cast in this stub, which throws InvalidCastException on a mismatch, whereas
        /// Xamarin checks the Java type and can return a new peer.
        /// </summary>
        public static T JavaCast<T>(this object instance) where T : class { return (T)instance; }
    }
}
