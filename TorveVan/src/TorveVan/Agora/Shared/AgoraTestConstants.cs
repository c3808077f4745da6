using AgoraIO.Media;

namespace TorveVan.Agora.Shared
{
    /// <summary>
    /// Use this class to place values such as your Agora API key.
    /// </summary>
    public static class AgoraTestConstants
    {
        /// <summary>
        /// The app ID read by Token. The setter replaces the placeholder default, which has to
        /// happen before Token is used.
        /// </summary>
        public static string AgoraAPI
        {
            get { return agoraAPI; }
            set{agoraAPI = value;}
        }

        //token 认证
        public static string Token
        {
            get
            {
                var builder = new RtcTokenBuilder();
                builder.buildTokenWithUid(agoraAPI, "", "", 0, RtcTokenBuilder.Role.RolePublisher, 0);
                return null;
            }
        }

        static string agoraAPI = "YOUR_AGORA_APP_ID";
        public const string ShareString = "Hey check out Xamarin Agora sample app at: http://samples.example/videosample";


    }
}
