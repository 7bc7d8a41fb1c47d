/*
 * Watches a rigidbody projectile for the moment it should blow up and reports that once through
 * the OnBlowUp delegate. It blows up on a collision when m_destriyOnCollision is set, on dropping
 * below m_destroyFloorLevelY while moving down when m_destroyIfYLessZero is set, or when flight
 * time passes FlyDuration. Each frame it can also turn to face its velocity.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Projectile : MonoBehaviour
{
    /// <summary>
    /// вешается снаружи, вызывается при уничтожении снаряда
    /// </summary>
    private Action _blowUpDelegate;

    /// <summary>
    /// Write-only. Assigning replaces any earlier handler, and it must be set before any trigger
    /// can fire, because blowUp calls it directly.
    /// </summary>
    public Action OnBlowUp
    {
        set { _blowUpDelegate = value; }
    }

    public GameObject m_explosionObject;

    public bool OrientOnVelocity = true;

    public float m_damage = 0;

    public AudioSource m_explosionSoundPrefab;

    public bool m_destroyIfYLessZero = false;

    public bool m_destriyOnCollision = false;

    public float m_destroyFloorLevelY = 0.1f;

    private bool m_wasBlownUp = false;

    private float m_oldPositionY;

    public bool m_isCrit;

    // Время жизни пули
    private float m_flyDuration = 1.1f;

	private float m_flyTime = 0;
    public float FlyDuration
    {
        get { return m_flyDuration; }

        set { m_flyDuration = value; }
    }
    Rigidbody m_rigidBody;
    void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
        m_rigidBody = GetComponent<Rigidbody>();
        m_oldPositionY = transform.position.y;
		m_flyTime = 0;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (!m_destriyOnCollision)
            return;
        ContactPoint contact = collision.contacts[0];
        blowUp(contact.point);
    }

    private void blowUp(Vector3 point)
    {
        // m_wasBlownUp makes every later trigger do nothing, including a second one in the same
        // frame.
        if (m_wasBlownUp)
        {
            return;
        }
        _blowUpDelegate();
        m_wasBlownUp = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (m_destroyIfYLessZero)
        {
            if (transform.position.y < m_destroyFloorLevelY)
            {
                // Requiring a drop since the last frame means that, with the floor at 0.1, going
                // from 0.12 to 0.08 fires but rising through 0.05 does not.
                if (transform.position.y - m_oldPositionY < 0)
                {
                    blowUp(transform.position);
                }
            }
        }
		
		m_flyTime += Time.deltaTime;
		if (m_flyTime > m_flyDuration) {
			blowUp(transform.position);
		}

        if (OrientOnVelocity)
        {
            transform.rotation = Quaternion.LookRotation(m_rigidBody.velocity);
        }
        // Stored after the checks, so the next frame compares against this frame's height.
        m_oldPositionY = transform.position.y;
    }
}
