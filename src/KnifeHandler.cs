/*
 * Makes the knife a kinematic, gravity-free trigger in Start and forwards each trigger entry to
 * the callback set through the write-only OnCollisionOccured property. Entries are ignored while
 * no callback is set.
 */
using UnityEngine;

public class KnifeHandler : MonoBehaviour
{
	public delegate void OnCollisionOccuredDelegate(Collider collider);

	private OnCollisionOccuredDelegate _onCollisionOccured;

	public OnCollisionOccuredDelegate OnCollisionOccured
	{
		set { _onCollisionOccured = value; }
	}

	private void Start()
	{
        var boxCollider = this.gameObject.AddComponent<BoxCollider>();
		boxCollider.isTrigger = true;
		boxCollider.center = Vector3.zero;
		this.gameObject.AddComponent<Rigidbody>();
		this.rigidbody.useGravity = false;
		this.rigidbody.isKinematic = true;
	}

	private void OnTriggerEnter(Collider coll)
	{
		if (_onCollisionOccured != null)
		{
			_onCollisionOccured(coll);
		}
	}

	private void Update()
	{
	}
}
