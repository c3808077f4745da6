/*
 * Exposes the static methods of the Java class PririTroJNI to managed code, plus a constructor for
 * instances of it. Each static wrapper follows the same path. Managed strings and byte arrays are
 * copied into JNI local references and packed into a stack-allocated argument array. The Java
 * method is looked up by name and signature through the shared _members table, and its result is
 * converted back. The local references are then deleted in a finally block. Byte arrays are also
 * copied back into the caller's array after the call, so changes the Java side makes to them show
 * up in managed code.
 */
using System;
using System.Text;
using Android.Runtime;
using Java.Interop;

namespace Com.Synovel.Mobile.Priritro.Jni {
	/// <summary>
	/// DoNotGenerateAcw means no Java class is built for this type, so the Java class PririTroJNI
	/// must already ship with the app.
	/// </summary>
	[global::Android.Runtime.Register ("com/synovel/mobile/priritro/jni/PririTroJNI", DoNotGenerateAcw=true)]
	public class PririTroJNI : global::Java.Lang.Object
		{
			/// <summary>
			/// Handle of the Java class resolved by _members, for code in this assembly that needs
			/// the class reference itself rather than a method wrapper.
			/// </summary>
			internal static IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Gives the base Java.Lang.Object this class's member table, so calls made through the
			/// base resolve against PririTroJNI.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// ThresholdClass and ThresholdType mark the Java class and managed type this binding
			/// covers; the base class compares them with an instance's runtime type to tell a plain
			/// PririTroJNI from a managed subclass.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Wraps an existing Java object instead of creating one; transfer tells the base
			/// whether this wrapper takes over javaReference or leaves it with the caller.
			/// </summary>
			protected PririTroJNI (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			[global::Android.Runtime.Register (".ctor", "()V", "")]
			public unsafe PririTroJNI () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				const string __id = "()V";
				// A non-zero handle means a Java object is already bound to this wrapper, so no
				// second one is created.
				if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
					return;
				try {
					// Passing the runtime type lets a managed subclass create an instance of its
					// own Java class instead of PririTroJNI.
					var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
					// TransferLocalRef lets the wrapper take over the local reference from
					// StartCreateInstance and keep its own lasting one; binding the handle before
					// FinishCreateInstance lets the runtime find this wrapper while construction
					// completes.
					SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
					_members.InstanceMethods.FinishCreateInstance (__id, this, null);
				} finally {
				}
			}
			
			/// <summary>
			/// One table for the class, built when the type is first used; it resolves the Java
			/// class by its JNI name and caches method IDs by the "name.signature" keys below. A
			/// key whose signature does not match the Java method exactly fails when it is called,
			/// not before.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/synovel/mobile/priritro/jni/PririTroJNI", typeof (PririTroJNI));
			
			[global::Android.Runtime.Register ("ChangePWD", "(Ljava/lang/String;Ljava/lang/String;)J", "")]
			public unsafe static long ChangePWD (string? oldpwd, string? newpwd)
			{
				// NewString copies each managed string into a new Java string and returns a local
				// reference; a null argument reaches Java as null.
				IntPtr native_oldpwd = JNIEnv.NewString (oldpwd);
				IntPtr native_newpwd = JNIEnv.NewString (newpwd);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [2];
					__args [0] = new JniArgumentValue (native_oldpwd);
					__args [1] = new JniArgumentValue (native_newpwd);
					// The key is the Java method name, a dot, then its JNI signature; the trailing
					// J means a Java long, returned as a 64-bit value with no conversion.
					var __rm = _members.StaticMethods.InvokeInt64Method ("ChangePWD.(Ljava/lang/String;Ljava/lang/String;)J", __args);
					return __rm;
				} finally {
					// Freed even when the call throws; otherwise each call would leave entries in
					// the thread's limited local reference table until control returns to Java,
					// and repeated calls from a managed thread could exhaust it.
					JNIEnv.DeleteLocalRef (native_oldpwd);
					JNIEnv.DeleteLocalRef (native_newpwd);
				}
			}

			[global::Android.Runtime.Register ("Close", "()V", "")]
			public unsafe static void Close ()
			{
				try {
					// A null argument pointer is passed because the signature ()V takes no
					// parameters.
					_members.StaticMethods.InvokeVoidMethod ("Close.()V", null);
				} finally {
				}
			}

			[global::Android.Runtime.Register ("CreateSM2P10", "(Ljava/lang/String;Ljava/lang/String;)Ljava/lang/String;", "")]
			public unsafe static string? CreateSM2P10 (string? subject, string? pwd)
			{
				IntPtr native_subject = JNIEnv.NewString (subject);
				IntPtr native_pwd = JNIEnv.NewString (pwd);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [2];
					__args [0] = new JniArgumentValue (native_subject);
					__args [1] = new JniArgumentValue (native_pwd);
					var __rm = _members.StaticMethods.InvokeObjectMethod ("CreateSM2P10.(Ljava/lang/String;Ljava/lang/String;)Ljava/lang/String;", __args);
					// TransferLocalRef makes GetString release the returned local reference after
					// copying it into a managed string; a Java null result comes back as null.
					return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					JNIEnv.DeleteLocalRef (native_subject);
					JNIEnv.DeleteLocalRef (native_pwd);
				}
			}

			[global::Android.Runtime.Register ("DeleteErrorFile", "(Ljava/lang/String;)J", "")]
			public unsafe static long DeleteErrorFile (string? pwd)
			{
				IntPtr native_pwd = JNIEnv.NewString (pwd);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_pwd);
					var __rm = _members.StaticMethods.InvokeInt64Method ("DeleteErrorFile.(Ljava/lang/String;)J", __args);
					return __rm;
				} finally {
					JNIEnv.DeleteLocalRef (native_pwd);
				}
			}

			[global::Android.Runtime.Register ("GetCertInfo", "(Ljava/lang/String;)Ljava/lang/String;", "")]
			public unsafe static string? GetCertInfo (string? strCert)
			{
				IntPtr native_strCert = JNIEnv.NewString (strCert);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_strCert);
					var __rm = _members.StaticMethods.InvokeObjectMethod ("GetCertInfo.(Ljava/lang/String;)Ljava/lang/String;", __args);
					return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					JNIEnv.DeleteLocalRef (native_strCert);
				}
			}

			[global::Android.Runtime.Register ("GetCertList", "(Ljava/lang/String;)Ljava/lang/String;", "")]
			public unsafe static string? GetCertList (string? pwd)
			{
				IntPtr native_pwd = JNIEnv.NewString (pwd);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_pwd);
					var __rm = _members.StaticMethods.InvokeObjectMethod ("GetCertList.(Ljava/lang/String;)Ljava/lang/String;", __args);
					return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					JNIEnv.DeleteLocalRef (native_pwd);
				}
			}

			[global::Android.Runtime.Register ("ImportSM2Cert", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)J", "")]
			public unsafe static long ImportSM2Cert (string? containername, string? szp7b, string? pwd)
			{
				IntPtr native_containername = JNIEnv.NewString (containername);
				IntPtr native_szp7b = JNIEnv.NewString (szp7b);
				IntPtr native_pwd = JNIEnv.NewString (pwd);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [3];
					// Arguments must follow the order of the parameter types in the signature;
					// since all three are strings, swapping these lines would still compile but
					// hand Java containername, szp7b and pwd in the wrong slots.
					__args [0] = new JniArgumentValue (native_containername);
					__args [1] = new JniArgumentValue (native_szp7b);
					__args [2] = new JniArgumentValue (native_pwd);
					var __rm = _members.StaticMethods.InvokeInt64Method ("ImportSM2Cert.(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)J", __args);
					return __rm;
				} finally {
					JNIEnv.DeleteLocalRef (native_containername);
					JNIEnv.DeleteLocalRef (native_szp7b);
					JNIEnv.DeleteLocalRef (native_pwd);
				}
			}

			[global::Android.Runtime.Register ("Init", "(Ljava/lang/String;Ljava/lang/String;)J", "")]
			public unsafe static long Init (string? path, string? imei)
			{
				IntPtr native_path = JNIEnv.NewString (path);
				IntPtr native_imei = JNIEnv.NewString (imei);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [2];
					__args [0] = new JniArgumentValue (native_path);
					__args [1] = new JniArgumentValue (native_imei);
					var __rm = _members.StaticMethods.InvokeInt64Method ("Init.(Ljava/lang/String;Ljava/lang/String;)J", __args);
					return __rm;
				} finally {
					JNIEnv.DeleteLocalRef (native_path);
					JNIEnv.DeleteLocalRef (native_imei);
				}
			}

			[global::Android.Runtime.Register ("SM2SignP1", "(Ljava/lang/String;Ljava/lang/String;[B)Ljava/lang/String;", "")]
			public unsafe static string? SM2SignP1 (string? containername, string? pwd, byte[]? src)
			{
				IntPtr native_containername = JNIEnv.NewString (containername);
				IntPtr native_pwd = JNIEnv.NewString (pwd);
				// NewArray copies src into a new Java byte array, passed as the [B argument.
				IntPtr native_src = JNIEnv.NewArray (src);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [3];
					__args [0] = new JniArgumentValue (native_containername);
					__args [1] = new JniArgumentValue (native_pwd);
					__args [2] = new JniArgumentValue (native_src);
					var __rm = _members.StaticMethods.InvokeObjectMethod ("SM2SignP1.(Ljava/lang/String;Ljava/lang/String;[B)Ljava/lang/String;", __args);
					return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					JNIEnv.DeleteLocalRef (native_containername);
					JNIEnv.DeleteLocalRef (native_pwd);
					// The Java array's contents are copied back over src, so bytes the Java method
					// changed in place appear in the caller's array, and only then is the Java
					// array released; nothing is copied or released when src is null.
					if (src != null) {
						JNIEnv.CopyArray (native_src, src);
						JNIEnv.DeleteLocalRef (native_src);
					}
				}
			}

			[global::Android.Runtime.Register ("SM2SignP7", "(Ljava/lang/String;Ljava/lang/String;[BZ)Ljava/lang/String;", "")]
			public unsafe static string? SM2SignP7 (string? containername, string? pwd, byte[]? src, bool isDETACHED)
			{
				IntPtr native_containername = JNIEnv.NewString (containername);
				IntPtr native_pwd = JNIEnv.NewString (pwd);
				IntPtr native_src = JNIEnv.NewArray (src);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [4];
					__args [0] = new JniArgumentValue (native_containername);
					__args [1] = new JniArgumentValue (native_pwd);
					__args [2] = new JniArgumentValue (native_src);
					// isDETACHED is passed as a Java boolean, matching the Z before the closing
					// parenthesis of the signature.
					__args [3] = new JniArgumentValue (isDETACHED);
					var __rm = _members.StaticMethods.InvokeObjectMethod ("SM2SignP7.(Ljava/lang/String;Ljava/lang/String;[BZ)Ljava/lang/String;", __args);
					return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					JNIEnv.DeleteLocalRef (native_containername);
					JNIEnv.DeleteLocalRef (native_pwd);
					if (src != null) {
						JNIEnv.CopyArray (native_src, src);
						JNIEnv.DeleteLocalRef (native_src);
					}
				}
			}

			[global::Android.Runtime.Register ("SM2VerifyP1", "(Ljava/lang/String;Ljava/lang/String;[B)Z", "")]
			public unsafe static bool SM2VerifyP1 (string? cert, string? sign, byte[]? src)
			{
				IntPtr native_cert = JNIEnv.NewString (cert);
				IntPtr native_sign = JNIEnv.NewString (sign);
				IntPtr native_src = JNIEnv.NewArray (src);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [3];
					__args [0] = new JniArgumentValue (native_cert);
					__args [1] = new JniArgumentValue (native_sign);
					__args [2] = new JniArgumentValue (native_src);
					// The Z return is read as a Java boolean and comes back as a C# bool.
					var __rm = _members.StaticMethods.InvokeBooleanMethod ("SM2VerifyP1.(Ljava/lang/String;Ljava/lang/String;[B)Z", __args);
					return __rm;
				} finally {
					JNIEnv.DeleteLocalRef (native_cert);
					JNIEnv.DeleteLocalRef (native_sign);
					if (src != null) {
						JNIEnv.CopyArray (native_src, src);
						JNIEnv.DeleteLocalRef (native_src);
					}
				}
			}

			[global::Android.Runtime.Register ("SM2VerifyP7", "(Ljava/lang/String;[B)Z", "")]
			public unsafe static bool SM2VerifyP7 (string? sign, byte[]? src)
			{
				IntPtr native_sign = JNIEnv.NewString (sign);
				IntPtr native_src = JNIEnv.NewArray (src);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [2];
					__args [0] = new JniArgumentValue (native_sign);
					__args [1] = new JniArgumentValue (native_src);
					var __rm = _members.StaticMethods.InvokeBooleanMethod ("SM2VerifyP7.(Ljava/lang/String;[B)Z", __args);
					return __rm;
				} finally {
					JNIEnv.DeleteLocalRef (native_sign);
					if (src != null) {
						JNIEnv.CopyArray (native_src, src);
						JNIEnv.DeleteLocalRef (native_src);
					}
				}
			}
	}
}
