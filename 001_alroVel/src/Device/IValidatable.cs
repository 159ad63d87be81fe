/*
 * Lets an object report whether its current state is valid.
 */
namespace alroVel
{
    public interface IValidatable
    {
        bool IsValid { get; }
    }
}
