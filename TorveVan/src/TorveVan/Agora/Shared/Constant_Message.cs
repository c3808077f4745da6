/*
 * Defines a connection quality scale from Unknown (0) to Down (6), and two encryption type names.
 */
namespace TorveVan.Agora.Shared
{
    public enum AgoraQuality
    {
        Unknown = 0,
        Excellent = 1,
        Good = 2,
        Poor = 3,
        Bad = 4,
        VeryBad = 5,
        Down = 6
    }

    public enum EncryptionType
    {
        xts128,
        xts256
    }
}
