/*
 * Dims a knife or grenade button, and its child icons whose names start with "Icon", to half-white
 * when it can't be used, and makes them white again when it can. Update decides this each frame
 * from the player's mode and World's target positions. SetActive repaints only when the state
 * changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class HUD_ThrowingAttackButton : MonoBehaviour
{
    public List<PackedSprite> Icons { get; private set; }

    UIButton _button;
    readonly Color INACTIVE_COLOR = .5f * Color.white;

    void Awake()
    {
        Icons = new List<PackedSprite>();
        foreach (Transform t in transform)
        {
           if (t.name.StartsWith("Icon"))
               Icons.Add(t.GetComponent<PackedSprite>());
        }
        _button = GetComponent<UIButton>();
    }

    /// <summary>
    /// Starts true, so nothing is repainted until the first frame where the button should be
    /// inactive.
    /// </summary>
    bool _active = true;
    public bool IsKnifes = true;
    void Update()
    {
        if(Application.loadedLevelName.Equals("HUD"))
            return;

        var controller = World.PlayerController;
        if(controller == null)
            return;

        if (IsKnifes)
        {
            bool anyPosExist = World.Instance.KnifeAttackButtonsPos.Count > 0;
            // The knife button stays bright in knife mode or whenever any knife target exists.
            SetActive(controller.IsInKnifeMode || anyPosExist);
        }
        else
        {
            // The grenade button also stays bright when the current grenade ID is "0".
            bool hasNoGrenade = Singleton.Player.CurrentGrenade.ID == "0";
            bool anyPosExist = World.Instance.GrenadeAttackButtonsPos.Count > 0;
            SetActive(hasNoGrenade || controller.IsInGrenadeMode || anyPosExist);
        }
    }

    void SetActive(bool active)
    {
        if (active == _active)
            return;
 
        _active = active;

        var color = _active ? Color.white : INACTIVE_COLOR;

        foreach (var icon in Icons)
            icon.Color = color;

        _button.Color = color;
    }
}
