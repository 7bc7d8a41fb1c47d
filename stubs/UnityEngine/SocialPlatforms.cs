// Stand-in for UnityEngine.SocialPlatforms: the user-profile interface and leaderboard scope used by the social SDK stand-ins.
namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public enum UserScope
    {
        Global,
        FriendsOnly
    }
}
