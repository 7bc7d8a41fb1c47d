/// <summary>
/// Opens the offers through AAds.Tapjoy when tapped, or shows the no-network popup when offline.
/// </summary>
public static class CommonGUI
{
    public static void OnFreeGoldTapped()
    {
        if (!Utils.IsNetworkReachable())
        {
            GUIUtils.CreateNoNetworkPopup();
            return;
        }
        AAds.Tapjoy.ShowOffers();
    }
}
