/*
 * Fingerprint authentication callback that drives the dialog it was given: a successful match
 * closes that dialog, a failed match turns its status text into a red retry prompt, and errors are
 * only logged. UI changes are posted through the dialog's owner activity rather than made directly
 * in the callback.
 */
using Android.Content;
using Android.OS;
using Android.Hardware.Fingerprints;
using Android.App;
using Android.Widget;
using com.torvevan.inkstone;

namespace Torvevan
{
    public class AuthCallBack : FingerprintManager.AuthenticationCallback
    {
        /// <summary>
        /// Both the success and the failure handler use this through its owner activity, so it must
        /// be set before authentication results arrive.
        /// </summary>
        public AlertDialog faDialog = null;

        public AuthCallBack()
        {

        }

        public AuthCallBack(AlertDialog dialog)
        {
            faDialog = dialog;
        }

        public override void OnAuthenticationSucceeded(FingerprintManager.AuthenticationResult result)
        {

            //成功需要做的事，如登录、关闭窗口
            com.torvevan.inkstone.Logs.Log("===========================================");
            com.torvevan.inkstone.Logs.Log("Sucess:" + result.ToString());
            base.OnAuthenticationSucceeded(result);
            faDialog.OwnerActivity.RunOnUiThread(() =>
            {
                faDialog.Hide();
                faDialog.Cancel();
            });

        }

        public override void OnAuthenticationError([Android.Runtime.GeneratedEnum] FingerprintState errorCode, Java.Lang.ICharSequence errString)
        {
            //出错后记录错误信息
            com.torvevan.inkstone.Logs.Log("===========================================");
            // An error ends the authentication session, but nothing here closes the dialog, so it
            // stays open.
            com.torvevan.inkstone.Logs.Log("Error:" + errString.ToString() +" | " +errorCode.ToString());
            base.OnAuthenticationError(errorCode, errString);
        }

        public override void OnAuthenticationFailed()
        {
            //识别失败做的事，提示识别失败
            faDialog.OwnerActivity.RunOnUiThread(() => {
                // A failed match is not final because scanning continues, so only the status text
                // changes and the dialog stays open.
                var tv = (TextView)faDialog.FindViewById(Resource.Id.fingerprint_status);
                tv.Text = "指纹未识别，请重试!";
                tv.SetTextColor(Android.Graphics.Color.Red);
            });
                

            base.OnAuthenticationFailed();
        }


    }
}
