/*
 * Predicts a launched object's path under gravity and passes it to a subclass to draw. Awake
 * derives a fixed integration step from the physics timestep, lets the subclass allocate storage
 * through Init and hides the object. Each UpdateTrajectory call then integrates from a start
 * position and velocity, writes one point per vertex through SetPosition and ends with PostUpdate.
 */
using UnityEngine;

public abstract class BallisticTrajectory : MonoBehaviour
{
    public float _duration = 4;
    public int _stepsCount = 64;

    private float _dt;
    private int _updatesPerVertexCount;
    private Vector3 _da;

    private const string PREFAB_TEMPLATE_PATH = "Assets/Weapons/GrenadeLauncher/Prefabs/{0}.prefab";

    public static BallisticTrajectory Load(string trajectoryName)
    {
        string path = string.Format(PREFAB_TEMPLATE_PATH, trajectoryName);
        GameObject inst = Utils.LoadAndInstantiateFromAssetBundles(path);
        BallisticTrajectory ret = inst.GetComponent<BallisticTrajectory>();

        return ret;
    }

    public void UpdateTrajectory(Vector3 position, Vector3 velocity)
    {
        if (!enabled)
            return;

        for (int vertexNum = 0; vertexNum < _stepsCount; ++vertexNum)
        {
            SetPosition(vertexNum, position);

            for (int i = 0; i < _updatesPerVertexCount; ++i)
            {
                // Velocity is advanced before position, one fixed step at a time, and each vertex
                // records the position before that vertex's steps run.
                velocity += _da;
                position += _dt * velocity;
            }
        }

        PostUpdate();
    }

    public bool Visible
    {
        get { return gameObject.active; }
        set { gameObject.active = value; }
    }

    void Awake()
    {
        // Example: _duration 4 with fixedDeltaTime 0.02 gives 200 physics steps, and 200 / 64
        // truncates to 3 steps per vertex. The drawn path therefore covers 64 * 3 * 0.02 = 3.84 s.
        float duration = (_duration / Time.fixedDeltaTime);
        _updatesPerVertexCount = (int)(duration / _stepsCount);
        _dt = Time.fixedDeltaTime;
        _da = _dt * Physics.gravity;

        Init(_stepsCount);

        Visible = false;
    }

    protected abstract void Init(int stepsCount);

    protected abstract void SetPosition(int id, Vector3 pos);

    protected abstract void PostUpdate();
}
