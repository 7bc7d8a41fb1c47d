using Zenmetor.Localization;

public static class CommonGUI
{
    public static void OnFreeGoldTapped()
    {
        if (!Utils.IsNetworkReachable())
        {
            GUIUtils.CreateNoNetworkPopup();
            return;
        }
        PopupsManager.CreateOKPopupWindow(Strings.GetString("FREE CREDITS"), Strings.GetString("NO OFFERS AVAILABLE. PLEASE, TRY AGAIN LATER."), null, false);
    }
}
