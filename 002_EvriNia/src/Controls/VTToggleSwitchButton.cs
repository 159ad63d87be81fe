using System.Windows.Controls.Primitives;

namespace EvriNia.Controls
{
    /// <summary>
    /// A two-state switch (for example table or grid view); bound by name to a bool.
    /// </summary>
    public class VTToggleSwitchButton : ToggleButton
    {
    }
}
