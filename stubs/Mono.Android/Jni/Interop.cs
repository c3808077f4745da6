// Stand-in for Java.Interop: peer members that call the "Java class" registered for a JNI name (a .NET type of that dotted name in the app's folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Runtime;

namespace Java.Interop
{
    public struct JniObjectReference
    {
        public JniObjectReference(IntPtr handle) { Handle = handle; }
        public IntPtr Handle { get; }
    }

    public struct JniArgumentValue
    {
        internal long V;
        public JniArgumentValue(IntPtr value) { V = (long)value; }
        public JniArgumentValue(bool value) { V = value ? 1 : 0; }
    }

    public sealed class JniType
    {
        internal readonly Type Type;
        internal JniType(Type type) { Type = type; PeerReference = new JniObjectReference(JNIEnv.Add(type)); }
        public JniObjectReference PeerReference { get; }

        internal static JniType Load(string name, Type peer)
        {
            var full = name.Replace('/', '.');
            var t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(full)).FirstOrDefault(x => x != null);
            var dirs = new[] { AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(peer.Assembly.Location) }.Distinct();
            foreach (var f in dirs.SelectMany(d => Directory.GetFiles(d, "*.dll")))
            {
                if (t != null)
                    break;
                try
                {
                    t = Assembly.LoadFrom(f).GetType(full);
                }
                catch (Exception)
                {
                }
            }
            return new JniType(t ?? throw new TypeLoadException("java.lang.NoClassDefFoundError: " + name));
        }
    }

    public class JniPeerMembers
    {
        readonly string name;
        JniType type;

        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            name = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
            InstanceMethods = new JniInstanceMethods(this);
            StaticMethods = new JniStaticMethods(this);
        }

        public Type ManagedPeerType { get; }
        public JniType JniPeerType => type ??= JniType.Load(name, ManagedPeerType);
        public JniInstanceMethods InstanceMethods { get; }
        public JniStaticMethods StaticMethods { get; }

        // "name.(args)ret": finds the Java class's method of that name and arity, converting arguments by the signature.
        internal unsafe object Call(string id, Java.Lang.Object self, JniArgumentValue* args)
        {
            int dot = id.IndexOf('.');
            var kinds = Kinds(id.Substring(dot + 1));
            var flags = self == null ? BindingFlags.Static : BindingFlags.Instance;
            // Overloads of the same arity are not told apart and the first found wins, whereas JNI
            // resolves the exact signature; constructors below are chosen the same way.
            var m = JNIEnv.FindMethod(JniPeerType.Type, id.Substring(0, dot), kinds.Count, flags) ?? throw new MissingMethodException(name, id);
            return JNIEnv.Call(m, self == null ? null : JNIEnv.Get(self.Handle), Args(m, kinds, args));
        }

        internal unsafe IntPtr Create(string signature, JniArgumentValue* args)
        {
            var kinds = Kinds(signature);
            var c = JniPeerType.Type.GetConstructors().First(x => x.GetParameters().Length == kinds.Count);
            return JNIEnv.Add(JNIEnv.Call(c, null, Args(c, kinds, args)));
        }

        static unsafe object[] Args(MethodBase m, List<char> kinds, JniArgumentValue* args)
        {
            var ps = m.GetParameters();
            var values = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                var a = args[i];
                var v = kinds[i] == 'L' ? JNIEnv.Get(new IntPtr(a.V)) : kinds[i] == 'Z' ? a.V != 0 : (object)a.V;
                values[i] = v == null || ps[i].ParameterType.IsInstanceOfType(v) ? v : Convert.ChangeType(v, ps[i].ParameterType);
            }
            return values;
        }

        static List<char> Kinds(string signature)
        {
            var kinds = new List<char>();
            for (int i = 1; signature[i] != ')'; i++)
            {
                char c = signature[i];
                while (signature[i] == '[')
                    i++;
                if (signature[i] == 'L')
                    i = signature.IndexOf(';', i);
                kinds.Add(c == '[' || c == 'L' ? 'L' : c);
            }
            return kinds;
        }
    }

    public sealed class XAPeerMembers : JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
    }

    public sealed unsafe class JniInstanceMethods
    {
        readonly JniPeerMembers members;
        internal JniInstanceMethods(JniPeerMembers m) { members = m; }
        public JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters) { return new JniObjectReference(members.Create(constructorSignature, parameters)); }
        /// <summary>
        /// Empty in this stub because StartCreateInstance has already run the constructor, whereas
        /// Java.Interop calls the Java constructor here.
        /// </summary>
        public void FinishCreateInstance(string constructorSignature, Java.Lang.Object self, JniArgumentValue* parameters) { }
        public long InvokeVirtualInt64Method(string encodedMember, Java.Lang.Object self, JniArgumentValue* parameters) { return Convert.ToInt64(members.Call(encodedMember, self, parameters)); }
        public JniObjectReference InvokeVirtualObjectMethod(string encodedMember, Java.Lang.Object self, JniArgumentValue* parameters) { return new JniObjectReference(JNIEnv.Add(members.Call(encodedMember, self, parameters))); }
    }

    public sealed unsafe class JniStaticMethods
    {
        readonly JniPeerMembers members;
        internal JniStaticMethods(JniPeerMembers m) { members = m; }
        public long InvokeInt64Method(string encodedMember, JniArgumentValue* parameters) { return Convert.ToInt64(members.Call(encodedMember, null, parameters)); }
        public bool InvokeBooleanMethod(string encodedMember, JniArgumentValue* parameters) { return (bool)members.Call(encodedMember, null, parameters); }
        public void InvokeVoidMethod(string encodedMember, JniArgumentValue* parameters) { members.Call(encodedMember, null, parameters); }
        public JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* parameters) { return new JniObjectReference(JNIEnv.Add(members.Call(encodedMember, null, parameters))); }
    }

    public static class TypeManager
    {
        /// <summary>
        /// Does nothing in this stub, whereas Xamarin records the packages and lookups used to map
        /// Java types to managed ones.
        /// </summary>
        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups) { }

        public static string LookupTypeMapping(string[] mappings, string javaType)
        {
            return mappings.Where(m => m.StartsWith(javaType + ":")).Select(m => m.Substring(javaType.Length + 1)).FirstOrDefault();
        }
    }
}
