/*
 * Holds the video-call room's name, title and remote logo in one static shared instance, calling
 * the base OnPropertyChanged after every assignment, even when the value is unchanged.
 */
namespace TorveVan.Agora.Shared.Helpers
{
    //视频通话的房间设置
    public class AgoraSettings : BasePropertyChanged
    {
        public static AgoraSettings Current { get; } = new AgoraSettings();

        string roomName, roomTitle, remoteLogo;
        public string RoomName { get { return roomName; } set { roomName = value; OnPropertyChanged(); } }
        public string RoomTitle { get { return roomTitle; } set { roomTitle = value; OnPropertyChanged(); } }
        public string RemoteLogo { get { return remoteLogo; } set { remoteLogo = value; OnPropertyChanged(); } }
    }
}
