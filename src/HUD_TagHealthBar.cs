/*
 * Health bar for one unit. Each frame it scales the bar sprite to the unit's normalized health,
 * and it destroys itself once the unit is neutralized. Init must run before the first Update,
 * which reads _unit without a null check.
 */
using UnityEngine;

public class HUD_TagHealthBar : MonoBehaviour
{
    Unit _unit;
    IHitTargetHuman _hitTarget;
    PackedSprite _healthBar;
    PackedSprite _panel;
    float _healthBarFullWidth;

    void Awake()
    {
        _panel = Utils.FindComponent<PackedSprite>(transform, "Panel");
        _healthBar = Utils.FindComponent<PackedSprite>(transform, "Bar");
        // The width at Awake counts as full health; at 0.5 health the bar is half as wide.
        _healthBarFullWidth = _healthBar.width;
    }

    public void Init(Unit unit)
    {
        _hitTarget = unit;
        _unit = unit;
    }

    public void SetTransparency(float transparency)
    {
        var col = _healthBar.Color;
        var colPanel = _panel.Color;
        col.a = transparency;
        colPanel.a = transparency;
        _healthBar.SetColor(col);
        _panel.SetColor(colPanel);
    }
    
    void Update()
    {
        if(_unit.IsNeutralized())
        {
            Destroy(gameObject);
            return;
        }

        if(null != _hitTarget)
            _healthBar.SetSize(_healthBarFullWidth * _hitTarget.HealthNormalized(), _healthBar.height);
    }//Update
}
