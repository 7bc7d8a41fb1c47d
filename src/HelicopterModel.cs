/*
 * Runs one helicopter strike from start to finish. The helicopter flies to the target, then kills
 * one live enemy every half second for up to six seconds, facing the first live enemy each time.
 * It then flies back to its start and destroys itself. A child named "rotor", if found, spins
 * every frame, and Strike must be called after Create to start the sequence.
 */
using System.Collections;
using UnityEngine;

public class HelicopterModel : MonoBehaviour
{
    private const float ROTOR_SPEED_DEG = 1440.0f;
    private const float FLY_SPEED = 12.0f;
    private const float STRIKE_KILL_PERIOD_SEC = 0.5f;
    private const float STRIKE_DURATION_SEC = 6.0f;

    private Transform _rotor;

    public static HelicopterModel Create(GameObject modelPrefab)
    {
        // Without a prefab, an empty object still carries the behaviour, so the strike runs with
        // nothing visible.
        GameObject instance = modelPrefab != null ? Object.Instantiate(modelPrefab) as GameObject : new GameObject();
        instance.name = "Helicopter";
        return instance.AddComponent<HelicopterModel>();
    }

    void Awake()
    {
        _rotor = Utils.FindTransform(transform, "rotor");
    }

    void Update()
    {
        if (_rotor != null)
        {
            _rotor.Rotate(0.0f, ROTOR_SPEED_DEG * Time.deltaTime, 0.0f);
        }
    }

    public void Strike(Vector3 from, Vector3 to)
    {
        transform.position = from;
        StartCoroutine(StrikeRoutine(from, to));
    }

    private IEnumerator StrikeRoutine(Vector3 from, Vector3 to)
    {
        yield return StartCoroutine(FlyTo(to));

        float strikeTimeLeft = STRIKE_DURATION_SEC;
        // Six seconds at one kill per 0.5 seconds allows at most 12 kills. The loop ends early
        // when no enemies are left or the world is gone.
        while (strikeTimeLeft > 0.0f && World.Instance != null && World.EnemiesManager.LiveUnits.Count > 0)
        {
            // Aims at the first live unit; which unit KillOneLiveUnit removes is decided by the
            // enemies manager.
            transform.LookAt(World.EnemiesManager.LiveUnits[0].transform.position);
            World.EnemiesManager.KillOneLiveUnit();
            strikeTimeLeft -= STRIKE_KILL_PERIOD_SEC;
            yield return new WaitForSeconds(STRIKE_KILL_PERIOD_SEC);
        }

        yield return StartCoroutine(FlyTo(from));
        Destroy(gameObject);
    }

    private IEnumerator FlyTo(Vector3 target)
    {
        Vector3 direction = target - transform.position;
        // The heading ignores height so the helicopter stays level. A target almost straight above
        // or below keeps the current rotation.
        direction.y = 0.0f;
        if (direction.sqrMagnitude > 1e-4f)
        {
            transform.rotation = Quaternion.LookRotation(direction);
        }

        // Stops within 0.1 units of the target; MoveTowards never overshoots, so the loop ends on
        // arrival.
        while ((transform.position - target).sqrMagnitude > 0.01f)
        {
            transform.position = Vector3.MoveTowards(transform.position, target, FLY_SPEED * Time.deltaTime);
            yield return null;
        }
    }
}
