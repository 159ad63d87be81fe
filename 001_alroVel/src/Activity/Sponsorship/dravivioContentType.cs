/*
 * Kinds of sponsorship content an item can carry: an image or a video.
 */
namespace alroVel.Activity.Sponsorship
{
	public enum dravivioContentType
	{
		Image,
		Video
	}
}
