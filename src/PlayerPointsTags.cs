/*
 * Adds a PlayerPointTag to each attack-type PlayerPoint under this object and turns screen taps
 * into move orders. Init resolves the tag layer, creates the tags hidden, and subscribes OnInput
 * to the HUD's full-screen button. A tap that passes the player-state checks is raycast only
 * against the tag layer; if the hit point is Reachable, the player is sent there and a sound
 * plays. ShowReacheableTags shows the tags of reachable or blocked attack points and respects the
 * disabled flag, the input lock and the front limit set by SetMaxFrontToShow.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerPointsTags : MonoBehaviour
{
	public GameObject TagObjectPrefab;
	
	private const string PLAYER_POS_LAYER_NAME = "PlayerPositionTag";
	
	private int _playerPosLayer;
	private int _playerPosLayerMask;
	private bool _disabled;
	private List<PlayerPointTag> _playerPointTags = new List<PlayerPointTag>();
	private int _maxFrontToShow = -1;
	
	public void Init()
	{
		_playerPosLayer = LayerMask.NameToLayer(PLAYER_POS_LAYER_NAME);
		// The mask has only the tag layer's bit set, so the tap raycast ignores all other
		// colliders.
		_playerPosLayerMask = 1 << _playerPosLayer;
		InitTags();

		World.HUD.FullScreenButton.AddInputDelegate(OnInput);
	}

	void OnInput(ref POINTER_INFO ptr)
	{
		// Taps are ignored while the player is throwing, in knife mode with knife buttons on
		// screen, switching view or reloading.
		if (World.PlayerController.ThrowingGrenade)
		{
			return;
		}
		if (World.PlayerController.IsInKnifeMode && 0 < World.Instance.KnifeAttackButtonsPos.Count)
		{
			return;
		}
		if (World.PlayerController.SwitchingView)
        {
            return;
		}
        if (World.PlayerController.Reloading)
        {
            return;
		}
		// Only tap events trigger a move; all other pointer events are ignored.
		switch (ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.TAP:
			CheckScreenPos(ptr.devicePos);
			break;
		}
	}
	
	void OnDestroy()
    {
        TagObjectPrefab = null;
        _playerPointTags.Clear();
        _playerPointTags = null;
        if (World.Instance != null && World.HUD != null)
        {
            World.HUD.FullScreenButton.RemoveInputDelegate(OnInput);
        }
    }
	
	private void InitTags()
	{
		PlayerPoint[] playerPoints = GetComponentsInChildren<PlayerPoint>();
		foreach(PlayerPoint point in playerPoints)
		{
			if (PlayerPoint.EType.Attack == point.Type)
			{
				PlayerPointTag tag = point.gameObject.AddComponent<PlayerPointTag>();
				tag.Init(TagObjectPrefab, _playerPosLayer, point);
				_playerPointTags.Add(tag);
			}
		}
		HideAllTags();
	}
	
	private void CheckScreenPos(Vector3 pos)
	{
	    Ray ray = Camera.main.ScreenPointToRay(pos);
	    Debug.DrawRay(ray.origin, ray.direction, Color.red, 1);
	    RaycastHit hitInfo;
	    if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, _playerPosLayerMask))
	    {
	        // From here on, the code expects the hit collider to belong to a tag that sits on a
	        // PlayerPoint.
	        var tag = PlayerPointTag.FromCollider(hitInfo.collider);
	        var point = tag.GetComponent<PlayerPoint>();
	        if (PlayerPoint.EReachableType.Reachable == point.ReachableType)
	        {
	            // The second argument is true only when the tag shows the Unsafe state and unsafe
	            // display is allowed.
	            World.PlayerController.FindPathAndMoveTo(point, TagState.Unsafe == tag.State && PlayerPointTag.CanShowUnsafeState());
		        AudioClip sound = World.HUD.MoveToCoverSound;
		        if (null != sound)
		        {
			        Singleton.Sound.Play(sound);
		        }
	        }
	    }
	}
	
	public void SetDisabled(bool disabled)
	{
		_disabled = disabled;
		if (_disabled)
		{
			HideAllTags();		
		}
		else
		{
			ShowReacheableTags();		
		}
	}
	
	public void SetMaxFrontToShow(int front)
	{
		_maxFrontToShow = front;
	}
	
	public void HideAllTags()
	{
		foreach(PlayerPointTag tag in _playerPointTags)
		{
			tag.Visible = false;
		}
	}
	
	public void ShowReacheableTags()
	{
		if(_disabled)
		{
			return;		
		}
		// Every tag is hidden first, so only the current reachable set is shown afterwards.
		HideAllTags();
		if (World.PlayerInputLocked)
		{
			return; // dont show position tag by tap while in cutscene
		}
		foreach(PlayerPoint point in World.PlayerPointsController.AttackPoints)
		{
			if (point.IsReachable || point.IsBlocked)
			{
				point.GetComponent<PlayerPointTag>().Visible = true;
			}
			// The limit applies after the visibility check and only when it is positive; the
			// default -1 or 0 shows every front. For example, a limit of 2 hides a reachable point
			// on front 3.
			if (_maxFrontToShow > 0 && point.Front > _maxFrontToShow)
			{
				point.GetComponent<PlayerPointTag>().Visible = false;			
			}
		}
	}
}
