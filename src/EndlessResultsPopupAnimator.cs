/*
 * Slides four groups of the results popup in from the left. EndlessResultsPopup calls AfterStart
 * at the end of its Start. When GUI effects are on, AfterStart pushes each group far left at a
 * staggered offset. It then waits for the parent popup to come on top, or starts at once if there
 * is no parent popup. From then on, Update scales each x toward 0 every frame by a per-group
 * factor.
 */
using UnityEngine;

public class EndlessResultsPopupAnimator : MonoBehaviour
{
	#region Members
	
	public Transform animatedGroup1;
	public Transform animatedGroup2;
	public Transform animatedGroup3;
	public Transform animatedGroup4;
	
	private PopupWindow _parentPopup;
	
	/// <summary>
	/// While true, Update leaves every group where it is; it stays true when GUI effects are off.
	/// </summary>
	bool WaitingForStart = true;
	
	#endregion // Members
	
	#region Methods
	
	/// <summary>
	/// Walks up the parent chain and returns the first PopupWindow found, or null if there is none.
	/// </summary>
	PopupWindow FindParentPopup()
	{
		for (Transform t = transform.parent; null != t; t = t.parent)
		{
			PopupWindow ret = t.gameObject.GetComponent<PopupWindow>();
			if (null != ret)
			{
				return ret;
			}
		}
		return null;
	}
	
	void Awake()
	{
		if (null == animatedGroup1)
		{
			Debug.LogError("EndlessResultsPopupAnimator can't find animatedGroup1");
		}
		
		if (null == animatedGroup2)
		{
			Debug.LogError("EndlessResultsPopupAnimator can't find animatedGroup2");
		}
		
		if (null == animatedGroup3)
		{
			Debug.LogError("EndlessResultsPopupAnimator can't find animatedGroup3");
		}
		
		if (null == animatedGroup4)
		{
			Debug.LogError("EndlessResultsPopupAnimator can't find animatedGroup4");
		}
	}
	
	public void AfterStart()
	{
		if ( !Singleton.Quality.GUIEffects )
		{
			return;
		}
		
		// Farther groups start farther out and shrink more slowly. After ten frames, group 1 is at
		// about -2000 × 0.6^10 ≈ -12, while group 4 is at -20000 × 0.81^10 ≈ -2432.
		SetTransformX(animatedGroup1, -2000);
		SetTransformX(animatedGroup2, -8000);
		SetTransformX(animatedGroup3, -14000);
		SetTransformX(animatedGroup4, -20000);
		
		_parentPopup = FindParentPopup();
		
		if (null == _parentPopup)
		{
			StartAnimation();
		}
		else
		{
			_parentPopup.AddOnOnTopDelegate(StartAnimation);
		}
	}
	
	void StartAnimation()
	{
		WaitingForStart = false;
	}
	
	float GetTransformX(Transform tr)
	{
		return tr.localPosition.x;
	}
	
	void SetTransformX(Transform tr, float x)
	{
		tr.localPosition = new Vector3(x, tr.localPosition.y, tr.localPosition.z);
	}
	
	void Update()
	{
		if (WaitingForStart)
		{
			return;
		}
		
		SetTransformX(animatedGroup1, GetTransformX(animatedGroup1) * 0.6f);
		SetTransformX(animatedGroup2, GetTransformX(animatedGroup2) * 0.67f);
		SetTransformX(animatedGroup3, GetTransformX(animatedGroup3) * 0.74f);
		SetTransformX(animatedGroup4, GetTransformX(animatedGroup4) * 0.81f);
	}
	
	#endregion // Methods
}
