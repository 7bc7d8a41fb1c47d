/*
 * Builds a muzzle flash from a prefab path and attaches the behaviour that matches the prefab.
 * Paths containing "fallout" in any case get FalloutMuzzleFlash, prefabs with a legacy Animation
 * get AnimatedMuzzleFlash, and all others get ParticleMuzzleFlash. The instance is put on the
 * PlayerWeapon layer, parented at the origin of the given transform and has its textures
 * preloaded. Subclasses override SetVisible and Flash, which do nothing here.
 */
using UnityEngine;

public class MuzzleFlash : MonoBehaviour
{
    public static MuzzleFlash Create(Transform parentTransform, string muzzleFlashPrefab, float muzzleFlashScale)
    {
        GameObject muzzleFlashInstance = Utils.LoadAndInstantiateFromAssetBundles(muzzleFlashPrefab);
        muzzleFlashInstance.transform.localScale = new Vector3(muzzleFlashScale, muzzleFlashScale, muzzleFlashScale);
        MuzzleFlash muzzleFlashObj = null;
        if (muzzleFlashPrefab.ToLower().Contains("fallout"))
        {
            muzzleFlashObj = muzzleFlashInstance.AddComponent<FalloutMuzzleFlash>();
        }
        else if (muzzleFlashInstance.animation != null)
        {
            muzzleFlashObj = muzzleFlashInstance.AddComponent<AnimatedMuzzleFlash>();
        }
        else
        {
            muzzleFlashObj = muzzleFlashInstance.AddComponent<ParticleMuzzleFlash>();
        }
        Utils.SetLayerToRenderers(muzzleFlashInstance, "PlayerWeapon");

        Transform muzzleFlashTransform = muzzleFlashInstance.transform;

        muzzleFlashTransform.parent = parentTransform;
        muzzleFlashTransform.localPosition = Vector3.zero;
        if (muzzleFlashInstance.animation != null)
        {
            // Animated prefabs are turned 270 degrees about Y. This test checks the Animation
            // again, so it also applies to a fallout prefab that has one.
            muzzleFlashTransform.localRotation = Quaternion.Euler(0, 270, 0);
        }
        else
        {
            muzzleFlashTransform.localRotation = Quaternion.identity;
        }
        TexturesPreloader.Preload(muzzleFlashInstance);

        return muzzleFlashObj;
    }

    public virtual void SetVisible(bool visible) {}
    public virtual void Flash() {}
}
