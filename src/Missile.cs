/*
 * Flies a missile straight toward the target point given to Init, turning to face it each frame,
 * and explodes once within one unit of it. The explosion spawns an effect object, damages the
 * player if they stand near the target point, plays a sound and destroys the missile.
 */
using UnityEngine;

public class Missile : MonoBehaviour
{
    public GameObject ExplosiveObject;
    public float Speed;
    private float _damage;
    private Vector3 _targetPos;
    private Vector3 _emmiterPos;
    private const float MAX_DAMAGE_RAD = 5;
    private Transform _tran;
    private AudioClip _explosiveSound;

    void Start()
    {
        GetComponent<AudioSource>().volume=Singleton.GameOptions.SoundVolume.Get();

        _tran = transform;
        _explosiveSound = Zenmetor.AssetBundles.AssetBundles.Load("Assets/Sounds/Weapons/rocket_explosion_1.wav") as AudioClip;
    }

    void Update()
    {
        Vector3 targetVec = (Vector3.Normalize(_targetPos - transform.position));
        _tran.position += targetVec * Speed * Time.deltaTime;
        _tran.LookAt(_targetPos);

        // This is the squared distance, so the < 1 test means closer than 1 unit.
        float distance = Vector3.SqrMagnitude(_targetPos - _tran.position);

        if (distance < 1)
        {
            Explosion();
        }
        
    }

    public void Init(Vector3 targetPos, float damage, Vector3 emmiterPos)
    {
        _targetPos = targetPos;
        _emmiterPos = emmiterPos;
        _damage = damage;
    }

    private void Explosion()
    {
        World.Instance.Explosion();
        if (null == ExplosiveObject)
            return;

        GameObject o = GameObject.Instantiate(ExplosiveObject) as GameObject;
        o.transform.position = _tran.position;

        // Damage is measured from the target point, not the missile. A player 4 units from it
        // gives 16 < 25 and is hit; one 6 units away gives 36 and is not.
        float sqrDistToPlayer = (_targetPos - World.PlayerController.MyTransform.position).sqrMagnitude;
        if (sqrDistToPlayer < MAX_DAMAGE_RAD * MAX_DAMAGE_RAD)
        {
            World.PlayerController.TryToShotPlayer(_damage, _emmiterPos, false);
        }

        if (_explosiveSound != null)
        {
            Singleton.Sound.Play(_explosiveSound);
        }

        Destroy(gameObject);
    }
}
