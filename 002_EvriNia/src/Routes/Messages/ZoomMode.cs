/*
 * Holds two enums: zoom direction, and User versus UserAndPartner zoom scope.
 */
namespace EvriNia.Routes.Messages
{
    public enum ZoomType
    {
        zoomin,
        zoomout
    }

    public enum ZoomMode
    {
        User,
        UserAndPartner
    }
}
