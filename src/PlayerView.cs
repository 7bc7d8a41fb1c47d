/*
 * Drives the single rendering main camera for the player. Hidden template cameras supply poses and
 * fields of view, which SetCamera copies onto the main camera, and the transition and input
 * handlers then move, orbit or clamp it. The yaw and pitch in _cameraAngleX and _cameraAngleY and
 * the first-person bounds built by SetFirstPersonCamera are shared between the setup handlers and
 * the per-input rotation methods, so a setup call must come before rotation input. Timed moves,
 * rotations and FOV changes are held as helper objects that Update advances each frame. Init must
 * run first, since every other method reads the transforms it caches.
 */
using UnityEngine;

public class PlayerView
{
    /// <summary>
    /// Extra degrees of yaw allowed past maxAngleX or minAngleX while in third person behind a left
    /// or right cover; CheckForCameraAngleLimitsX adds them only when asked to.
    /// </summary>
    private const int ADDITIONAL_ROTATION_ANGLE = 35;
    /// <summary>
    /// Field of view that both ResetMainCameraFOV overloads return the main camera to.
    /// </summary>
    public static readonly float ORIGINAL_FOV = 60;

    private Camera _mainCamera;
    /// <summary>
    /// Template cameras filled by Init: index 0 first person, 1 third person, 2 and 3 seated left
    /// and right, 4 and 5 standing left and right, 6 seated center.
    /// </summary>
    private Camera[] _cameras = new Camera[7];
	private Type _currentView = Type.THIRD_PERSON;
    private CameraBehaviour _currentCameraBehaviour;
    private Transform _mainCameraTransform;
    private Transform _cameraContainerTransform;
    private Quaternion _prevCameraRotation = Quaternion.identity;
    private Vector3 _prevCameraPosition = Vector3.zero;
    /// <summary>
    /// Yaw and pitch in degrees added by RotateCameraAroundPlayer on top of the pose set by
    /// SetCamera; ResetAngleXY zeroes both, and OnSwitchCameraToThirdView replays them onto the new
    /// pose.
    /// </summary>
    private float _cameraAngleX;
    private float _cameraAngleY;
    /// <summary>
    /// Offset from the player's position to the camera, used by OnMovingAhead to keep the camera
    /// following the player.
    /// </summary>
    private Vector3 _cameraSideMoveOffset = Vector3.zero;
    private FovLerper _fovLerper;
    private Rotator _cameraRotator;
    private LinearMover _cameraLinearMover;

    /// <summary>
    /// Rotations marking the pitch and yaw limits of the first-person view, built by
    /// SetFirstPersonCamera and read by RotateFirstPersonCamera.
    /// </summary>
    private Quaternion _topBound = Quaternion.identity;
    private Quaternion _bottomBound = Quaternion.identity;
    private Quaternion _leftBound = Quaternion.identity;
    private Quaternion _rightBound = Quaternion.identity;
    /// <summary>
    /// Signed whole-degree angles from the third-person rotation to the left bound (negative) and
    /// the right bound (positive).
    /// </summary>
    private float _leftAngle;
    private float _rightAngle;

    public bool InFirstPersonView
    {
        get { return _currentView == Type.FIRST_PERSON; }
    }

    public bool InThirdPersonView
    {
        get { return _currentView == Type.THIRD_PERSON; }
    }

    public void SetFirstPersonView()
    {
        _currentView = Type.FIRST_PERSON;
    }
    
    public void SetThirdPersonView()
    {
        _currentView = Type.THIRD_PERSON;
    }

    public void Init()
    {
        // The main camera stays active and is the camera that every other method moves.
        _mainCamera = FindCamera("MainCamera");
        _mainCameraTransform = _mainCamera.transform;
		
		_cameras[0] = FindCamera("1stPersonCamera");
		_cameras[1] = FindCamera("3rdPersonCamera");
		_cameras[2] = FindCamera("SeatLeftCamera");
		_cameras[3] = FindCamera("SeatRightCamera");
		_cameras[6] = FindCamera("SeatCenterCamera");
		_cameras[4] = FindCamera("StandLeftCamera");
		_cameras[5] = FindCamera("StandRightCamera");

        // Each template is deactivated so only the main camera renders; the templates are used
        // only for their transform and field of view.
        foreach (Camera cam in _cameras)
        {
            cam.gameObject.active = false;
        }

        GameObject container = GameObject.Find("CameraContainer");
        _cameraContainerTransform = container.transform;
    }

    /// <summary>
    /// Camera.allCameras lists only enabled cameras, which is why Init looks up all templates
    /// before deactivating them. The first camera whose name matches is returned, or null.
    /// </summary>
    private Camera FindCamera(string cameraName)
    {
        foreach (Camera camera in Camera.allCameras)
        {
            if (camera.name == cameraName)
            {
				return camera;
			}
        }
        
        return null;
    }

	/// <summary>
	/// Prefers a camera found under the point's transform by the name for its cover type, and
	/// otherwise falls back to the shared template for that type. The result can still be null for
	/// a type that neither lookup maps.
	/// </summary>
	private Camera GetCoverCamera(PlayerPoint point)
	{
        Camera result = null;
        string cameraName = GetCameraName(point.CoverType);
        Transform cameraTransform = Utils.FindTransform(point.transform, cameraName, true);
        if (cameraTransform != null)
        {
            result = cameraTransform.GetComponent<Camera>();
        }

        if (result == null)
        {
            result = GetCameraByCoverType(point.CoverType);
        }
		
		return result;
	}


    /// <summary>
    /// Only the four side cover types have a per-point camera name; every other type, including
    /// both center types, gets string.Empty.
    /// </summary>
    private string GetCameraName(PlayerPoint.ECoverType coverType)
    {
        switch (coverType)
        {
            case PlayerPoint.ECoverType.Sitting_left:
                return "SeatLeftCamera";
            case PlayerPoint.ECoverType.Sitting_right:
                return "SeatRightCamera";
            case PlayerPoint.ECoverType.Standing_left:
                return "StandLeftCamera";
            case PlayerPoint.ECoverType.Standing_right:
                return "StandRightCamera";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Both center cover types share template 6, and unlisted types return null.
    /// </summary>
    private Camera GetCameraByCoverType(PlayerPoint.ECoverType coverType)
    {
        switch (coverType)
        {
            case PlayerPoint.ECoverType.Sitting_left_center:
                return _cameras[6];
            case PlayerPoint.ECoverType.Sitting_right_center:
                return _cameras[6];
            case PlayerPoint.ECoverType.Sitting_left:
                return _cameras[2];
            case PlayerPoint.ECoverType.Sitting_right:
                return _cameras[3];
            case PlayerPoint.ECoverType.Standing_left:
                return _cameras[4];
            case PlayerPoint.ECoverType.Standing_right:
                return _cameras[5];
            default:
                return null;
        }
    }
	
	private Camera GetFirstViewCamera()
	{
        return _cameras[0];
	}
	
	public Camera GetThirdViewCamera()
	{
        return _cameras[1];
	}
	
	public Transform GetMainCameraTransform()
	{
		return _mainCameraTransform;
	}
	
	public void SetMainCameraFOV(float fov)
	{
		_mainCamera.fov = (fov);
	}
	
	public void ResetMainCameraFOV()
	{
		SetMainCameraFOV(ORIGINAL_FOV);
	}
	
	/// <summary>
	/// Animates the FOV back to ORIGINAL_FOV over the given time instead of jumping to it; a new
	/// call replaces a lerp that is still running.
	/// </summary>
	public void ResetMainCameraFOV(float time)
	{
		_fovLerper = new FovLerper(_mainCamera, ORIGINAL_FOV, time);
	}

    /// <summary>
    /// Advances the timed camera effects once per frame. The FOV lerper is dropped when it is done,
    /// while the mover and rotator are kept until CancelRotateAndMoveMainCamera clears them or a
    /// new move or rotation replaces them. The mover gets the scaled Time.deltaTime, while Rotator
    /// reads unscaled time itself.
    /// </summary>
    public void Update()
    {
        if (_fovLerper != null)
        {
            _fovLerper.Update();
            if (_fovLerper.Finished)
            {
                _fovLerper = null;
            }
        }

        if (_cameraLinearMover != null)
        {
            _cameraLinearMover.Update(Time.deltaTime);

            if (_cameraLinearMover.Finished)
            {
                World.PlayerController.OnMainCameraMoveFinished();
            }
        }

        if (_cameraRotator != null)
        {
            _cameraRotator.Update();
        }
    }

    /// <summary>
    /// Sets up first-person aiming. It finds what the screen center points at, copies the
    /// template's pose, derives pitch and yaw bounds from that pose, then aims the camera at the
    /// found point and snaps its yaw inside the bounds if needed.
    /// </summary>
    private void SetFirstPersonCamera(Camera cam, Transform thirdPersonTransform)
    {
        Vector3 sightPoint = Vector3.zero;
        int layers = (1 << UnitBody.BodyLayer) | (1 << LayerMask.NameToLayer("Location"));
        Vector3 screenCenter = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        // The ray goes from the current camera through the screen center. With no hit, a point 100
        // units straight ahead is used instead, so the aim carries over the pose change.
        Ray ray = Camera.mainCamera.ScreenPointToRay(screenCenter);
        HitParams hit = new HitParams();
        if (Physics.Raycast(ray, out hit.HitInfo, float.PositiveInfinity))
        {
            sightPoint = hit.HitInfo.point;
        }
        else
        {
            sightPoint = _mainCameraTransform.position + _mainCameraTransform.forward * 100.0f;
        }

        // SetCamera ignores null, so a missing camera leaves the current pose and
        // _currentCameraBehaviour in place.
        SetCamera(cam);

        // The pitch is removed before the bounds are built so the left and right yaw bounds are
        // level, and it is restored afterwards. For example, a template pitched 10 degrees down
        // gets its bounds from a level pose and then gets its 10 degrees back.
        float cameraX = _mainCameraTransform.rotation.eulerAngles.x;
        _mainCameraTransform.Rotate(-cameraX, 0, 0);
        // The top and bottom bounds offset the pitch by minAngleY and maxAngleY; the left and
        // right bounds offset the yaw by minAngleX and maxAngleX, all in degrees.
        _topBound = Quaternion.Euler(_mainCameraTransform.rotation.eulerAngles.x + _currentCameraBehaviour.minAngleY,
            _mainCameraTransform.rotation.eulerAngles.y,
            _mainCameraTransform.rotation.eulerAngles.z);
        _bottomBound = Quaternion.Euler(_mainCameraTransform.rotation.eulerAngles.x + _currentCameraBehaviour.maxAngleY,
            _mainCameraTransform.rotation.eulerAngles.y,
            _mainCameraTransform.rotation.eulerAngles.z);
        _leftBound = Quaternion.Euler(_mainCameraTransform.rotation.eulerAngles.x,
            _mainCameraTransform.rotation.eulerAngles.y + _currentCameraBehaviour.minAngleX,
            _mainCameraTransform.rotation.eulerAngles.z);
        _rightBound = Quaternion.Euler(_mainCameraTransform.rotation.eulerAngles.x,
            _mainCameraTransform.rotation.eulerAngles.y + _currentCameraBehaviour.maxAngleX,
            _mainCameraTransform.rotation.eulerAngles.z);

        // Rounded up to whole degrees and signed so the left limit is negative, matching the
        // signed angles that RotateFirstPersonCamera compares against them.
        _leftAngle = -Mathf.CeilToInt(Quaternion.Angle(thirdPersonTransform.rotation, _leftBound));
        _rightAngle = +Mathf.CeilToInt(Quaternion.Angle(thirdPersonTransform.rotation, _rightBound));

        _mainCameraTransform.Rotate(cameraX, 0, 0);

        // An exact zero vector counts as no sight point, and the camera then keeps the template's
        // direction.
        if (sightPoint != Vector3.zero)
        {
            _mainCameraTransform.LookAt(sightPoint);
        }

        Vector3 angles = _mainCameraTransform.rotation.eulerAngles;
        float cameraY = angles.y;
        float leftY = _leftBound.eulerAngles.y;
        float rightY = _rightBound.eulerAngles.y;

        // eulerAngles lie between 0 and 360, so a yaw range crossing 0 shows up as leftY > rightY.
        // Shifting both bounds and the camera yaw by 180 makes the range contiguous. Example: left
        // 330 and right 30 become 150 and 210, and a camera yaw of 10 becomes 190, which lies
        // inside.
        if (leftY > rightY)
        {
            leftY -= 180;
            rightY += 180;

            if (cameraY < 180)
            {
                cameraY += 180;
            }
            else
            {
                cameraY -= 180;
            }
        }

        // Outside the range, the yaw snaps to whichever bound is nearer by Quaternion.Angle,
        // keeping the current pitch and roll.
        if (cameraY > leftY && cameraY < rightY) { }
        else
        {
            float angle1 = Quaternion.Angle(_leftBound, _mainCameraTransform.rotation);
            float angle2 = Quaternion.Angle(_rightBound, _mainCameraTransform.rotation);

            if (angle1 < angle2)
                _mainCameraTransform.rotation = Quaternion.Euler(angles.x, _leftBound.eulerAngles.y, angles.z);
            else
                _mainCameraTransform.rotation = Quaternion.Euler(angles.x, _rightBound.eulerAngles.y, angles.z);
        }
    }

    /// <summary>
    /// Copies a template's position, rotation and field of view onto the main camera and makes its
    /// CameraBehaviour the current set of limits.
    /// </summary>
    private void SetCamera(Camera camera)
    {
        if (camera == null)
        {
            return;
        }

        _currentCameraBehaviour = camera.GetComponent<CameraBehaviour>();
        _mainCameraTransform.position = camera.transform.position;
        _mainCameraTransform.rotation = camera.transform.rotation;

        SetMainCameraFOV(camera.fov);

        // Horizontal limits of exactly 90 or -90 are widened to 120 or -120 on the component
        // itself, so the change stays for every later use of that camera.
        if (_currentCameraBehaviour.maxAngleX == (int)90)
        {
            _currentCameraBehaviour.maxAngleX = (int)120;
        }

        if (_currentCameraBehaviour.minAngleX == (int)-90)
        {
            _currentCameraBehaviour.minAngleX = (int)-120;
        }
    }

    private void ResetAngleXY()
    {
        _cameraAngleX = 0.0f;
        _cameraAngleY = 0.0f;
    }

    /// <summary>
    /// Snapshot read by RestoreCameraTransform; it is taken on each third-person switch and at the
    /// end of each move.
    /// </summary>
    public void SaveCameraTransform()
    {
        _prevCameraPosition = _mainCameraTransform.position;
        _prevCameraRotation = _mainCameraTransform.rotation;
    }

    public void RestoreCameraTransform()
    {
        _mainCameraTransform.position = _prevCameraPosition;
        _mainCameraTransform.rotation = _prevCameraRotation;
    }

    /// <summary>
    /// Orbits the camera around headPosition by deltaX of yaw and deltaY of pitch. Each delta is
    /// clamped so the accumulated _cameraAngleX and _cameraAngleY stay within the current
    /// behaviour's limits. With affectCamera false, only the accumulated angles change.
    /// </summary>
    public void RotateCameraAroundPlayer(float deltaX, float deltaY, bool affectCamera, Vector3 headPosition)
    {
        float maxAngle = 0;
        float maxAngleY = 0;
        
        bool leftCover = World.PlayerController.IsLeftCover();
        bool rightCover = World.PlayerController.IsRightCover();
        // True when the yaw already sits at or past the normal limit on the cover's side:
        // maxAngleX for a left cover, minAngleX for a right cover. The wider limit that includes
        // ADDITIONAL_ROTATION_ANGLE then applies.
        bool isLimitXOverflow = leftCover && _cameraAngleX >= _currentCameraBehaviour.maxAngleX
            || rightCover && _cameraAngleX <= _currentCameraBehaviour.minAngleX;

        if (isLimitXOverflow)
        {
            // Turning back below the normal limit stops 0.1 degree inside it, so the next call
            // takes the normal branch. Example: maxAngleX 60, angle 80 and deltaX -30 with no
            // extended limit hit give deltaX -20.1 and an angle of 59.9.
            if (CheckForCameraAngleLimitsX(_cameraAngleX + deltaX, out maxAngle, true))
                deltaX = maxAngle - _cameraAngleX;
            else if (leftCover && _cameraAngleX + deltaX < _currentCameraBehaviour.maxAngleX)
                deltaX = _currentCameraBehaviour.maxAngleX - _cameraAngleX - 0.1f;
            else if (rightCover && _cameraAngleX + deltaX > _currentCameraBehaviour.minAngleX)
                deltaX = _currentCameraBehaviour.minAngleX - _cameraAngleX + 0.1f;

            if (CheckForCameraAngleLimitsY(_cameraAngleY + deltaY, out maxAngleY))
                deltaY = maxAngleY - _cameraAngleY;

            if (affectCamera)
            {
                // In this branch the yaw turns the camera about the world up axis through its own
                // position instead of orbiting the head; the pitch still orbits the head.
                _mainCameraTransform.Rotate(Vector3.up, deltaX, Space.World);

                _mainCameraTransform.RotateAround(headPosition, _mainCameraTransform.right, deltaY);
            }

            _cameraAngleX += deltaX;
            _cameraAngleY += deltaY;
        }
        else
        {
            // Clamping replaces the delta so the new total equals the limit the check returned.
            // Example: maxAngleX 60, angle 50 and deltaX 20 give deltaX 10 and an angle of 60.
            if (CheckForCameraAngleLimitsX(_cameraAngleX + deltaX, out maxAngle, false))
                deltaX = maxAngle - _cameraAngleX;

            maxAngleY = 0.0f;
            if (CheckForCameraAngleLimitsY(_cameraAngleY + deltaY, out maxAngleY))
                deltaY = maxAngleY - _cameraAngleY;

            _cameraAngleX += deltaX;
            _cameraAngleY += deltaY;

            if (affectCamera)
            {
                _mainCameraTransform.RotateAround(headPosition, Vector3.up, deltaX);
                _mainCameraTransform.RotateAround(headPosition, _mainCameraTransform.right, deltaY);

            }

        }
    }

    /// <summary>
    /// Returns true with the exceeded limit in maxAngle when angleX lies beyond it, and otherwise
    /// false with maxAngle 0; the upper limit is tested first. Both limits are halved in knife,
    /// fetching or unfetching mode, after any cover extension is added. Example: maxAngleX 60 with
    /// a left cover, third person, the extension on and knife mode gives (60 + 35) / 2 = 47.5.
    /// </summary>
    private bool CheckForCameraAngleLimitsX(float angleX, out float maxAngle, bool useAdditionalAngle)
    {
        bool limitAngles = World.PlayerController.IsInKnifeModeOrFetchingOrUnfetching();
        maxAngle = _currentCameraBehaviour.maxAngleX;
        if (useAdditionalAngle && InThirdPersonView && World.PlayerController.IsLeftCover())
        {
            maxAngle += ADDITIONAL_ROTATION_ANGLE;
        }
        if (limitAngles)
        {
            maxAngle = maxAngle / 2.0f;
        }
        if (angleX > maxAngle)
        {
            return true;
        }

        maxAngle = _currentCameraBehaviour.minAngleX;
        if (useAdditionalAngle && InThirdPersonView && World.PlayerController.IsRightCover())
        {
            maxAngle -= ADDITIONAL_ROTATION_ANGLE;
        }
        if (limitAngles)
        {
            maxAngle = maxAngle / 2.0f;
        }
        if (angleX < maxAngle)
        {
            return true;
        }

        maxAngle = 0;
        return false;
    }

    /// <summary>
    /// The same test for pitch, without any cover extension; the halving in knife, fetching or
    /// unfetching mode applies here too.
    /// </summary>
    private bool CheckForCameraAngleLimitsY(float angleY, out float maxAngle)
    {
        bool limitAngles = World.PlayerController.IsInKnifeModeOrFetchingOrUnfetching();
        maxAngle = _currentCameraBehaviour.maxAngleY;
        if (limitAngles)
        {
            maxAngle = maxAngle / 2.0f;
        }
        if (angleY > maxAngle)
        {
            return true;
        }

        maxAngle = _currentCameraBehaviour.minAngleY;
        if (limitAngles)
        {
            maxAngle = maxAngle / 2.0f;
        }
        if (angleY < maxAngle)
        {
            return true;
        }

        maxAngle = 0;
        return false;
    }

    /// <summary>
    /// Uses the current point's own player camera, or the first-person template when there is no
    /// point, and stops the main camera from drawing the PlayerWeapon layer.
    /// </summary>
    public void OnSwitchCameraToFirstView(Transform thirdPersonTransform)
    {
        SetFirstPersonView();

        PlayerPoint point = World.PlayerController.CurrentPlayerPoint;
        Camera camera = point != null ? point.GetPlayerCamera() : GetFirstViewCamera();

        SetFirstPersonCamera(camera, thirdPersonTransform);

        // Clearing this layer's bit in cullingMask hides the layer; OnSwitchCameraToThirdView sets
        // the bit again.
        Camera.mainCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("PlayerWeapon"));
    }
    
    /// <summary>
    /// Moves to the point's cover camera, or to the third-person template when there is no point.
    /// It then replays the yaw and pitch accumulated so far onto the new pose through
    /// RotateCameraAroundPlayer, which clamps them to the new limits.
    /// </summary>
    public void OnSwitchCameraToThirdView(Vector3 headPosition)
    {
        SetThirdPersonView();

        PlayerPoint point = World.PlayerController.CurrentPlayerPoint;
        Camera camera = point != null ? GetCoverCamera(point) : GetThirdViewCamera();
        
        // Saved before SetCamera so that RestoreCameraTransform returns to the pose the camera had
        // before this switch.
        SaveCameraTransform();

        SetCamera(camera);

        // restore hero angle values when switching from first person to third person
        float pointAngleX = _cameraAngleX;
        float pointAngleY = _cameraAngleY;
        ResetAngleXY();

        int camAngleMaxX = _currentCameraBehaviour.maxAngleX;
        // Trace with maxAngleX 60 and a stored yaw of 80: the first call turns 25 from zero,
        // staying below the limit, and the second adds 35 to reach exactly 60. The pitch is
        // replayed only in the first call.
        if (pointAngleX > camAngleMaxX)
        {
            // additional rotation of camera around x axis to have possibility shoot from behind cover
            RotateCameraAroundPlayer(camAngleMaxX - ADDITIONAL_ROTATION_ANGLE, pointAngleY, true, headPosition);
            RotateCameraAroundPlayer(ADDITIONAL_ROTATION_ANGLE, 0.0f, true, headPosition);
        }

        int camAngleMinX = _currentCameraBehaviour.minAngleX;
        if (pointAngleX < camAngleMinX)
        {
            // additional rotation of camera around x axis to have possibility shoot from behind cover
            RotateCameraAroundPlayer(camAngleMinX + ADDITIONAL_ROTATION_ANGLE, pointAngleY, true, headPosition);
            RotateCameraAroundPlayer(-ADDITIONAL_ROTATION_ANGLE, 0.0f, true, headPosition);
        }

        // A yaw already within the limits is replayed in a single call.
        if (camAngleMinX <= pointAngleX && pointAngleX <= camAngleMaxX)
        {
            RotateCameraAroundPlayer(pointAngleX, pointAngleY, true, headPosition);
        }

        Camera.mainCamera.cullingMask |= (1 << LayerMask.NameToLayer("PlayerWeapon"));
    }

    /// <summary>
    /// A new mover replaces any move in progress.
    /// </summary>
    private void MoveMainCameraTo(Vector3 position, float speed)
    {
        _cameraLinearMover = new LinearMover(position, speed, _mainCameraTransform);
    }

    private void MoveMainCameraTo(Vector3 position, float speed, System.Action finishMovingDelegate)
    {
        _cameraLinearMover = new LinearMover(position, speed, _mainCameraTransform);
        _cameraLinearMover.SetFinishMovingDelegate(finishMovingDelegate);
    }

    public void MoveMainCameraForward(float speed)
    {
        MoveMainCameraTo(_mainCameraTransform.position + _mainCameraTransform.forward, speed);
    }

    public void CancelRotateAndMoveMainCamera()
    {
        _cameraRotator = null;
        _cameraLinearMover = null;
    }

    /// <summary>
    /// Gives the duration of the move just started, so RotateMainCamera can be handed the same
    /// time; callers start the move first.
    /// </summary>
    private float GetMainCameraMovingTime()
    {
        return _cameraLinearMover != null ? _cameraLinearMover.GetCalculatedMovingTime() : 0.0f;
    }

    private void RotateMainCamera(Quaternion end, float time)
    {
        _cameraRotator = new Rotator(_mainCameraTransform, _mainCameraTransform.rotation, end, time);
    }

    /// <summary>
    /// Handles first-person look input. It yaws by deltaX and snaps the yaw back to a bound when it
    /// passes the left or right limit or crosses to the other side of the point's right axis, then
    /// clamps the pitch between the top and bottom bounds. It needs a current player point and the
    /// bounds set by SetFirstPersonCamera.
    /// </summary>
    public void RotateFirstPersonCamera(float deltaX, float deltaY, Transform _thirdPersonTransform)
    {
        Vector3 orientation = World.PlayerController.CurrentPlayerPoint.transform.right;
        // Signed yaw angle between the third-person facing and the camera before the turn; the
        // sign comes from which side of the point's right axis the camera looks.
        float camAngle = +Mathf.CeilToInt(Quaternion.Angle(_thirdPersonTransform.rotation, _mainCameraTransform.rotation));
        camAngle *= Mathf.Sign(-Vector3.Dot(_mainCameraTransform.forward, orientation));

        Quaternion camRotCached = _thirdPersonTransform.rotation;
        _mainCameraTransform.RotateAround(Vector3.up, deltaX);
        Quaternion camRotCurrent = _mainCameraTransform.rotation;
        // The pitch is taken from the cached third-person rotation, so this angle measures only
        // the yaw difference after the turn.
        camRotCurrent = Quaternion.Euler(camRotCached.eulerAngles.x, camRotCurrent.eulerAngles.y, camRotCurrent.eulerAngles.z);
        float deltaCamAngle = Mathf.CeilToInt(Quaternion.Angle(camRotCached, camRotCurrent));
        float dot = -Vector3.Dot(_mainCameraTransform.forward, orientation);
        deltaCamAngle *= Mathf.Sign(dot);
        bool reverseLeft =
            (deltaCamAngle < _leftAngle) && (deltaX < 0.0f);
        bool reverseRight =
            (deltaCamAngle > _rightAngle) && (deltaX > 0.0f);
        // A sign change between the angles before and after the turn means the camera swung across
        // the point's right axis. Turning left, that snaps it to the left bound, and turning
        // right, to the right bound.
        reverseLeft = reverseLeft || ((Mathf.Sign(camAngle) < Mathf.Sign(deltaCamAngle)) && (deltaX < 0.0f));
        reverseRight = reverseRight || ((Mathf.Sign(camAngle) > Mathf.Sign(deltaCamAngle)) && (deltaX > 0.0f));

        // Captured before any snap, so the snap keeps this pitch and the clamp below starts from
        // it.
        Vector3 angles = _mainCameraTransform.rotation.eulerAngles;
        if (reverseLeft)
        {
            _mainCameraTransform.rotation = Quaternion.Euler(angles.x, _leftBound.eulerAngles.y, angles.z);
        }
        else if (reverseRight)
        {
            _mainCameraTransform.rotation = Quaternion.Euler(angles.x, _rightBound.eulerAngles.y, angles.z);
        }

        float topY = _topBound.eulerAngles.x;
        float bottomY = _bottomBound.eulerAngles.x;
        float cameraY = angles.x;

        // The same 180-degree shift as in SetFirstPersonCamera, here for a pitch range crossing 0.
        // Example: top 330 and bottom 20 become 150 and 200, and a camera pitch of 350 becomes
        // 170. A deltaY of 40 would reach 210, so it is cut to 30.
        if (topY > bottomY)
        {
            topY -= 180;
            bottomY += 180;
            if (cameraY < 180)
            {
                cameraY += 180;
            }
            else
            {
                cameraY -= 180;
            }
        }

        if (cameraY + deltaY > bottomY)
        {
            deltaY = bottomY - cameraY;
        }
        else if (cameraY + deltaY < topY)
        {
            deltaY = topY - cameraY;
        }

        _mainCameraTransform.Rotate(deltaY, 0, 0);
    }

    /// <summary>
    /// Pulls the camera back for a throw. If the pitch offset is past its limit, the clamped pose
    /// is worked out by moving and orbiting, and a 0.3-second rotation toward it is started; the
    /// camera then moves back at speed 2.5. The transform is restored to the starting pose before
    /// both animations begin.
    /// </summary>
    public void OnStartThrowKnifeOrGrenade(Vector3 headPosition)
    {
        Vector3 position = _mainCameraTransform.position;
        Quaternion rotation = _mainCameraTransform.rotation;
        Vector3 movePos = _mainCameraTransform.position - 1.0f * _mainCameraTransform.forward;

        // Rotate and move camera
        float maxDeltaAngleY = 0;
        float maxAngle = 0;
        if (CheckForCameraAngleLimitsY(_cameraAngleY, out maxAngle))
        {
            maxDeltaAngleY = maxAngle - _cameraAngleY;
            _cameraAngleY = maxAngle;

            _mainCameraTransform.position = movePos;
            _mainCameraTransform.RotateAround(headPosition, _mainCameraTransform.right, maxDeltaAngleY);
            // The rotator runs from the saved rotation to the clamped one, and the position
            // reached by the orbit becomes the move target.
            _cameraRotator = new Rotator(_mainCameraTransform, rotation, _mainCameraTransform.rotation, 0.3f);
            movePos = _mainCameraTransform.position;
        }
        _mainCameraTransform.position = position;
        _mainCameraTransform.rotation = rotation;
        MoveMainCameraTo(movePos, 2.5f);
    }

    /// <summary>
    /// Temporarily places the camera container at the final point with the spawn point's rotation
    /// and reads the cover camera's pose there. It then starts a move at 1.1 times the player's
    /// speed, with a rotation lasting as long as that move, and puts the container back.
    /// </summary>
    public void SetCoverCamera()
    {
        Vector3 cameraPosition = _cameraContainerTransform.position;
        Quaternion cameraRotation = _cameraContainerTransform.rotation;
        _cameraContainerTransform.position = World.PlayerController.FinalPoint.transform.position;
        _cameraContainerTransform.rotation = World.PlayerController.SpawnPoint.transform.rotation;
        Camera coverCamera = GetCoverCamera(World.PlayerController.FinalPoint);
        MoveMainCameraTo(coverCamera.transform.position, World.PlayerController.Speed * 1.1f);
        RotateMainCamera(coverCamera.transform.rotation, GetMainCameraMovingTime());
        _cameraContainerTransform.position = cameraPosition;
        _cameraContainerTransform.rotation = cameraRotation;
    }
    
    /// <summary>
    /// Same as SetCoverCamera but at the player's own speed, plus a 0.1-second FOV reset and a
    /// side-move offset of 1.5 along the current point's forward axis at a height of 1.5.
    /// </summary>
    public void OnSideMoveInitCameraFinised()
    {
        Vector3 cameraPosition = _cameraContainerTransform.position;
        Quaternion cameraRotation = _cameraContainerTransform.rotation;
        _cameraContainerTransform.position = World.PlayerController.FinalPoint.transform.position;
        _cameraContainerTransform.rotation = World.PlayerController.SpawnPoint.transform.rotation;
        Camera coverCamera = GetCoverCamera(World.PlayerController.FinalPoint);
        MoveMainCameraTo(coverCamera.transform.position, World.PlayerController.Speed);
        RotateMainCamera(coverCamera.transform.rotation, GetMainCameraMovingTime());
        ResetMainCameraFOV(0.1f);
        _cameraContainerTransform.position = cameraPosition;
        _cameraContainerTransform.rotation = cameraRotation;

        _cameraSideMoveOffset = World.PlayerController.CurrentPlayerPoint.transform.forward * 1.5f;
        _cameraSideMoveOffset.y = 1.5f;
    }
    
    /// <summary>
    /// Passed as the finish delegate by OnMoveDestPointAhead, so the offset captured here keeps the
    /// camera where that move left it relative to the player.
    /// </summary>
    public void OnStartRunCameraSetupFinished()
    {
        _cameraSideMoveOffset = _mainCameraTransform.position - World.PlayerController.MyTransform.position;
    }

    public void OnMovingAhead()
    {
        // Snaps the camera to the player's position plus the stored offset, with no smoothing.
        _mainCameraTransform.position = GetPlayerPositionPlusCameraMoveOffset();
    }

    private Vector3 GetPlayerPositionPlusCameraMoveOffset()
    {
        return World.PlayerController.MyTransform.position + _cameraSideMoveOffset;
    }

    /// <summary>
    /// Targets a spot 2.5 behind the current point's cover camera direction and 1.5 up, relative to
    /// the player. It rotates toward the final point's cover camera over 0.3 seconds and hands the
    /// given delegate to the mover.
    /// </summary>
    public void OnMoveDestPointNotAhead(System.Action finishMovingDelegate)
    {
        Quaternion cameraRotation = _cameraContainerTransform.rotation;
        _cameraContainerTransform.rotation = World.PlayerController.SpawnPoint.transform.rotation;
        _cameraSideMoveOffset = GetCoverCamera(World.PlayerController.CurrentPlayerPoint).transform.forward * -2.5f;
        _cameraSideMoveOffset.y = 1.5f;
        // The speed is five times the current distance, so a longer gap is covered faster; for
        // example, a distance of 2 gives a speed of 10.
        float speed = 5 * (GetPlayerPositionPlusCameraMoveOffset() - _mainCameraTransform.position).magnitude;
        MoveMainCameraTo(GetPlayerPositionPlusCameraMoveOffset(), speed, finishMovingDelegate);
        _cameraContainerTransform.rotation = cameraRotation;

        Camera coverCamera = GetCoverCamera(World.PlayerController.FinalPoint);
        RotateMainCamera(coverCamera.transform.rotation, 0.3f);
    }

    /// <summary>
    /// Shifts the container sideways by perpVector and aims it at the final point, then reads the
    /// third-person template's pose there. It moves to that pose plus its flattened backward
    /// direction at speed 3.5, rotating over 0.3 seconds, with OnStartRunCameraSetupFinished as the
    /// finish delegate.
    /// </summary>
    public void OnMoveDestPointAhead(Vector3 perpVector)
    {
        _cameraSideMoveOffset = World.PlayerController.CurrentPlayerPoint.transform.forward * 1.5f;
        _cameraSideMoveOffset.y = 1.5f;
        Vector3 pos = _cameraContainerTransform.position;
        Quaternion rtt = _cameraContainerTransform.rotation;
        _cameraContainerTransform.position = pos + perpVector;
        _cameraContainerTransform.LookAt(World.PlayerController.FinalPoint.transform.position);
        Vector3 movePos = GetThirdViewCamera().transform.forward * (-1);
        // Zeroing y keeps the pull-back horizontal, so the target stays at the template's height.
        movePos.y = 0.0f;
        MoveMainCameraTo(GetThirdViewCamera().transform.position + movePos, 3.5f, OnStartRunCameraSetupFinished);
        RotateMainCamera(GetThirdViewCamera().transform.rotation, 0.3f);
        _cameraContainerTransform.position = pos;
        _cameraContainerTransform.rotation = rtt;
    }

    /// <summary>
    /// Realigns the container, zeroes the accumulated angles and saves the pose as the new restore
    /// point.
    /// </summary>
    public void OnFinishMoving()
    {
        _cameraContainerTransform.rotation = World.PlayerController.SpawnPoint.transform.rotation;
        ResetAngleXY();
        SaveCameraTransform();
    }
	
	/// <summary>
	/// Aligns the container with the spawn point, sets the default side-move offset and snaps the
	/// main camera onto the spawn point's cover camera.
	/// </summary>
	public void OnPlayerSpawn()
	{
        PlayerPoint point = World.PlayerController.SpawnPoint;
        _cameraContainerTransform.rotation = point.transform.rotation;
        _cameraSideMoveOffset = point.transform.forward * 1.5f;
        _cameraSideMoveOffset.y = 1.5f;

        Camera camera = GetCoverCamera(point);
        SetCamera(camera);
	}
	
	public void OnZoomOut(Transform thirdPersonTransform)
	{
        // Rebuilds the first-person setup from the current point's camera and sets the FOV back at
        // once.
        SetFirstPersonCamera(World.PlayerController.CurrentPlayerPoint.GetPlayerCamera(), thirdPersonTransform);
		ResetMainCameraFOV();
	}

	/// <summary>
	/// Only FIRST_PERSON and THIRD_PERSON are ever assigned in this class.
	/// </summary>
	private enum Type
	{
		FIRST_PERSON,
		THIRD_PERSON,
		SEAT_LEFT,
		SEAT_RIGHT,
		STAND_LEFT,
		STAND_RIGHT,
		SEAT_CENTER,
	}
}
