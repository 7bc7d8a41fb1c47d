// Stand-in for Zenmetor.Social: the social networks the game can connect to (none is reachable here).
namespace Zenmetor.Social
{
    public enum SocialNetwork
    {
        Facebook,
        GooglePlayGames,
        AmazonGameCircle
    }
}
