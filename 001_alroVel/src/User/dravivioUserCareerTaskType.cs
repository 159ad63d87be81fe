/*
 * Lists kinds of career task; numbering starts at 1, so zero matches no member.
 */
namespace alroVel.User
{
    public enum dravivioUserCareerTaskType
    {
        FTP_Test = 1,
        Route = 2,
        Workout = 3,
        Challenge = 4,
        Onlinerace = 5,
        Ascended = 6,
        Points = 7,
        MultiOnlinerace = 8,
        MultiChallenge = 9
    }
}
