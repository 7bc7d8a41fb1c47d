/*
 * Passes a grenade's per-frame update and collision events to assignable callbacks. It can also
 * fire OnDestroy once after a countdown set by SetupAutoDestroyAfterTime, but destroys nothing
 * itself.
 */
using System;
using UnityEngine;

public class GrenadeBehaviour : MonoBehaviour
{
    public Action OnUpdate;
    public Action OnCollision;
    public Action OnDestroy;

    /// <summary>
    /// A negative value means no countdown is running.
    /// </summary>
    private float _timeToDestroyLeft = -1.0f;

    public void SetupAutoDestroyAfterTime(float destructionTime)
    {
        _timeToDestroyLeft = destructionTime;
    }

    void Update()
    {
        if (OnUpdate != null)
            OnUpdate();

        if (_timeToDestroyLeft < 0.0f)
            return;

        _timeToDestroyLeft -= Time.deltaTime;
        if (_timeToDestroyLeft <= 0.0f)
        {
            // Reset to negative so OnDestroy fires only once per countdown.
            _timeToDestroyLeft = -1.0f;
            if (OnDestroy != null)
                OnDestroy();
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (OnCollision != null)
            OnCollision();
    }
}
