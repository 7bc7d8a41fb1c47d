// Stand-in for the PlayHaven SDK's requests (content placements and purchase tracking): no PlayHaven server here; records each request it is given and logs it.
using System.Collections.Generic;
using UnityEngine;

namespace PlayHaven
{
    public static class PlayHavenManager
    {
        public static readonly List<string> Requests = new List<string>();

        public static void SendRequest(string request)
        {
            Requests.Add(request);
            Debug.Log("PlayHaven: " + request);
        }
    }
}
