/*
 * Tells checks run at startup apart from explicitly requested ones.
 */
namespace EvriNia.Updater
{
    
    public enum UpdateMode
    {
        StartupCheck,ExplicitCheck
       
    }
}
