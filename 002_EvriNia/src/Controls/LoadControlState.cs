/*
 * Three comparison states. Equal is zero, so it is the default.
 */
namespace EvriNia.Controls
{
    public enum LoadControlState
    {
        Equal, Bigger, Lesser
    }
}
