/*
 * Outcome of a download. Completed is zero, so it is the default value.
 */
namespace EvriNia.Routes.Messages
{
    public enum DownloadResult
    {
        Completed, Failed, Canceled
    }
}
