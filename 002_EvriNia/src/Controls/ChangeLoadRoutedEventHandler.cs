/*
 * Delegate signature for handlers that receive a sender and ChangeLoadRoutedEventArgs.
 */
namespace EvriNia.Controls
{
    public delegate void ChangeLoadRoutedEventHandler(object sender, ChangeLoadRoutedEventArgs e);
}
