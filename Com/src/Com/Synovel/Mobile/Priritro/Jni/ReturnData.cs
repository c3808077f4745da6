/*
 * Wraps the Java class ReturnData, whose getters expose an error code, an error description and
 * three byte-array results. Each managed getter calls the matching Java method through the shared
 * _members table and copies the result into a managed value. Each getter also has a static
 * callback and a lazily created delegate, named in its Register attribute, through which Java can
 * reach a managed override. The callback finds the managed wrapper for the Java object, calls the
 * virtual member, and converts the result into a new Java value.
 */
using System;
using System.Text;
using Android.Runtime;
using Java.Interop;

namespace Com.Synovel.Mobile.Priritro.Jni {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.synovel.mobile.priritro.jni']/class[@name='ReturnData']"
	[global::Android.Runtime.Register ("com/synovel/mobile/priritro/jni/ReturnData", DoNotGenerateAcw=true)]
	public class ReturnData : global::Java.Lang.Object
	{
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		protected ReturnData (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe ReturnData () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			const string __id = "()V";
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;
			try {
				var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance (__id, this, null);
			} finally {
			}
		}

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/synovel/mobile/priritro/jni/ReturnData", typeof (ReturnData));

		/// <summary>
		/// Callback delegate, created on the first request from GetGetErrorCodeHandler and reused
		/// for later requests.
		/// </summary>
		static Delegate? cb_getErrorCode;

		static Delegate GetGetErrorCodeHandler ()
		{
			// CreateDelegate wraps n_GetErrorCode in a delegate the runtime can register as the
			// native implementation of getErrorCode.
			if (cb_getErrorCode == null)
				cb_getErrorCode = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, long>) n_GetErrorCode);
			return cb_getErrorCode;
		}

		static long n_GetErrorCode (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer because native__this stays owned by the Java caller; ErrorCode is read
			// virtually, so a managed override runs instead of a call back into Java.
			var __this = global::Java.Lang.Object.GetObject<Com.Synovel.Mobile.Priritro.Jni.ReturnData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.ErrorCode;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.synovel.mobile.priritro.jni']/class[@name='ReturnData']/method[@name='getErrorCode' and count(parameter)=0]"
		public virtual unsafe long ErrorCode {
			// The third argument names the handler method that supplies the callback delegate for
			// this getter.
			[global::Android.Runtime.Register ("getErrorCode", "()J", "GetGetErrorCodeHandler")]
			get {
				const string __id = "getErrorCode.()J";
				try {
					// The Java long result is returned unchanged.
					var __rm = _members.InstanceMethods.InvokeVirtualInt64Method (__id, this, null);
					return __rm;
				} finally {
				}
			}
		}

		static Delegate? cb_getErrorDescription;

		static Delegate GetGetErrorDescriptionHandler ()
		{
			if (cb_getErrorDescription == null)
				cb_getErrorDescription = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetErrorDescription);
			return cb_getErrorDescription;
		}

		static IntPtr n_GetErrorDescription (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Com.Synovel.Mobile.Priritro.Jni.ReturnData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// NewString gives Java a new local reference to a copy of the managed string; a null
			// description reaches Java as null.
			return JNIEnv.NewString (__this.ErrorDescription);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.synovel.mobile.priritro.jni']/class[@name='ReturnData']/method[@name='getErrorDescription' and count(parameter)=0]"
		public virtual unsafe string? ErrorDescription {
			[global::Android.Runtime.Register ("getErrorDescription", "()Ljava/lang/String;", "GetGetErrorDescriptionHandler")]
			get {
				const string __id = "getErrorDescription.()Ljava/lang/String;";
				try {
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					// TransferLocalRef releases the returned reference after copying it; a Java
					// null comes back as null.
					return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		static Delegate? cb_getResultData;

		static Delegate GetGetResultDataHandler ()
		{
			if (cb_getResultData == null)
				cb_getResultData = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetResultData);
			return cb_getResultData;
		}

		static IntPtr n_GetResultData (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Com.Synovel.Mobile.Priritro.Jni.ReturnData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// NewArray copies the managed bytes into a new Java byte array, returned to Java as a
			// local reference.
			return JNIEnv.NewArray (__this.GetResultData ());
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.synovel.mobile.priritro.jni']/class[@name='ReturnData']/method[@name='getResultData' and count(parameter)=0]"
		[global::Android.Runtime.Register ("getResultData", "()[B", "GetGetResultDataHandler")]
		public virtual unsafe byte[]? GetResultData ()
		{
			const string __id = "getResultData.()[B";
			try {
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				// GetArray copies the Java byte array into a new managed byte array and releases
				// the local reference. Each call returns a fresh copy, so writing to it does not
				// change the data held by the Java object, and a Java null gives null.
				return (byte[]?) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
			}
		}

		static Delegate? cb_getResultData1;

		static Delegate GetGetResultData1Handler ()
		{
			if (cb_getResultData1 == null)
				cb_getResultData1 = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetResultData1);
			return cb_getResultData1;
		}

		static IntPtr n_GetResultData1 (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Com.Synovel.Mobile.Priritro.Jni.ReturnData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewArray (__this.GetResultData1 ());
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.synovel.mobile.priritro.jni']/class[@name='ReturnData']/method[@name='getResultData1' and count(parameter)=0]"
		[global::Android.Runtime.Register ("getResultData1", "()[B", "GetGetResultData1Handler")]
		public virtual unsafe byte[]? GetResultData1 ()
		{
			const string __id = "getResultData1.()[B";
			try {
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				// Same copying as GetResultData; the three byte-array getters differ only in the
				// Java method they call.
				return (byte[]?) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
			}
		}

		static Delegate? cb_getResultData2;

		static Delegate GetGetResultData2Handler ()
		{
			if (cb_getResultData2 == null)
				cb_getResultData2 = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetResultData2);
			return cb_getResultData2;
		}

		static IntPtr n_GetResultData2 (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Com.Synovel.Mobile.Priritro.Jni.ReturnData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewArray (__this.GetResultData2 ());
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.synovel.mobile.priritro.jni']/class[@name='ReturnData']/method[@name='getResultData2' and count(parameter)=0]"
		[global::Android.Runtime.Register ("getResultData2", "()[B", "GetGetResultData2Handler")]
		public virtual unsafe byte[]? GetResultData2 ()
		{
			const string __id = "getResultData2.()[B";
			try {
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				// Again a fresh managed copy per call, from getResultData2.
				return (byte[]?) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
			}
		}
	}
}
