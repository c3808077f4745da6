// Stand-in for the Agora RTC SDK (DT.Xamarin.Agora) and its token builder (AgoraIO.Media): joins print, the line quality is reported.
using System;
using System.Security.Cryptography;
using System.Text;
using Android.Content;
using Android.Host;

namespace DT.Xamarin.Agora
{
    /// <summary>
    /// Nothing connects: each join posts one last-mile quality report.
    /// </summary>
    public abstract class IRtcEngineEventHandler
    {
        public virtual void OnLastmileQuality(int quality) { }
    }

    public class RtcEngine
    {
        string appId, channel;
        IRtcEngineEventHandler handler;

        public static RtcEngine Create(Context context, string appId, IRtcEngineEventHandler handler) => new RtcEngine { appId = appId, handler = handler };

        public int JoinChannel(string token, string channelName, string optionalInfo, int optionalUid)
        {
            channel = channelName;
            Device.Print($"[agora] join {channelName} app={appId} uid={optionalUid} token={token}");
            Device.Post(() => handler.OnLastmileQuality(1));
            return 0;
        }

        public int LeaveChannel()
        {
            Device.Print("[agora] leave " + channel);
            return 0;
        }

        public static void Destroy() { }
    }
}

namespace AgoraIO.Media
{
    public class RtcTokenBuilder
    {
        public enum Role { RolePublisher = 1 }

        /// <summary>
        /// Not Agora's real token format: an HMAC-SHA256 of pipe-joined fields behind a fixed
        /// prefix.
        /// </summary>
        public string buildTokenWithUid(string appId, string appCertificate, string channelName, uint uid, Role role, uint privilegeTs)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(appCertificate)))
                return "006" + appId + Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes($"{appId}|{channelName}|{uid}|{(int)role}|{privilegeTs}")));
        }
    }
}
