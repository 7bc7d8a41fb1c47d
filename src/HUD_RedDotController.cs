/*
 * Shows one of two child dots each frame depending on what the world hit test reports. With no
 * hit, both are hidden. A hit on the "Enemy" layer shows EnemyDot, and any other hit shows
 * BehaviourDot.
 */
using UnityEngine;

public class HUD_RedDotController : MonoBehaviour {

    private GameObject _enemyDotObject;
    private GameObject _behaviourDotObject;
    private int _enemyLayerIndex;


    void Start () {
        _enemyDotObject = Utils.FindObject(gameObject, "EnemyDot");
        _behaviourDotObject = Utils.FindObject(gameObject, "BehaviourDot");
        _enemyLayerIndex = LayerMask.NameToLayer("Enemy");
    }

    void Update()
    {
        // The null check must come first, because the layer test below reads the hit transform's
        // GameObject.
        if (World.Instance.HitInfo.transform == null)
        {
            _behaviourDotObject.SetActiveRecursively(false);
            _enemyDotObject.SetActiveRecursively(false);
        }
        else if (World.Instance.HitInfo.transform.gameObject.layer == _enemyLayerIndex)
        {
            _behaviourDotObject.SetActiveRecursively(false);
            _enemyDotObject.SetActiveRecursively(true);
        }
        else
        {
            _behaviourDotObject.SetActiveRecursively(true);
            _enemyDotObject.SetActiveRecursively(false);
        }

    }
	
}
