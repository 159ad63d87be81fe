/*
 * Generic delegate shapes for one value and for an old/new value change.
 */
namespace alroVel
{
    public delegate void GenericValueAction<T>(T value);

    public delegate void GenericValueChangedAction<T>(T oldValue, T newValue);
}
