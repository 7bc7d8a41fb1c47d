/*
 * Updates the medkit button every frame from the player's normalized health. At or below 0.2
 * health, a red icon pulses and the health icon is tinted red in step with it. Above that
 * threshold, the button is greyed out unless health is under 0.99 and medkits remain. Start must
 * find the child sprites before Update runs.
 */
using System;
using UnityEngine;

public class HUD_MedKitButton : MonoBehaviour {
    private const float FLICKER_FREQ = 1.5f;
    private const float HP_FLICKER_THRESHOLD = 0.2f;
    private Color INACTIVE_COLOR = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    private PackedSprite _iconSprite;
    private PackedSprite _iconRedSprite;
    private UIButton _button;
    private bool _active = true;
    private void Start() {
        Transform iconTransform = Utils.FindTransform(transform, "Icon");
        if (iconTransform != null) {
            _iconSprite = iconTransform.gameObject.GetComponent<PackedSprite>();
        }

        Transform iconRedTransform = Utils.FindTransform(transform, "IconRed");
        if (iconRedTransform != null) {
            _iconRedSprite = iconRedTransform.gameObject.GetComponent<PackedSprite>();
            _iconRedSprite.gameObject.active = false;
        }

        _button = GetComponent<UIButton>();
        flickerTimer = 0.0f;
    }

    private float flickerTimer;

    private void SetHealthIconColor(Color newColor) {
        // Outside a running world the health icon may be missing, so tinting is skipped.
        if (null == World.Instance || null == World.HUD || null == World.HUD.HealthIcon) {
            return;
        }
        World.HUD.HealthIcon.SetColor(newColor);
    }

    private void Update() {
        if (Application.loadedLevelName.Equals("HUD")) {
            // skip this script when it's loaded as a prefab
            return;
        }

        float hp = Singleton.Player.HPNormalized;
        bool flicker = hp <= HP_FLICKER_THRESHOLD;
        _iconRedSprite.gameObject.active = flicker && _iconSprite.gameObject.active;
        if (flicker) {
            flickerTimer += Time.deltaTime;
            // Pulses between 0 and 1 at 1.5 Hz: after 1/6 s the argument is π/2, so i = 1, the red
            // icon is opaque and the health icon is tinted (1, 0, 0).
            float i = 0.5f + 0.5f * Mathf.Sin(flickerTimer * Mathf.PI * 2.0f * FLICKER_FREQ);
            _iconRedSprite.SetColor(new Color(1.0f, 1.0f, 1.0f, i));
            SetHealthIconColor(new Color(1.0f, 1.0f - i, 1.0f - i, 1.0f));
        } else {
            SetHealthIconColor(new Color(1.0f, 1.0f, 1.0f, 1.0f));
            bool active = hp <= 0.99f && Singleton.Player.MedkitsAmount > 0;
            SetActive(active);
        }
    }

    private void SetActive(bool active) {
        // Colors are rewritten only on a change; _active starts true, so a first call with true
        // does nothing.
        if (active == _active) {
            return;
        }
        _active = active;
        var color = _active ? Color.white : INACTIVE_COLOR;
        _button.Color = color;
        _iconSprite.Color = color;
    }
}
