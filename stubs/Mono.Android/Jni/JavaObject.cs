// Stand-in for Xamarin's Java.Lang.Object and the java.lang types the app touches: the managed peer of a Java object.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, JniHandleOwnership transfer) { SetHandle(handle, transfer); }
        public IntPtr Handle { get; private set; }
        public virtual JniPeerMembers JniPeerMembers => null;
        protected virtual IntPtr ThresholdClass => IntPtr.Zero;
        protected virtual Type ThresholdType => GetType();
        public Class Class => new Class(GetType());

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            Handle = value;
            if (value != IntPtr.Zero)
                JNIEnv.SetPeer(value, this);
        }

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class
        {
            if (handle == IntPtr.Zero)
                return null;
            return JNIEnv.GetPeer(handle) as T ?? (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { handle, transfer }, null);
        }

        public override string ToString()
        {
            return JNIEnv.Get(Handle)?.ToString() ?? GetType().FullName + "@" + GetHashCode().ToString("x");
        }

        /// <summary>
        /// Non-virtual in this stub with no Dispose(bool) hook, unlike Xamarin's Java.Lang.Object,
        /// so subclasses get no disposing callback.
        /// </summary>
        public void Dispose()
        {
            JNIEnv.DeleteLocalRef(Handle);
            Handle = IntPtr.Zero;
        }

        internal static Object Box(object value)
        {
            return value == null || value is Object ? (Object)value : value is string s ? new String(s) : new Value(value);
        }

        internal static object Unbox(Object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            return Convert.ChangeType(value is Value v ? v.V : value.ToString(), type, CultureInfo.InvariantCulture);
        }

        public static implicit operator Object(string value) { return Box(value); }
        public static implicit operator Object(int value) { return Box(value); }
        public static explicit operator bool(Object value) { return (bool)Unbox(value, typeof(bool)); }
    }

    class Value : Object
    {
        internal readonly object V;
        internal Value(object v) { V = v; }
        public override string ToString() { return Convert.ToString(V, CultureInfo.InvariantCulture); }
    }

    public interface ICharSequence { }

    public sealed class String : Object
    {
        readonly string s;
        public String(string value) { s = value ?? ""; }
        public override string ToString() { return s; }
    }

    public sealed class Class : Object
    {
        internal readonly Type Type;
        internal Class(Type type) { Type = type; }

        /// <summary>
        /// Methods are matched by name and parameter count only in this stub, whereas Java matches
        /// the exact parameter types.
        /// </summary>
        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            var m = JNIEnv.FindMethod(Type, name, parameterTypes?.Length ?? 0, BindingFlags.Instance | BindingFlags.Static);
            return m == null ? throw new MissingMethodException(Type.FullName, name) : new Reflect.Method(m);
        }
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        readonly MethodInfo m;
        internal Method(MethodInfo method) { m = method; }

        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
        {
            var ps = m.GetParameters();
            var values = ps.Select((p, i) => Unbox(args != null && i < args.Length ? args[i] : null, p.ParameterType)).ToArray();
            return Box(JNIEnv.Call(m, m.IsStatic ? null : obj, values));
        }
    }
}
