// Stand-in for Zenmetor.DynamicContentPipeline.ForcedUpdate: the version state and store URL the content server would give (settings CK2_FORCED_UPDATE, CK2_UPDATE_URL).
using System;

namespace Zenmetor.DynamicContentPipeline
{
    public static class ForcedUpdate
    {
        private const string DefaultUpdateUrl = "http://store.example/contractkiller2";

        private static ForcedUpdateState? _state;
        private static string _updateUrl;

        public static ForcedUpdateState State
        {
            get
            {
                if (_state == null)
                {
                    _state = ParseState(Environment.GetEnvironmentVariable("CK2_FORCED_UPDATE"));
                }
                return _state.Value;
            }
            set { _state = value; }
        }

        public static string UpdateUrl
        {
            get
            {
                if (_updateUrl == null)
                {
                    string fromEnvironment = Environment.GetEnvironmentVariable("CK2_UPDATE_URL");
                    _updateUrl = string.IsNullOrEmpty(fromEnvironment) ? DefaultUpdateUrl : fromEnvironment;
                }
                return _updateUrl;
            }
            set { _updateUrl = value; }
        }

        public static string GetUpdateURL()
        {
            return UpdateUrl;
        }

        private static ForcedUpdateState ParseState(string value)
        {
            if (string.Equals(value, "obsolete", StringComparison.OrdinalIgnoreCase))
            {
                return ForcedUpdateState.Obsolete;
            }
            if (string.Equals(value, "deprecated", StringComparison.OrdinalIgnoreCase))
            {
                return ForcedUpdateState.Deprecated;
            }
            return ForcedUpdateState.None;
        }
    }
}
