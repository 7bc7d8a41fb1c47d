// Stand-in for the AAds ads plug-in (KInvite, ChartBoost, Tapjoy): no ad network here; logs Tapjoy actions; no offer wall to show.
using UnityEngine;

public static class AAds
{
    public static void Init(object gameObject)
    {
        Debug.Log("AAds: initialized (stand-in, no ads)");
    }

    public static class KInvite
    {
        public static void Init()
        {
            Debug.Log("KInvite: initialized (stand-in)");
        }
    }

    public static class ChartBoost
    {
        public static void Init()
        {
            Debug.Log("ChartBoost: initialized (stand-in, no ads)");
        }
    }

    public static class Tapjoy
    {
        public static void ActionComplete(string actionId)
        {
            if (string.IsNullOrEmpty(actionId))
            {
                Debug.Log("Tapjoy: no action id");
                return;
            }
            Debug.Log("Tapjoy: action complete " + actionId);
        }

        public static void ShowOffers()
        {
            Debug.Log("Tapjoy: no offer wall here");
        }
    }
}
