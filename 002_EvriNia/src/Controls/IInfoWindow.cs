/*
 * Window contract that exposes content and a progress toggle, and closes with or without a result.
 */
namespace EvriNia.Controls
{
    public interface IInfoWindow
    {
        object MainContent { get; set; }
        bool ProgressVisible { get; set; }
        void Close();
        void CloseWithResult(object result);
    }
}
