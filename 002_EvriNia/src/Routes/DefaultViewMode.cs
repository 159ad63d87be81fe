/*
 * Three view choices. Details is zero and therefore the default.
 */
namespace EvriNia.Routes
{
    public enum DefaultViewMode
    {
        Details, Table, Map
    }
}
