/*
 * Keeps one on-screen HUD tag for each tracked world transform. Each frame it moves the tag to the
 * target's projected position, clamps it to a rounded frame inside the screen, points its arrow
 * and prints the distance in metres. Add creates a tag parented under this object and Remove
 * destroys it. Update drops tags whose transform has gone null. Init must run before the first
 * Update, because it is what caches the player transform used for the distance text.
 */
using System.Collections.Generic;
using UnityEngine;

public class HUD_MissionObjects : MonoBehaviour
{
    public GameObject MissionTagPrefab;

    const float NORMAL_SIZE = 1f;
    const float OFF_SIZE    = 0.75f;

    /// <summary>
    /// Stays null when the scene is the standalone "HUD" scene, since Init returns before reading
    /// the world player.
    /// </summary>
    Transform _playerTransform;
    bool      _devMode = false;

    readonly List<MissionTag> _tags = new List<MissionTag>();

    public void Init()
    {
        // The standalone "HUD" scene has no game world to read, so it is detected here by its
        // level name.
        _devMode = Application.loadedLevelName.Equals("HUD");

        if (_devMode)
        {
            return;
        }

        _playerTransform = World.PlayerControllerTransform;
    }

    void Update()
    {
        foreach (var tag in _tags)
        {
            if (!tag.IsPresent())
            {
                tag.Destroy();
                continue;
            }

            tag.Update(_playerTransform);
        }

        // The loop above only destroys the tag objects, so the dead entries are pruned here, after
        // the loop, because removing them inside the foreach would break its enumeration.
        _tags.RemoveAll((tag) => !tag.IsPresent());
    }

	/// <summary>
	/// World-space offset of 3 units straight up, used as a second probe point when the target
	/// itself projects outside the frame.
	/// </summary>
	static readonly Vector3 LABEL_SHIFT = 3.0f*Vector3.up;

    public MissionTag Add(Transform t)
    {
        var tag = new MissionTagObject(t, MissionTagPrefab, transform);
        _tags.Add(tag);
        return tag;
    }

    public void Remove(Transform t)
    {
        foreach (var missionTag in _tags)
        {
            var tag = missionTag as MissionTagObject;

            // Only MissionTagObject carries a target transform, so any other MissionTag subtype is
            // never matched here.
            if ((tag != null) && (tag._t == t))
            {
                missionTag.Destroy();
                // Removing inside the foreach is only possible because the method returns at once,
                // before the enumerator advances; this also means only the first tag matching t is
                // removed.
                _tags.Remove(missionTag);

                return;
            }
        }
    }


    /// <summary>
    /// Base for a HUD tag. A subclass supplies the world point to follow and the liveness test, and
    /// the base owns the instantiated prefab, its icon, the arrow and the distance label.
    /// </summary>
    abstract public class MissionTag
    {
        GameObject _go;
        Transform _transform;
        Vector3 _pos;
        SpriteText _distance;
        PackedSprite _icon;
        int _cachedDistInt;
        bool _isPulse;
        GameObject _arrow;
        bool _arrowIsHidden;
        Color _normalColor;
        Color _transparentColor;

        abstract public bool IsPresent();
        abstract public Vector3 GetPointPos();

        /// <summary>
        /// The tag starts half transparent; HideArrow or SetPulse switch it to the icon's full
        /// color.
        /// </summary>
        public MissionTag(GameObject prefab, Transform holder)
        {
            _go = Object.Instantiate(prefab) as GameObject;
            World.HUD.RegisterElement(_go);
            _go.active = true;
            _go.SetActiveRecursively(true);

            var iconMan = Utils.FindComponent<PackedSprite>(_go.transform, "Icon_Man");
            var iconBomb = Utils.FindComponent<PackedSprite>(_go.transform, "Icon_Bomb");

            // Bomber and Defuse objectives show the bomb icon, and every other objective shows the
            // man icon; the unused icon is deactivated.
            if (Singleton.Objective.Type == ObjectiveType.Bomber ||
                Singleton.Objective.Type == ObjectiveType.Defuse)
            {
                _icon = iconBomb;
                iconMan.gameObject.SetActiveRecursively(false);
            }
            else
            {
                _icon = iconMan;
                iconBomb.gameObject.SetActiveRecursively(false);
            }

            _transform = _go.transform;
            _transform.parent = holder;
            _pos = Vector3.zero;
            _transform.localPosition = _pos;
            _distance = _go.transform.FindChild("Distance").GetComponent<SpriteText>();
            _distance.Text = string.Empty;

            _arrow = Utils.FindObject(_go, "Empty");

            // int.MinValue never equals a floored real distance, so the first Update always writes
            // the label text.
            _cachedDistInt = int.MinValue;
            _normalColor = _transparentColor = _icon.Color;
            // Only the alpha differs from the normal color, so the tag dims without changing hue.
            _transparentColor.a = 0.5f;
            SetColor(_transparentColor);
        }


        void SetColor(Color newColor)
        {
            if (_go == null)
            {
                return;
            }

            _icon.SetColor(newColor);

            var arrow = _arrow.transform.FindChild("Arrow").GetComponent<PackedSprite>();
            arrow.SetColor(newColor);
            
            var textColor = _distance.Color;
            textColor.a = newColor.a;
            _distance.SetColor(textColor);

        }

        /// <summary>
        /// Mathf.Acos returns 0 to 180 degrees, so with the input passed by Update neither loop
        /// runs.
        /// </summary>
        float NormalizeAngle(float angle)
        {

            while (angle > 180.0f)
                angle -= 180.0f;

            while (angle < -180.0f)
                angle += 180.0f;

            return angle;
        }


        /// <summary>
        /// Returns true when ClipPosition had to move the point onto the screen frame. In that case
        /// hudPosition is the clamped position rather than the true projection.
        /// </summary>
        public bool WorldToHUD(Vector3 pointPos, ref Vector3 hudPosition)
        {
            var isZPositive = HUD_Utils.WorldToHUD(pointPos, ref hudPosition);
            var result = ClipPosition(isZPositive, ref hudPosition);
            return result;
        }

        public void Update(Transform playerTransform)
        {
            var pointPos = GetPointPos();
            // A false result means the target projects inside the frame and _pos is its true HUD
            // position.
            var result = WorldToHUD(pointPos, ref _pos);

            if (!result)
            {
                var pos = _pos;
                // Tries the point 3 units above the target. If that probe lands outside, the
                // original point is clamped as if it were behind the camera. Otherwise the probe's
                // position is used, so the label sits above the target.
                result = WorldToHUD(pointPos + LABEL_SHIFT, ref pos);
                if (result)
                {
                    ClipPosition(false, ref _pos);
                }
                else
                {
                    _pos = pos;
                } 
            }

            _transform.localPosition = _pos;

            float angle = 0;

            if (result)
            {
                _arrow.SetActiveRecursively(true);
                // The y axis is negated so the angle is measured from straight down. Acos of the
                // normalized y gives an unsigned angle, and the sign of x decides left or right.
                // For example, a position at (100, 0) gives n = (100, 0), acos(0) = 90 degrees,
                // and since x is positive the angle stays at 90.
                var n = new Vector2(_pos.x, -_pos.y);
                angle = NormalizeAngle(Mathf.Acos(n.normalized.y) * Mathf.Rad2Deg);
                if (_pos.x < 0)
                    angle = -angle;
            }
            else
            {
                // While the arrow is not hidden, an on-screen tag keeps whatever arrow state it
                // last had; only its rotation is reset to zero.
                if (_arrowIsHidden)
                {
                    _arrow.SetActiveRecursively(false);
                }
            }
            _arrow.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);

            float dist = Vector3.Distance(playerTransform.position, pointPos);
            int distInt = Mathf.FloorToInt(dist);

            if (_cachedDistInt != distInt)
            {
                _cachedDistInt = distInt;
                _distance.Text = string.Format("{0} m", _cachedDistInt);
            }

            // A tag clamped to the edge is drawn at 0.75 scale and a tag over its target at full
            // scale.
            _transform.localScale = (result ? OFF_SIZE : NORMAL_SIZE) * Vector3.one;

            if (_isPulse)
            {
                const float PULSE_AMPLITUDE = 0.2f;
                const float PULSE_FREQUENCY = 5f;
                // Scale oscillates between 0.8 and 1.2 times the base, at 5 radians per second of
                // game time.
                var pulse = 1f + Mathf.Sin(Time.time * PULSE_FREQUENCY) * PULSE_AMPLITUDE;
                _transform.localScale *= pulse;
            }
        }

        public void SetPulse(bool isPulse)
        {
            _isPulse = isPulse;
            HideArrow();
        }

        public void HideArrow()
        {
            _arrowIsHidden = true;
            SetColor(_normalColor);
        }

        /// <summary>
        /// Pushes pos onto a frame inside the screen and returns true if it moved. The half-extents
        /// start at half the EZ screen size minus (7.5, 18), and 10 percent of that is taken off
        /// again. For a 480 by 320 screen this gives (232.5, 142), then (209.25, 127.8). Corners
        /// are rounded by an ellipse whose radii are half those extents.
        /// </summary>
        bool ClipPosition(bool isZPositive, ref Vector3 pos)
        {
            bool result = false;
            Vector2 deltaScreenBorderPos = new Vector2(7.5f,18.0f);
            Vector2 screenBorderPos = new Vector2(GUIUtils.GetEZWidth(), GUIUtils.GetEZHeight()) / 2 - deltaScreenBorderPos;
            Vector2 correctionScreenBorderPos = screenBorderPos / 10f;
            screenBorderPos -= correctionScreenBorderPos;

            Vector2 ellipseRadii = screenBorderPos * 0.5f;
            Vector2 signPos = new Vector2(Mathf.Sign(pos.x), Mathf.Sign(pos.y));

            // Each coordinate clamp scales the other coordinate by the same ratio, so the point
            // slides along its ray from the HUD centre. A point behind the camera (isZPositive
            // false) is always forced to the edge.
            if (pos.x > screenBorderPos.x || pos.x < -screenBorderPos.x || isZPositive == false)
            {
                pos.y *= signPos.x * screenBorderPos.x / pos.x;
                pos.x = signPos.x * screenBorderPos.x;
                result = true;
            }

            if (pos.y > screenBorderPos.y || pos.y < -screenBorderPos.y || isZPositive == false)
            {

                pos.x *= signPos.y * screenBorderPos.y / pos.y;

                pos.y = signPos.y * screenBorderPos.y;;
                result = true;
            }

            // After the y clamp on a behind-camera point, x can exceed the frame again, so it is
            // clamped a second time.
            if (isZPositive == false)
            {
                if (pos.x > screenBorderPos.x || pos.x < -screenBorderPos.x)
                {
                    pos.y *= signPos.x * screenBorderPos.x / pos.x;
                    pos.x = signPos.x * screenBorderPos.x;
                }
            }

            // Only points in one of the four corner regions, beyond both ellipse radii, are tested
            // against the corner ellipse.
            if ((pos.x > ellipseRadii.x && pos.y > ellipseRadii.y) ||
                (pos.x > ellipseRadii.x && pos.y < -ellipseRadii.y) ||
                (pos.x < -ellipseRadii.x && pos.y > ellipseRadii.y) ||
                (pos.x < -ellipseRadii.x && pos.y < -ellipseRadii.y))
            {
                // The ellipse centre is moved into the point's own quadrant, at (±rx, ±ry).
                ellipseRadii.x *= signPos.x;
                ellipseRadii.y *= signPos.y;

                var addToEllipse = (pos.x - ellipseRadii.x) * (pos.x - ellipseRadii.x) / (ellipseRadii.x * ellipseRadii.x) +
                                   (pos.y - ellipseRadii.y) * (pos.y - ellipseRadii.y) / (ellipseRadii.y * ellipseRadii.y);

                if (addToEllipse > 1f)
                {
                    var a = pos.x * ellipseRadii.y;
                    var b = pos.y * ellipseRadii.x;
                    // Both coordinates are scaled by the same factor l, so the corner point is
                    // pulled in along its ray toward the HUD centre.
                    var l = Mathf.Abs(ellipseRadii.x * ellipseRadii.y * (a + b + signPos.x * signPos.y * Mathf.Sqrt(2 * a * b)) / (a * a + b * b));

                    pos.x *= l;
                    pos.y *= l;
                    result = true;
                }
            }

            return result;
        }

        public void Destroy()
        {
            // The element is unregistered from the HUD before the GameObject is destroyed.
            World.HUD.UnregisterElement(_go);
            Object.Destroy(_go);
        }
    }

    /// <summary>
    /// A tag that follows a scene Transform. It counts as gone once Unity reports that transform as
    /// destroyed, through its overloaded null comparison.
    /// </summary>
    class MissionTagObject : MissionTag
    {
        public Transform _t;

        public MissionTagObject(Transform t, GameObject prefab, Transform holder) : base(prefab, holder)
        {
            _t = t;
        }

        public override bool IsPresent()
        {
            return _t != null;
        }

        public override Vector3 GetPointPos()
        {
            return _t.position;
        }
    }
}
