/*
 * Fills the dialog shown when a challenge is completed. Awake locates the text fields and, outside
 * the tutorial and when Facebook is available, adds a share button. SetData must be called before
 * the texts can be filled. On the first Update the OK button is moved opposite the share button,
 * and the completion sound plays once, when the parent PopupWindow reports that it is on top.
 */
using UnityEngine;

public class ChallengeCompleteDialog : MonoBehaviour
{
  public AudioClip ChallengeCompletedSound;
  private bool _soundAlreadyBeen;
  
  Challenge   _challenge                = null;

  SpriteText  _challengeNameText        = null;
  SpriteText  _challengeDescriptionText = null;
  SpriteText  _softCurrencyRewardText   = null;
  SpriteText  _starsRewardText          = null;

  Transform _facebookButtonOffset = null;
  Transform _OKButton             = null;
 
  /// <summary>
  /// Makes the OK button move only once, on the first frame.
  /// </summary>
  bool _firstUpdate = true;

  void Awake()
  {    
    _challengeNameText        = Utils.FindComponent<SpriteText>(transform, "ChallengeNameText");
    _challengeDescriptionText = Utils.FindComponent<SpriteText>(transform, "ChallengeDescriptionText");
    _softCurrencyRewardText   = Utils.FindComponent<SpriteText>(transform, "ScRewardText");
    _starsRewardText          = Utils.FindComponent<SpriteText>(transform, "StarRewardText");
    _facebookButtonOffset     = Utils.FindTransform(transform, "FacebookShareButtonOffset");
    
    InitFacebookButton();
  }
  /// <summary>
  /// Must come after Awake, because FillFields writes into the text components that Awake finds.
  /// </summary>
  public void SetData(Challenge challenge)
  {
    _challenge = challenge;
    
    FillFields();
  }
  void FillFields()
  {    
    _challengeNameText.Text        = _challenge.NameLocalized.ToUpper();
    _challengeDescriptionText.Text = "\"" + _challenge.DescLocalized + "\"";
    _softCurrencyRewardText.Text   = "+" + _challenge.RewardSoftCurrency;
    _starsRewardText.Text          = "+" + _challenge.RewardStars;
  }

  void InitFacebookButton()
  {
    if (Singleton.Tutorial.InProgress || !FacebookManager.IsAvailable()) 
      return;

    FacebookShareButton.Create(_facebookButtonOffset, OnFacebookShareButtonPressed);
  }   
    
  /// <summary>
  /// Shares the localized name shown in the dialog, while analytics receives the challenge's
  /// internal Name.
  /// </summary>
  bool OnFacebookShareButtonPressed()
  {  
    Analytics.ChallengeCompleteFacebookSharePressed(_challenge.Name.ToUpper());

    return FacebookManager.PostChallengeMessageToWall(_challengeNameText.Text);
  }
  
  void Update()
  {
    if (_firstUpdate)
    {
      _firstUpdate = false;
      
      if (FacebookManager.IsAvailable()) 
        MoveOKButton();    
    }
    // Requires the parent object to carry a PopupWindow. The flag keeps the sound from replaying
    // on later frames.
    if (!_soundAlreadyBeen && transform.parent.gameObject.GetComponent<PopupWindow>().AmIOnTop)
    {
      Singleton.Sound.Play(ChallengeCompletedSound);
      _soundAlreadyBeen = true;
    }
  }

   /// <summary>
   /// Mirrors the share button's offset across x. For example, an offset x of 120 puts the OK
   /// button at x = -120.
   /// </summary>
   void MoveOKButton()
  {    
    _OKButton = Utils.FindTransform(transform.parent, "OKButton");
    
    Vector3 pos = _facebookButtonOffset.localPosition;
    pos.x = -pos.x;    
    _OKButton.gameObject.transform.localPosition = pos;
  }
}
