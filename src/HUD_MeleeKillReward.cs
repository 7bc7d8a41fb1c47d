/*
 * Shows a timed HUD popup for a melee-kill reward. Awake must run first: it resolves the two
 * labels and builds the type-to-icon map that Init reads. Init picks a random reward type, writes
 * the soft-currency and item counts, hides unrelated icons and grants the reward through the
 * melee-kill manager. Update counts the display time down and deactivates the whole object at
 * zero. During a tutorial flagged for a special melee kill, a fixed reward is shown and credited
 * instead.
 */
using Zenmetor.Localization;
using System.Collections.Generic;
using UnityEngine;

public class HUD_MeleeKillReward : MonoBehaviour {
    private SpriteText _softValue;
    private SpriteText _itemValue;
    private float _time;
    private bool _isActive;
    /// <summary>
    /// Init and InitForTutorial index the built map by SoftCurrency, Nothing and DK516, so those
    /// entries must stay here.
    /// </summary>
    private Dictionary<MeleeKillRewardManager.Type, string> _iconNames =
        new Dictionary<MeleeKillRewardManager.Type, string> {
            {MeleeKillRewardManager.Type.SoftCurrency, "IconSC"},
            {MeleeKillRewardManager.Type.MedKit, "IconMedkit"},
            {MeleeKillRewardManager.Type.Reactix, "IconReactix"},
            {MeleeKillRewardManager.Type.FlashBang, "IconFlashBang"},
            {MeleeKillRewardManager.Type.FragGrenade, "IconFragGrenade"},
            {MeleeKillRewardManager.Type.ThrowingKnife, "IconKnives"},
            {MeleeKillRewardManager.Type.Nothing, "IconNothing"},
            {MeleeKillRewardManager.Type.DK516, "DK516"},
    };
    private Dictionary<MeleeKillRewardManager.Type, GameObject> _icons = new Dictionary<MeleeKillRewardManager.Type, GameObject>();

    private void Awake() {
        _softValue = Utils.FindComponent<SpriteText>(transform, "SCValue");
        _itemValue = Utils.FindComponent<SpriteText>(transform, "ItemValue");
        foreach (KeyValuePair<MeleeKillRewardManager.Type, string> p in _iconNames) {
            string name = p.Value;
            GameObject go = Utils.FindObject(gameObject, name);
            _icons[p.Key] = go;
        }
    }

    private void Update() {
        if (!_isActive) {
            return;
        }

        // Dividing by timeScale counts real seconds: at timeScale 0.5, a 0.02 s delta subtracts
        // 0.04 s. The guard skips the countdown while timeScale is 0 and avoids dividing by zero.
        if (0.0f < Time.timeScale) {
            _time -= Time.deltaTime / Time.timeScale;
        }

        // Clearing _isActive stops Update early on later frames, so only another Init call
        // restarts the countdown.
        if(_time < 0.0f) {
            _time = 0.0f;
            _isActive = false;
            gameObject.SetActiveRecursively(false);
        }
    }

    public void Init() {
        _isActive = true;
        _time = Singleton.CommonConfig.InGameMessageTimeSec;

        // The flag is cleared before use, so only one kill gets the scripted reward.
        if (Singleton.Tutorial.InProgress && Singleton.Tutorial.SpecialMeleeKill) {
            Singleton.Tutorial.SpecialMeleeKill = false;
            InitForTutorial();
            return;
        }

        MeleeKillRewardManager.Type rewardType = Singleton.MeleeKill.GetRandomRewardType();
        int scCount = Singleton.MeleeKill.GetRewardItemCount(MeleeKillRewardManager.Type.SoftCurrency);
        int itemCount = Singleton.MeleeKill.GetRewardItemCount(rewardType);
        _softValue.Text = string.Format("+{0}", scCount);
        _itemValue.Text = string.Format("+{0}", itemCount);

        // The loop below skips the chosen type, so this is the only place the Nothing icon is
        // hidden.
        if (rewardType == MeleeKillRewardManager.Type.Nothing) {
            _itemValue.Text = string.Empty;
            _icons[rewardType].SetActiveRecursively(false);

        }

        foreach (var p in _icons) {
            if (p.Key != rewardType && p.Key != MeleeKillRewardManager.Type.SoftCurrency) {
                p.Value.SetActiveRecursively(false);
            }
        }

        // Passes the scCount read above, so the amount granted matches the amount shown.
        Singleton.MeleeKill.ImplementReward(rewardType, scCount);
    }

    private void InitForTutorial() {
        // Fixed amount, credited below under the Tutorial source; the item label shows a localized
        // name instead of a count.
        int scCount = 250;
        _softValue.Text = string.Format("+{0}", scCount);
        _itemValue.Text = string.Format("+{0}", Strings.GetString("DK-516 CARBINE"));

        foreach (var p in _icons) {
            p.Value.SetActiveRecursively(false);
        }
        _icons[MeleeKillRewardManager.Type.SoftCurrency].SetActiveRecursively(true);
        _icons[MeleeKillRewardManager.Type.DK516].SetActiveRecursively(true);

        Singleton.Player.AddSoftCurrency(scCount, Player.CurrencySource.Tutorial, "Tutorial MeleeKill Reward", "CREDIT_SC", null);
    }
}
