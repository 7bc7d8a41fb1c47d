/*
 * Draws the melee-kill prompt: a ring-shaped bar mesh, a skull marker circling it, and a button,
 * all faded in or out as the world shows or hides the prompt. Each frame the marker angle
 * decreases by the params' angular speed in real time. A press counts as a success only when that
 * angle lies between MinAngle and MaxAngle. A weapon change copies the ring sizes and speeds into
 * the shared params and reshapes the mesh. In edit mode the script builds its own strip mesh and
 * keeps bending it, using shared materials.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class HUD_MeleeKill : MonoBehaviour {
    #region Fields

    // public API

    public const float BAR_ROTATION = (float) (Mathf.PI / 2.0f);

    // private API

    private const float MELEE_KILL_FADE_TIME_CONST = 0.5f;
    /// <summary>
    /// Ring resolution: 33 vertex pairs form 32 quads, which is 64 triangles.
    /// </summary>
    private const int SEGMENTS_COUNT = 32;
    private const float PI_2 = Mathf.PI * 2.0f;

    private MeleeKillParams _meleeKillParams = new MeleeKillParams();
    /// <summary>
    /// Fade state: _fadeTime counts down from the fade length, while alpha lerps from the source
    /// value to the target value.
    /// </summary>
    private float _fadeTime, _fadeAlpha, _fadeSourceAlpha, _fadeTargetAlpha;
    private GameObject _marker;
    private GameObject _button;
    private GameObject _iconSkull;
    private bool _visible = true;
    private MeshRenderer _bar;
    private Material _barMaterial;
    private Material _markerMaterial;
    private Material _iconSkullMaterial;
    public Transform _skullTransform;
    private Vector3 _skullPos;
    private Vector3 _pos = Vector3.zero;
    private Transform _transform;
    private bool _runningHUDScene;
    private MeleeKillWeapon _lastMeleeKillWeapon;
    private AudioClip _meleeAlert;
    private Mesh _mesh;
    private float _angle;

    #endregion

    #region Properties

    /// <summary>
    /// The fade length scales with timeScale, and UpdateAlpha subtracts scaled deltaTime. At
    /// timeScale 0.5 the fade is therefore 0.25 game seconds, which is about 0.5 real seconds.
    /// </summary>
    private float MELEE_KILL_FADE_TIME {
        get {
            return MELEE_KILL_FADE_TIME_CONST * Time.timeScale;
        }
    }

    public MeleeKillParams CurrentModeParams {
        get {
            return _meleeKillParams;
        }
    }

    private bool Visible {
        get {
            return _visible;
        }
        set {
            // The setter acts only in play mode and only on a change; it toggles the skull,
            // button, marker and bar together.
            if (!Application.isPlaying) {
                return;
            }
            if (_visible != value) {
                _visible = value;
                // activate/disable objects and components
                GameObject marker = _marker;
                var visibile = _visible;
                _iconSkull.active = visibile;
                _button.active = visibile;
                marker.active = visibile;
                _bar.enabled = _visible;
                // ajust visble style
                if (_visible) {
                    // Picks a start angle between MaxAngle and 2π + MinAngle and wraps it into [0,
                    // 2π], so the marker starts outside the safe zone's interior. For example,
                    // with Min 1 and Max 2, a pick of 7 wraps to about 0.72.
                    _angle = Random.Range(CurrentModeParams.MaxAngle, PI_2 + CurrentModeParams.MinAngle);
                    if (_angle > PI_2) {
                        _angle -= PI_2;
                    }
                }
                // set transparancy
                SetAlpha(_fadeAlpha);
            }
        }
    }

    #endregion

    #region Unity lifetime

    private void Awake() {
        // When the HUD scene runs alone, the prompt stays visible and in place, and presses only
        // log their result.
        _runningHUDScene = Application.loadedLevelName.Equals("HUD");

        _marker = base.transform.Find("MeleeKillMarker").gameObject;
        _button = base.transform.Find("MeleeKillButton").gameObject;
        _iconSkull = base.transform.Find("MeleeKillSkullIcon").gameObject;
        _bar = GetComponent<MeshRenderer>();
        // Play mode uses per-renderer material copies so alpha changes leave the shared assets
        // untouched.
        if (Application.isPlaying) {
            _markerMaterial = _marker.GetComponent<MeshRenderer>().material;
            _iconSkullMaterial = _iconSkull.GetComponent<MeshRenderer>().material;
            _barMaterial = _bar.material;
        } else {
            _markerMaterial = _marker.GetComponent<MeshRenderer>().sharedMaterial;
            _iconSkullMaterial = _iconSkull.GetComponent<MeshRenderer>().sharedMaterial;
            _barMaterial = _bar.sharedMaterial;
        }

        _skullTransform = _marker.transform;
        _skullPos = _skullTransform.localPosition;
        _angle = 0.0f;
        // In play mode this hides the prompt because _visible starts true; in edit mode the setter
        // ignores the assignment.
        Visible = false;

        _transform = this.gameObject.transform;
        _pos = _transform.position;

        // Edit mode builds a fresh strip mesh for UpdateMesh to bend; play mode reshapes the
        // MeshFilter's own mesh.
        if (Application.isPlaying) {
            _mesh = this.GetComponent<MeshFilter>().mesh;
        } else {
            CreateMesh();
        }

        if (!Application.isPlaying) {
            return;
        }

        Singleton.Player.OnMeleeEquipStateChanged += MeleeWeaponChanged;
        // Applies the currently equipped weapon's params right away instead of waiting for the
        // next equip event.
        if (Singleton.Player.CurrMeleeKillWeapon.Id != null) {
            MeleeWeaponChanged(Singleton.Player.CurrMeleeKillWeapon.Id);
        }
        _meleeAlert = Zenmetor.AssetBundles.AssetBundles.Load("Assets/Sounds/Unit/melee_alert.wav") as AudioClip;

        _fadeAlpha = 0.0f;
        Hide(false);
    }

    private void OnDestroy() {
        if (Application.isPlaying) {
            Singleton.Player.OnMeleeEquipStateChanged -= MeleeWeaponChanged;
        }
    }

    private void Show() {
        if (_fadeTime > 0 && _fadeTargetAlpha == 1.0f) {
            // wait previous fade to finish properly
            return;
        }

        // The alert sound starts only if the prompt is hidden when the fade-in begins.
        if (!Visible && _meleeAlert != null) {
            Singleton.Sound.Play(_meleeAlert, true);
        }

        _fadeTime = MELEE_KILL_FADE_TIME;
        _fadeSourceAlpha = _fadeAlpha;
        _fadeTargetAlpha = 1.0f;
    }

    private void Hide(bool withFade) {
        if (!Visible) {
            return;
        }

        if (_fadeTime > 0 && _fadeTargetAlpha == 0.0f) {
            // wait previous fade to finish properly
            return;
        }

        Singleton.Sound.Stop(_meleeAlert);
        // Without a fade, _fadeTime is 0, so the next UpdateAlpha goes negative at once, sets
        // alpha to 0 and hides the parts.
        _fadeTime = withFade ? MELEE_KILL_FADE_TIME : 0.0f;
        _fadeSourceAlpha = _fadeAlpha;
        _fadeTargetAlpha = 0.0f;
        Visible = false;
    }

    private void UpdateAlpha() {
        // A fade runs while _fadeTime is not negative. Once it drops to 0 or below, the target
        // alpha is applied and _fadeTime stays negative, so later frames reapply the last stored
        // _fadeAlpha.
        if (_fadeTime >= 0.0f) {
            _fadeTime -= Time.deltaTime;
            if (_fadeTime <= 0.0f) {
                SetAlpha(_fadeTargetAlpha);
                if (_fadeTargetAlpha == 0.0f) {
                    _fadeAlpha = 0.0f;
                    Visible = false;
                }
                return;
            } else {
                // Progress is elapsed time over fade length: with a length of 0.5 and 0.2 left, a
                // fade from 0 to 1 gives 0.6.
                _fadeAlpha = Mathf.Lerp(_fadeSourceAlpha, _fadeTargetAlpha, 1.0f - _fadeTime/MELEE_KILL_FADE_TIME);
            }
        }
        SetAlpha(_fadeAlpha);
    }

    private void SetAlpha(float alpha) {
        // Any alpha above 0.01 makes the parts visible again, so a fade-in needs no separate show
        // step.
        if (!Visible && alpha > 0.01f) {
            Visible = true;
        }
        var color = Color.white;
        color.a = alpha;
        _barMaterial.color = color;
        _markerMaterial.color = color;
        _iconSkullMaterial.color = color;
    }

    public void MeleeWeaponChanged(string weaponId) {
        // Copies the new weapon's ring radii, skull radius, rotation speed and safe zone into the
        // shared params, then bends the mesh to match.
        _lastMeleeKillWeapon = Singleton.WeaponManager.GetMeleeWeaponById(weaponId);
        _meleeKillParams.InnerRadius = _lastMeleeKillWeapon.InnerRadius;
        _meleeKillParams.OuterRadius = _lastMeleeKillWeapon.OuterRadius;
        _meleeKillParams.Radius = _lastMeleeKillWeapon.SkullRadius;
        _meleeKillParams.RotationSpeed = _lastMeleeKillWeapon.RotationSpeed;
        _meleeKillParams.SafeZone = _lastMeleeKillWeapon.SafeZone;
        UpdateMesh();
    }

    private void Update() {
        if (!Application.isPlaying) {
            UpdateEditor();
            return;
        }

        if (World.IsPaused) {
            // While the game is paused the prompt vanishes at once, without a fade.
            Hide(false);
            Visible = false;
            return;
        }

        if (_runningHUDScene) {
            Visible = true;
        } else if (World.Instance.MeleeKillButtonVisible) {
            if (!Visible) {
                Show();
            }
        } else if(Visible) {
            // Fades out normally, but hides instantly while a melee kill or a failed attempt is in
            // progress.
            Hide(!World.PlayerController.MeleeKillInProgress && !World.PlayerController.MeleeFailInProgress);
        }

        UpdateAlpha();

        if (!_runningHUDScene) {
            // Follows the world's button position, with z pinned at 550.
            _pos = World.Instance.MeleeKillButtonPos;
            _pos.z = 550.0f;
            _transform.position = _pos;
        }

        // The marker turns backwards in real time and wraps from below 0 back into [0, 2π).
        _angle -= Time.deltaTime/Time.timeScale*CurrentModeParams.AnglularSpeed;
        if (_angle < 0.0f)
            _angle += PI_2;

        // Offsetting by a quarter turn puts angle 0 at (0, -r), the bottom of the ring, matching
        // the same offset in UpdateMesh.
        _skullPos.x = CurrentModeParams.Radius*Mathf.Cos(_angle - BAR_ROTATION);
        _skullPos.y = CurrentModeParams.Radius*Mathf.Sin(_angle - BAR_ROTATION);
        _skullTransform.localPosition = _skullPos;
    }

    private bool AngleInSafeZone() { 
        // Both bounds of the safe zone are inclusive.
        return CurrentModeParams.MinAngle <= _angle && _angle <= CurrentModeParams.MaxAngle;
    }

    public void OnPress() {
        if (!World.PlayerController.CanMakeMeleeKill()) {
            return;
        }

        if (!World.Instance.MeleeKillButtonVisible) {
            return;
        }

        if (AngleInSafeZone()) {
            if (!_runningHUDScene) {
                World.Instance.StartMeleeKill();
            } else {
                Debug.Log("Success");
            }
        } else {
            if (!_runningHUDScene) {
                World.Instance.MeleeKillFailed();
                World.HUD.Flasher.FlashWithDelay(2.0f, 0.6f);
            } else {
                Debug.Log("Fail");
            }
        }
        // One count is spent on every press that gets past the checks, whether it succeeds or
        // fails.
        Singleton.Player.CurrMeleeKillWeapon.AddCount(-1);
    }

    private void CreateMesh() {
        // Builds a flat placeholder strip: 33 top and bottom vertex pairs, spaced 20 units apart
        // and 50 units tall, with U stepping by 1/32 so the last pair reaches 1.
        Vector3[] vertices = new Vector3[(SEGMENTS_COUNT+1)*2];
        Vector2[] uv = new Vector2[(SEGMENTS_COUNT+1)*2];
        float UVStep = 1.0f/32;
        float u = 0.0f;
        for (int i = 0; i <= SEGMENTS_COUNT; i++) {
            vertices[i * 2] = new Vector3(20.0f * i, 50.0f, 0.0f);
            vertices[i * 2 + 1] = new Vector3(20.0f * i, 0.0f, 0.0f);
            uv[i * 2] = new Vector2(u, 1.0f);
            uv[i * 2 + 1] = new Vector2(u, 0.0f);
            u += UVStep;
        }
        int[] triangles = new int[SEGMENTS_COUNT*6];
        int count = 0;
        // Each segment is two triangles over pairs i and i+1: (v, v+2, v+1) and (v+1, v+2, v+3).
        for (int i = 0; i < SEGMENTS_COUNT; i++) {
            int v = i*2;
            triangles[count++] = v;
            triangles[count++] = v+2;
            triangles[count++] = v+1;
            triangles[count++] = v+1;
            triangles[count++] = v+2;
            triangles[count++] = v+3;
        }
        _mesh = new Mesh();
        _mesh.vertices = vertices;
        _mesh.uv = uv;
        _mesh.triangles = triangles;
        this.GetComponent<MeshFilter>().mesh = _mesh;
    }

    /// <summary>
    /// Bends the strip into a ring. Pair i gets inner and outer radius points at i·2π/32, turned
    /// back a quarter turn, so pairs 0 and 32 coincide and close the ring. _mesh must already hold
    /// 66 vertices.
    /// </summary>
    private void UpdateMesh() {
        float angle = 0.0f;
        float da = PI_2 / SEGMENTS_COUNT;
        Vector3 p1 = new Vector3(CurrentModeParams.InnerRadius, 0.0f, 0.0f);
        Vector3 p2 = new Vector3(CurrentModeParams.OuterRadius, 0.0f, 0.0f);
        Vector3[] vertices = this._mesh.vertices;
        Vector2[] uv = this._mesh.uv;
        int v1 = 0;
        int v2 = 1;
        for (int i = 0; i <= SEGMENTS_COUNT; i++) {
            vertices[v1] = RotatePoint(p1, angle - BAR_ROTATION);
            vertices[v2] = RotatePoint(p2, angle - BAR_ROTATION);
            uv[v1].x = uv[v2].x = GetTextureU(angle);
            angle += da;
            v1 += 2;
            v2 += 2;
        }
        _mesh.vertices = vertices;
        _mesh.uv = uv;
    }

    private void UpdateEditor() {
        UpdateMesh();
    }

    /// <summary>
    /// Maps an angle to U in three bands: below MinAngle to 0–0.4, the next 2π − 2·MinAngle to
    /// 0–0.6, and the rest to 0.6–1. With MinAngle π/2, an angle of π gives 0.4 + 0.2·0.5 = 0.5.
    /// </summary>
    private float GetTextureU(float angle) {
        if (angle < CurrentModeParams.MinAngle) {
            return 0.4f * (angle / CurrentModeParams.MinAngle);
        }
        angle -= CurrentModeParams.MinAngle;
        float safeZoneAngle = PI_2 - 2.0f * CurrentModeParams.MinAngle;
        if (angle < safeZoneAngle) {
            return 0.4f + 0.2f * angle / safeZoneAngle;
        }
        angle -= safeZoneAngle;
        return 0.6f + 0.4f * (angle/CurrentModeParams.MinAngle);
    }
    #endregion
    #region Utils

    /// <summary>
    /// Rotates counterclockwise by the angle in radians and drops z to 0.
    /// </summary>
    public static Vector3 RotatePoint(Vector3 p, float angle) {
        float s = Mathf.Sin(angle);
        float c = Mathf.Cos(angle);
        return new Vector3(p.x * c - p.y * s, p.y * c + p.x * s, 0.0f);
    }
    #endregion
}
