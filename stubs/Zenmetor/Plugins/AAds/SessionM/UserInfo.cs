// Stand-in for Zenmetor.Plugins.AAds.SessionM.UserInfo: the SessionM state of the player.
namespace Zenmetor.Plugins.AAds.SessionM
{
    public class UserInfo
    {
        private readonly bool _isOptedOut;
        private readonly int _unclaimedAchievementCount;

        public UserInfo(bool isOptedOut, int unclaimedAchievementCount)
        {
            _isOptedOut = isOptedOut;
            _unclaimedAchievementCount = unclaimedAchievementCount;
        }

        public bool IsOptedOut
        {
            get { return _isOptedOut; }
        }

        public int UnclaimedAchievementCount
        {
            get { return _unclaimedAchievementCount; }
        }
    }
}
