/*
 * Shows a SessionM badge with the unclaimed achievement count and opens the SessionM portal from a
 * button. Start hooks the button and hides the badge; each Update polls user info, hiding the
 * badge for opted-out users or passing the count to SSMCount, which shows or hides it.
 */
using UnityEngine;
using Zenmetor.Plugins.AAds;
using Zenmetor.Plugins.AAds.SessionM;

public class SSMBehavior : MonoBehaviour
{
	public SpriteText _ssmCountText;
	
	private int ssmCount = -1;
	public int SSMCount
	{
		get { return ssmCount; }
		set
		{
			// Unchanged values return early so the text and activation are not reset every frame;
			// the initial -1 makes the first real count go through.
			if(ssmCount == value) {
				return;
			}
			ssmCount = value;
			if(ssmCount == 0)
			{
				_ssmTextObject.SetActiveRecursively(false);
			}
			else
			{
				_ssmCountText.Text = ssmCount.ToString();
				_ssmTextObject.SetActiveRecursively(true);
			}
		}
	}
	public UserInfo user;
	public GameObject _ssmTextObject;
	public UIButton _smbClick;
	
	void smLaunch ()
	{
		SessionMFacade.LaunchPortal ();
	}
	// Use this for initialization
	void Start ()
	{
		GUIUtils.HookButton (_smbClick, smLaunch, true);
		_ssmTextObject.SetActiveRecursively(false);
	}
	
	// Update is called once per frame
	void Update ()
	{
		user = SessionMFacade.GetUserInfo();
		if ( user.IsOptedOut ) {
			_ssmTextObject.SetActiveRecursively(false);
		}
		else
			SSMCount = user.UnclaimedAchievementCount;
	}
}
