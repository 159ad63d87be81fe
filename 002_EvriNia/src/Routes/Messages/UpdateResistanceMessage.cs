/*
 * Immutable message carrying a new resistance value, fixed at construction.
 */
namespace EvriNia.Routes.Messages
{
    public class UpdateResistanceMessage
    {
        public float Resistance { get; private set; }

        public UpdateResistanceMessage(float resistance)
        {
            Resistance = resistance;
        }
    }
}
