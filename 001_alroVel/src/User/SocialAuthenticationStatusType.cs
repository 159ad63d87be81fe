/*
 * Lists stages of social authentication and sign-up; None is zero and so the default value.
 */
namespace alroVel.User
{
    public enum SocialAuthenticationStatusType
    {
        None                   = 0,
        Initialization         = 1,
        WebAuthentication      = 2,
        Authentication         = 3,
        SignUpUpdate           = 4,
        SignUpActivation       = 5
    }
}
