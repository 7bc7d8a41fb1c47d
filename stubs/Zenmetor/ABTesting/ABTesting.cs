// Stand-in for Zenmetor.ABTesting.ABTesting: the parameters the A/B-tested content is chosen by.
using System.Collections.Generic;

namespace Zenmetor.ABTesting
{
    public static class ABTesting
    {
        public static readonly ParameterSet parameters = new ParameterSet();

        public class ParameterSet
        {
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

            public void Set(string key, string value)
            {
                _values[key] = value;
            }
        }
    }
}
