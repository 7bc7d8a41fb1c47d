/*
 * Drives two on-screen tutorial arrows, the in-game message line and one audio source for the
 * tutorial steps. Awake finds the child transforms Arrow01 and Arrow02 and the AudioSource, then
 * hides both arrows. PointArrowTo places an arrow on an edge or corner of a HUD element's collider
 * bounds, rotates it, and stores its rest position and bob direction. Update then bobs each active
 * arrow around that rest position every frame. Arrow IDs 1 and 2 pick the per-arrow fields through
 * small switch helpers; any other ID gets null or Vector3.zero from the getters and is ignored by
 * the setters.
 */
using Zenmetor.Localization;
using UnityEngine;

public class TutorialView : MonoBehaviour {
	/// <summary>
	/// Cycles per second: UpdateArrowAnimation multiplies this by 2π, so one full bob takes 1 / 1.5
	/// ≈ 0.67 s.
	/// </summary>
	const float ARROWANIMATION_FREQUENCY = 1.5f;
	/// <summary>
	/// Scales the bob: 0.5 * 5 * (1 - sin), with the last factor between 0 and 2, moves the arrow 0
	/// to 5 units along its animation vector.
	/// </summary>
	const float ARROWANIMATION_AMPLITUDE = 5f;

	AudioSource _sound;

	Transform _arrow01Transform;
	Vector3 _arrow01DefPosition;

	Transform _arrow02Transform;
	Vector3 _arrow02DefPosition;

	Vector3 _arrow01TransformAnimationVector;
	Vector3 _arrow02TransformAnimationVector;

	/// <summary>
	/// Public entry point that only reorders the arguments for the private overload.
	/// </summary>
	public void PointArrowTo(int arrowID, string HUDElementName, SpriteRoot.ANCHOR_METHOD anchor) {
		PointArrowTo(HUDElementName, anchor, arrowID);
	}

	public void HideArrows() {
		HideArrow(1);
		HideArrow(2);
	}

	public void HideArrow(int arrowID) {
		ArrowTransform(arrowID).gameObject.active = false;
	}

	Transform ArrowTransform(int arrowID) {
		switch (arrowID) {
			case 1:
				return _arrow01Transform;
			case 2:
				return _arrow02Transform;
		}
		return null;
	}

	Vector3 ArrowAnimationVector(int arrowID) {
		switch (arrowID) {
			case 1:
				return _arrow01TransformAnimationVector;
			case 2:
				return _arrow02TransformAnimationVector;
		}
		return Vector3.zero;
	}

	void SetArrowAnimationVector(int arrowID, Vector3 animationVeector) {
		switch (arrowID) {
			case 1:
				_arrow01TransformAnimationVector = animationVeector;
				break;
			case 2:
				_arrow02TransformAnimationVector = animationVeector;
				break;
		}
	}

	Vector3 ArrowDefPosition(int arrowID) {
		switch (arrowID) {
			case 1:
				return _arrow01DefPosition;
			case 2:
				return _arrow02DefPosition;
		}
		return Vector3.zero;
	}

	void SetArrowDefPosition(int arrowID, Vector3 defPosition) {
		switch (arrowID) {
			case 1:
				_arrow01DefPosition = defPosition;
				break;
			case 2:
				_arrow02DefPosition = defPosition;
				break;
		}
	}

	/// <summary>
	/// Returns a unit vector in the XY plane at (angle - 45) degrees. For example, 225 gives 180°
	/// and so (-1, 0, 0); 90 gives 45° and so about (0.707, 0.707, 0).
	/// </summary>
	Vector3 GetCorrrectArrowVectorByAngle(float angle){
		angle -= 45;
		return new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0);
	}

	/// <summary>
	/// The HUD element must have a Collider, because its bounds set the placement. An anchor
	/// missing from the switch leaves the arrow at the bounds center and keeps its previous
	/// rotation and animation vector.
	/// </summary>
	void PointArrowTo(string HUDElementName, SpriteRoot.ANCHOR_METHOD anchor, int arrowID) {
		Transform arrowTransform = ArrowTransform(arrowID);
		GameObject element = World.HUD.ElementByName(HUDElementName);
		Debug.Log(element);
		Collider elementCollider = element.GetComponent<Collider>();

		// Starts at the bounds center; each case then adds half-extents to reach the chosen edge
		// or corner.
		arrowTransform.position = elementCollider.bounds.center;

		float elementHalfWidth = elementCollider.bounds.extents.x;
		float elementHalfHeight = elementCollider.bounds.extents.y;

		switch (anchor) {
			case SpriteRoot.ANCHOR_METHOD.MIDDLE_LEFT:
				arrowTransform.position += new Vector3(-elementHalfWidth, 0, 0);
				arrowTransform.localRotation = Quaternion.AngleAxis(225, Vector3.forward);
				SetArrowAnimationVector(arrowID, GetCorrrectArrowVectorByAngle(225));
				break;
			case SpriteRoot.ANCHOR_METHOD.UPPER_RIGHT:
				arrowTransform.position += new Vector3(elementHalfWidth, elementHalfHeight, 0);
				arrowTransform.localRotation = Quaternion.AngleAxis(90, Vector3.forward);
				SetArrowAnimationVector(arrowID, GetCorrrectArrowVectorByAngle(90));
				break;
			case SpriteRoot.ANCHOR_METHOD.UPPER_LEFT:
				arrowTransform.position += new Vector3(-elementHalfWidth, elementHalfHeight, 0);
				arrowTransform.localRotation = Quaternion.AngleAxis(180, Vector3.forward);
				SetArrowAnimationVector(arrowID, GetCorrrectArrowVectorByAngle(180));
				break;
			case SpriteRoot.ANCHOR_METHOD.UPPER_CENTER:
				arrowTransform.position += new Vector3(0, elementHalfHeight, 0);
				arrowTransform.localRotation = Quaternion.AngleAxis(135, Vector3.forward);
				SetArrowAnimationVector(arrowID, GetCorrrectArrowVectorByAngle(135));
				break;
			case SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER:
				arrowTransform.position += new Vector3(0, -elementHalfHeight, 0);
				arrowTransform.localRotation = Quaternion.AngleAxis(315, Vector3.forward);
				SetArrowAnimationVector(arrowID, GetCorrrectArrowVectorByAngle(315));
				break;
			case SpriteRoot.ANCHOR_METHOD.BOTTOM_LEFT:
				arrowTransform.position += new Vector3(-elementHalfWidth, -elementHalfHeight, 0);
				arrowTransform.localRotation = Quaternion.AngleAxis(270, Vector3.forward);
				SetArrowAnimationVector(arrowID, GetCorrrectArrowVectorByAngle(270));
				break;
			case SpriteRoot.ANCHOR_METHOD.BOTTOM_RIGHT:
				arrowTransform.position += new Vector3(elementHalfWidth, -elementHalfHeight, 0);
				arrowTransform.localRotation = Quaternion.AngleAxis(0, Vector3.forward);
				SetArrowAnimationVector(arrowID, GetCorrrectArrowVectorByAngle(0));
				break;
		}
		// Stored after the anchor offset so that the bob in UpdateArrowAnimation swings out from
		// this point.
		SetArrowDefPosition(arrowID, arrowTransform.position);
		// Activated last. UpdateArrowAnimation skips inactive arrows, so bobbing begins from the
		// stored position on the following Update.
		arrowTransform.gameObject.active = true;
	}

	/// <summary>
	/// Write-only. The queue is cleared first so earlier messages do not stay on screen; assigning
	/// null only clears it, which is what Init and HideAll use.
	/// </summary>
	public string Message {
		set {
			World.HUD.ClearInGameMessageQueue();
			if (value != null) {
				World.HUD.ShowInGameMessage(value);
			}
		}
	}

	/// <summary>
	/// Stops before swapping the clip. The `as` cast leaves the clip null if the loaded asset is
	/// not an AudioClip.
	/// </summary>
	public void PlaySound(string soundFilename){
		_sound.Stop();
		_sound.clip = Zenmetor.AssetBundles.AssetBundles.Load(soundFilename) as AudioClip;
		_sound.Play();
	}

	public bool SoundPlaying{
		get{ return _sound.isPlaying;}
	}

	/// <summary>
	/// Reports 0 when no clip has been assigned yet.
	/// </summary>
	public float SoundDuration{
		get{
			return _sound.clip != null ? _sound.clip.length : 0f;
		}
	}

	public void Init() {
		Message = null;
	}

	public void HideAll(){
		HideArrows();
		Message = null;		
	}

	/// <summary>
	/// CollectComponents must run first, because HideArrow dereferences the arrow transforms it
	/// fills in.
	/// </summary>
	void Awake () {
		CollectComponents();
		HideArrows();
	}

	void CollectComponents() {
		_arrow01Transform = Utils.FindTransform(transform, "Arrow01");	
		_arrow02Transform = Utils.FindTransform(transform, "Arrow02");	
		_sound = GetComponent<AudioSource>();
	}

	void UpdateArrowAnimation(int arrowID) {
		if (!ArrowTransform(arrowID).gameObject.active) {
			return;
		}
		// Worked values: at Time.time 0, sin is 0, so the offset is 2.5 units; a quarter period
		// later (1/6 s) sin is 1 and the arrow sits at rest; at three quarters of a period sin is
		// -1 and the offset reaches its 5-unit maximum.
		ArrowTransform(arrowID).position = ArrowDefPosition(arrowID) + 0.5f * ArrowAnimationVector(arrowID) * ARROWANIMATION_AMPLITUDE * (1 - Mathf.Sin(Time.time * ARROWANIMATION_FREQUENCY * 2 * Mathf.PI));
	}

	void Update () {
		UpdateArrowAnimation(1);
		UpdateArrowAnimation(2);
	}
}
