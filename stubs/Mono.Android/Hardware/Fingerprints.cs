// Stand-in for Android's FingerprintManager: a finger on the sensor (`!finger ok|no`) answers the pending Authenticate.
using Android.Host;
using Android.OS;

namespace Android.Hardware.Fingerprints
{
    public enum FingerprintState { }
    public enum FingerprintAuthenticationFlags { }
    public class FingerprintManager : Java.Lang.Object
    {
        static AuthenticationCallback pending;
        static CancellationSignal signal;

        internal static void Reset() { pending = null; signal = null; }
        /// <summary>
        /// The crypto object, flags and handler are ignored in this stub, and the result carries no
        /// crypto object, whereas Android hands the CryptoObject back through AuthenticationResult.
        /// </summary>
        public void Authenticate(CryptoObject crypto, CancellationSignal cancel, FingerprintAuthenticationFlags flags, AuthenticationCallback callback, Handler handler)
        {
            pending = callback;
            signal = cancel;
        }
        // A match ends the authentication; a miss leaves it waiting for another finger; a cancelled one hears nothing.
        public static void DeviceFinger(bool ok)
        {
            Device.Post(() =>
            {
                var cb = pending;
                if (cb == null || signal != null && signal.IsCanceled)
                {
                    pending = null;
                    return;
                }
                if (!ok)
                {
                    cb.OnAuthenticationFailed();
                    return;
                }
                pending = null;
                cb.OnAuthenticationSucceeded(new AuthenticationResult());
            });
        }

        public class CryptoObject : Java.Lang.Object { }
        public class AuthenticationResult : Java.Lang.Object { }
        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationSucceeded(AuthenticationResult result) { }
            public virtual void OnAuthenticationFailed() { }
            public virtual void OnAuthenticationError(FingerprintState errorCode, Java.Lang.ICharSequence errString) { }
        }
    }
}
