/*
 * Writes the active weapon's heat ratio, CurrentHeat over MaxHeat, into the child icon material's
 * "_Value" every frame. Weapons with a MaxHeat of zero are skipped.
 */
using UnityEngine;

public class HUD_MinigunHeat : MonoBehaviour {
    private Material _minigunIconMaterial;

    protected void Awake() {
        GameObject barIcon = this.transform.GetChild(0).gameObject;
        MeshRenderer meshRenderer = barIcon.GetComponent<MeshRenderer>();
        _minigunIconMaterial = meshRenderer.material;
    }

    private void Update()
    {
        var weapon = World.PlayerController.ActiveWeapon;
        if (weapon.MaxHeat == 0)
        {
            return;
        }
        float value = weapon.CurrentHeat / weapon.MaxHeat;
        _minigunIconMaterial.SetFloat("_Value", value);
    }
}
