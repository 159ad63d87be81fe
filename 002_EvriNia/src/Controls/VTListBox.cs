using System.Windows.Controls;

namespace EvriNia.Controls
{
    /// <summary>
    /// The program's list box.
    /// </summary>
    public class VTListBox : ListBox
    {
    }
}
