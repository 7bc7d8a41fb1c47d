/*
 * Plays a scripted two-party video-call scene. InitAndStart builds the on-screen elements through
 * one TGUIAnimator, schedules their keyframes, plays the ring sound and sets the step to START.
 * Update then drives a state machine each frame. START advances the animation for four seconds.
 * VOICE plays the configured clips one after another while a level bar and an elapsed-time label
 * follow them. FINISH starts a one-second fade, and WAITINGOFREND counts it down before calling
 * the finish callback. OnQuitButtonClick, hooked to the full-screen button, cuts the sequence
 * short by forcing FINISH. InitAndStart must run before Update, since even in NOSTEP Update reads
 * the panel element that InitAndStart creates.
 */
using System;
using UnityEngine;
using Zenmetor.AssetBundles;

public class AnimatedSkype : MonoBehaviour
{
	
	/// <summary>
	/// Describes the other party: the display name, the image resource, and the UV rectangle (left,
	/// top, width, height) applied to that image while it sits in its small frame, before the zoom
	/// keys change it.
	/// </summary>
	public struct EnemyParameters
	{
		//enemy name
		public string Name;
		//enemy photo
		public string PictureName;
		public float Inituvw_left;
		public float Inituvw_top;
		public float Inituvw_width;
		public float Inituvw_height;
	}
	
	/// <summary>
	/// Update moves forward through NOSTEP, START, VOICE, FINISH, then WAITINGOFREND;
	/// OnQuitButtonClick can jump from any step to FINISH.
	/// </summary>
	private enum SkypeSteps
	{
		NOSTEP,
		START,
		VOICE,
		FINISH,
		WAITINGOFREND
	}

	System.Action _onSkypeFinished;
	
	TGUIAnimator _animator;
	
	AnimatedObject _blackBackground;
	AnimatedObject _griffinsGrayBorder;
	AnimatedObject _griffinsBlueRect;
	AnimatedObject _griffinsPhoto;
	
	AnimatedObject _enemiesGrayBorder;
	AnimatedObject _enemiesBlueRect;
	AnimatedObject _enemiesPhoto;
	AnimatedObject _greenPoint1;
	AnimatedObject _greenPoint2;
	AnimatedObject _greenPoint3;
	
	AnimatedObject _enemyNameLabel;
	AnimatedObject _griffinsNameLabel;
	AnimatedObject _redDialingLight;

	
	AnimatedObject _skypePanel;
	AnimatedObject _skypeTimer;
	AnimatedObject _amplifyBar;
	
	/// <summary>
	/// Peak level shown by the bar, in 0..1; it jumps up to any louder fragment and decays by 6%
	/// per frame.
	/// </summary>
	float _amplifyBarValue = 0.0f;
	
	/// <summary>
	/// Elapsed call time in seconds; -1 means VOICE has not started, and the timer label is kept at
	/// zero color.
	/// </summary>
	float _skypeTimerValie = -1.0f;
	/// <summary>
	/// Remaining fade-out time after FINISH; the finish callback is invoked once it reaches zero.
	/// </summary>
	float _onFinishedTimer = 0.0f;
	
	SkypeSteps skypeStep = SkypeSteps.NOSTEP;
	
	AudioClip AudioSkypeStart;
	AudioClip AudioSkypeVoice;
	AudioClip AudioSkypeFinish;
	
	string _enemyName;
	string _griffinsName;
	
	string[] _voiceFiles;
	/// <summary>
	/// Set to -1 on entering VOICE so that the first increment loads index 0.
	/// </summary>
	int _currentVoiceFile = 0;
	
	Sound _sound;
					
	
	void Update() 
	{
		if (skypeStep==SkypeSteps.START)
		{
			
			_animator.UpdateAnimation(Time.deltaTime);

			// The intro keys all end by 3.85 s (the last moves start at 3.4 s and last 0.45 s), so
			// at 4 s the layout is final and the animator is not advanced again until the
			// fade-out.
			if (_animator.PlayingTime >= 4.0f)
			{
				skypeStep = SkypeSteps.VOICE;
				_amplifyBar.SetColor(new Vector4(0.1f, 0.5f, 0.1f, 1.0f));
				_amplifyBar.SetSizeImmediately(0.0f,0.022f);
				_skypeTimerValie = 0.0f;
				_currentVoiceFile = -1;
			}
		}
		if (skypeStep==SkypeSteps.VOICE)
		{			
			// AudioSkypeVoice is still null on the first VOICE frame, so control falls through and
			// loads the first clip.
			if (null != AudioSkypeVoice && _sound.IsPlaying(AudioSkypeVoice))
			{
				float[] waveform = new float[30];
					
				// Takes a 30-sample window that ends 30 samples behind the play position; near the
				// clip start the offset is negative, and that frame leaves the bar untouched.
				int curTimeSamples = _sound.GetTimeSamples(AudioSkypeVoice) - 30;
				float curfragvolume = 0.0f;
				if (curTimeSamples >= 0)
				{
					AudioSkypeVoice.GetData(waveform, curTimeSamples);
				
				
					for (int i=0; i<waveform.GetLength(0); i++)
					{
						curfragvolume += Math.Abs(waveform[i]);
					}
					// The level is the sum of 30 absolute samples scaled by 0.1 and clamped to 1:
					// if every sample has magnitude 0.2, the sum is 6, the level 0.6 and the bar
					// 25.8 wide out of 43.
					curfragvolume *=0.1f;
				
					if (curfragvolume > 1.0f)
					{
						curfragvolume = 1.0f;	
					}
				
					if (_amplifyBarValue < curfragvolume)
					{
						_amplifyBarValue = curfragvolume;
					}
					
					_amplifyBar.SetSizeImmediately(43.0f*_amplifyBarValue,-4.0f);

					// The decay is applied after drawing, so a silent stretch shrinks the bar
					// geometrically, to about 54% after ten frames.
					_amplifyBarValue *= 0.94f;
				}
					
			}
			else if  (_currentVoiceFile < _voiceFiles.GetLength(0)-1)
			{
				// Runs only after the previous clip has stopped. With an empty voice list the
				// bound is -1, so the scene goes straight to FINISH.
				_currentVoiceFile++;
				AudioSkypeVoice = AssetBundles.Load(_voiceFiles[_currentVoiceFile]) as AudioClip;
				
				_sound.Play(AudioSkypeVoice);
			}
			else 
			{
				// After the last clip ends, the hang-up sound plays and the red light shows, the
				// same as a quit click during VOICE.
				skypeStep = SkypeSteps.FINISH;
				
				_sound.Play(AudioSkypeFinish);
				_redDialingLight.SetColor(1.0f, 1.0f, 1.0f, 0.7f);
			}
			
		}
		// This check follows the VOICE block, so a FINISH set there or by the quit button is
		// turned into the fade during the same frame.
		if (SkypeSteps.FINISH == skypeStep)
		{
			skypeStep = SkypeSteps.WAITINGOFREND;
			_animator.FadeOutAllElements(1.0f);
			_onFinishedTimer = 1.0f;
		}
		
		if (skypeStep==SkypeSteps.WAITINGOFREND)
		{
			_animator.UpdateAnimation(Time.deltaTime);
			
			_onFinishedTimer -= Time.deltaTime;
			if (_onFinishedTimer <= 0.0f)
			{
				_onSkypeFinished();
			}
		}
		
		if (skypeStep!=SkypeSteps.FINISH && skypeStep!=SkypeSteps.WAITINGOFREND)
		{
			// The timer label is touched only after the panel has mostly faded in (its color keys
			// run from 2.55 s to 3.0 s), and the label stays invisible until VOICE sets the value
			// to 0.
			if (_skypePanel.GetColor().x>0.8f)							
			{
				if (_skypeTimerValie>=0)
				{
					_skypeTimer.SetColor(_skypePanel.GetColor()*0.8f);
				}
				else
				{
					_skypeTimer.SetColor(Vector4.zero);
				}
				if (_skypeTimerValie>=0)
				{
					_skypeTimerValie += Time.deltaTime;
				}
				// Shows whole minutes and seconds: 75.3 s is displayed as 01:15.
				_skypeTimer.SetText(string.Format("{0:D2}:{1:D2}", ((int)_skypeTimerValie)/60, ((int)_skypeTimerValie)%60) );
			}		
		}
	}
	
	
	/// <summary>
	/// Stops the current clip and forces FINISH. The hang-up sound and red light are added only
	/// when a click interrupts VOICE. A click during the fade restarts its one-second countdown.
	/// </summary>
	public void OnQuitButtonClick()
	{
		if (_sound.IsPlaying(AudioSkypeVoice))
		{
			_sound.Stop(AudioSkypeVoice);
		}
		
		
		if (skypeStep == SkypeSteps.VOICE)
		{
			_sound.Play(AudioSkypeFinish);
			_redDialingLight.SetColor(1.0f, 1.0f, 1.0f, 0.7f);
		}
		skypeStep = SkypeSteps.FINISH;
	}

	/// <summary>
	/// The GameObject must carry EZScreenPlacement and Sound components and a child named
	/// FullScreenButton with a UIButton. The callback is invoked when the final fade-out ends.
	/// </summary>
	public void InitAndStart(string[] voiceFiles, string griffinName, EnemyParameters enemy, System.Action onSkypeFinished)
	{
		EZScreenPlacement screenPl = gameObject.GetComponent<EZScreenPlacement>();
		Camera cam = screenPl.renderCamera;
		
		Vector3 screensize = new Vector3(355.55f,200f,0.0f);
		if (null!=cam)
		{
			// The world point of the top-right screen pixel serves as the view's half-extent:
			// elements span -x..x and -y..y, and the field-of-view parameters get double that.
			// Without a camera, the fixed 355.55 by 200 fallback is used.
			screensize = screenPl.renderCamera.ScreenToWorldPoint(new Vector3(cam.pixelWidth,cam.pixelHeight ,0));
			AnimatedObject.SetFOVParams(screensize.x*2.0f, screensize.y*2.0f);
		}
		transform.localPosition = new Vector3(0.0f, 0.0f, 10.0f);
		
		_voiceFiles = voiceFiles;
		
		_griffinsName = griffinName;
		_enemyName = enemy.Name;
		
		_onSkypeFinished = onSkypeFinished;
		
		AudioSkypeStart = AssetBundles.Load("Assets/Sounds/Skype/skype_in.wav") as AudioClip;
		AudioSkypeFinish = AssetBundles.Load("Assets/Sounds/Skype/skype_out.wav") as AudioClip;
			
		_sound = gameObject.GetComponent<Sound>();
		
		
		GameObject newGo = new GameObject(name);
		newGo.transform.parent = transform;
		newGo.transform.localPosition = Vector3.zero;
		newGo.layer = gameObject.layer;
		
		
		GameObject quitButton = transform.FindChild("FullScreenButton").gameObject;
		UIButton quitUIButton = quitButton.GetComponent<UIButton>();
		
		GUIUtils.HookButton(quitUIButton,OnQuitButtonClick);
		
		
		_animator = new TGUIAnimator();
		
		
		// Starts fully transparent and covers the whole view; a key brings it to opaque black at
		// 0.8 s.
		_blackBackground = _animator.AddColorRect(gameObject, 
					-screensize.x, 
					screensize.y, 
					screensize.x*2, 
					-screensize.y*2, 
					new Vector4(0,0,0,0));
		

		_enemiesBlueRect = _animator.AddImage(gameObject,
		"BlueField.png",
		22.4f, 333.4f, 
		60.0f, -60.0f,
		Vector4.one);
		
		// Both photos start with zero color and are faded in by later keys; the blue fields
		// beneath them stay visible until 3.0 s.
		_enemiesPhoto = _animator.AddImage(gameObject,
			enemy.PictureName,
			22.4f, 333.4f, 
			60.0f, -60.0f,
			Vector4.zero);
		
		_enemiesPhoto.SetImageUVW(enemy.Inituvw_left,
			enemy.Inituvw_top,
			enemy.Inituvw_width,
			enemy.Inituvw_height);

		
		_enemiesGrayBorder = _animator.AddScalableImage(
		gameObject,
		"GrayFrame.png",
		22.4f, 333.4f, 
		60.0f, -60.0f, 4.0f,
		Vector4.one);
		
		_griffinsBlueRect = _animator.AddImage(gameObject,
		"BlueField.png",
		-81.4f, -266.6f, 
		60.0f, -60.0f,
		Vector4.one);
		
		_griffinsPhoto = _animator.AddImage(gameObject,
			"JackGriffinFull.png",
			-81.4f, -266.6f, 
			60.0f, -60.0f,
			Vector4.zero);
		_griffinsPhoto.SetImageUVW(0.24584718f,
			            0.0f,
			            0.5215947f,
			            0.84864867f);
		
		_griffinsGrayBorder = _animator.AddScalableImage(
		gameObject,
		"GrayFrame.png",
		-81.4f, -266.6f, 
		60.0f, -60.0f, 4.0f,
		Vector4.one);
		
		
		_greenPoint1 = _animator.AddImage(
		gameObject,
		"GreenDotLight.png",
		-13.5f, -2.5f, 
		5.0f, 5.0f,
		Vector4.zero);
		
		_greenPoint2 = _animator.AddImage(
		gameObject,
		"GreenDotLight.png",
		-2.5f, -2.5f, 
		5.0f, 5.0f,
		Vector4.zero);
		
		_greenPoint3 = _animator.AddImage(
		gameObject,
		"GreenDotLight.png",
		8.5f, -2.5f, 
		5.0f, 5.0f,
		Vector4.zero);
		
		_griffinsNameLabel = _animator.AddLabel(
		gameObject,
		_griffinsName,
		-62.0f, 36.0f, 
		10.0f,
		Vector4.zero);
		
		_enemyNameLabel = _animator.AddLabel(
		gameObject,
		_enemyName,
		81.77f, 36.0f, 
		10.0f,
		Vector4.zero);
		
		_enemyNameLabel.GetSpriteText().SetAnchor(SpriteText.Anchor_Pos.Middle_Right);

		_skypePanel = _animator.AddImage(
		gameObject,
		"Panel.png",
		-20.0f, -77.0f, 
		150.0f, -15.0f,
		Vector4.zero);
		
		_skypeTimer = _animator.AddLabel(
		gameObject,
		"00:00",
		88f, -84.5f, 
		12.0f,
		Vector4.zero);
		
		_amplifyBar = _animator.AddColorRect(
		gameObject,
		25.6f, -82.7f, 
		43.0f, -4.0f,
		new Vector4(0.1f, 0.5f, 0.1f, 0.0f));
		
		_redDialingLight = _animator.AddImage(
		gameObject,
		"RedGlow.png",
		-23.5f, -77.0f, 
		40.0f, -15.0f,
		Vector4.zero);

		

		// All keyframes are added between PrepareToAnimationAdding and FinishAnimationAdding;
		// leftTime is the running time cursor in seconds.
		_animator.PrepareToAnimationAdding();
		float leftTime = 0.0f;
		float timeAppear = 0.3f;
		float timeBlueRect = 0.2f;

		//full screen color rect
		_blackBackground.AddColorAnimKey(0, 0, 0, 0, leftTime);
		leftTime = 0.8f;
		_blackBackground.AddColorAAnimKey(1.0f, leftTime);

		// The frames hold position until 0.8 s. They reach their first heights at 1.1 s and meet
		// at 30 at 1.3 s.
		_griffinsGrayBorder.AddPositionAnimKey(leftTime);
		_griffinsBlueRect.AddPositionAnimKey(leftTime);
		_griffinsPhoto.AddPositionAnimKey(leftTime);
		
		_enemiesGrayBorder.AddPositionAnimKey(leftTime);
		_enemiesBlueRect.AddPositionAnimKey(leftTime);
		_enemiesPhoto.AddPositionAnimKey(leftTime);

//		photos and periods appearing
		leftTime += timeAppear;

		_griffinsGrayBorder.AddTopAnimKey(65.0f, leftTime);
		_griffinsBlueRect.AddTopAnimKey(65.0f, leftTime);
		_griffinsPhoto.AddTopAnimKey(65.0f, leftTime);
	

		_enemiesGrayBorder.AddTopAnimKey(-5.0f, leftTime);
		_enemiesBlueRect.AddTopAnimKey(-5.0f, leftTime);
		_enemiesPhoto.AddTopAnimKey(-5.0f, leftTime);

		
//		frames appearing
		leftTime += timeBlueRect;
		
		_griffinsBlueRect.AddTopAnimKey(30.0f, leftTime);
		_griffinsPhoto.AddTopAnimKey(30.0f, leftTime);
		_griffinsGrayBorder.AddTopAnimKey(30.0f, leftTime);

		_enemiesBlueRect.AddTopAnimKey(30.0f, leftTime);
		_enemiesPhoto.AddTopAnimKey(30.0f, leftTime);
		_enemiesGrayBorder.AddTopAnimKey(30.0f, leftTime);

		// leftTime is now 1.5 s. The enemy name and photo fade in over 1.5 to 1.9 s; the other
		// name, the panel and the other photo fade in between 2.5 and 3.0 s.
		leftTime += 0.2f;
//		names appear		
		_enemyNameLabel.AddColorAnimKey(leftTime);
		_enemyNameLabel.AddColorAnimKey(0.8f, 0.8f, 0.8f, 1.0f, leftTime+0.4f);
		
		_griffinsNameLabel.AddColorAnimKey(leftTime+1.05f);
		_griffinsNameLabel.AddColorAnimKey(0.8f, 0.8f, 0.8f, 1.0f, leftTime+1.5f);
		
		_skypePanel.AddColorAnimKey(leftTime+1.05f);
		_skypePanel.AddColorAnimKey(1.0f, 1.0f, 1.0f, 1.0f, leftTime+1.5f);

//		image fade
		
		_enemiesPhoto.AddColorAnimKey(0.8f, 0.8f, 0.8f, 0.0f, leftTime);
		_enemiesPhoto.AddColorAAnimKey(1.0f, leftTime+0.4f);
		
		_griffinsPhoto.AddColorAnimKey(1.0f,1.0f,1.0f,0.0f, leftTime+1.0f);
		_griffinsPhoto.AddColorAAnimKey(1.0f, leftTime+1.5f);
		
		_griffinsBlueRect.AddVisibleAnimKey(false, leftTime+1.5f);//for not drawing - memory optimization
		_enemiesBlueRect.AddVisibleAnimKey(false, leftTime+1.5f);//for not drawing - memory optimization

//		green dotes flicker		
		
		_greenPoint1.AddColorAnimKey(leftTime);
		_greenPoint2.AddColorAnimKey(leftTime);
		_greenPoint3.AddColorAnimKey(leftTime);

		_greenPoint1.AddColorAnimKey(1,1,1, 0.3f, leftTime+0.01f);
		_greenPoint2.AddColorAnimKey(1,1,1, 0.3f, leftTime+0.01f);
		_greenPoint3.AddColorAnimKey(1,1,1, 0.3f, leftTime+0.01f);
		
		// Each pass lasts 0.4 s and lights dot 3, then dot 2, then dot 1 for 0.1 s each, a
		// right-to-left chase. Four passes run from 1.5 s to 3.1 s, after which the dots are
		// hidden.
		for (int i=0; i< 4; i++)
		{
			float timedot = 0.1f;
			 
			_greenPoint3.AddColorAAnimKey(1, leftTime+timedot);
			_greenPoint3.AddColorAAnimKey(0.3f, leftTime+2*timedot);
			_greenPoint2.AddColorAAnimKey(1, leftTime+2*timedot);
			_greenPoint2.AddColorAAnimKey(0.3f, leftTime+3*timedot);
			_greenPoint1.AddColorAAnimKey(1, leftTime+3*timedot);
			_greenPoint1.AddColorAAnimKey(0.3f, leftTime+4*timedot);
			
			leftTime += 4*timedot;

		}
		
		_greenPoint1.AddVisibleAnimKey(false, leftTime);//for not drawing - memory optimization
		_greenPoint2.AddVisibleAnimKey(false, leftTime);//for not drawing - memory optimization
		_greenPoint3.AddVisibleAnimKey(false, leftTime);//for not drawing - memory optimization

//		fade out and enlarging		
		leftTime += 0.3f;

		
		
		
		// From 3.4 s, each move is a pair of keys 0.45 s apart. The enemy photo grows to fill the
		// view, with its frame slightly larger, the other photo moves to a 95 by 60 box, and both
		// labels move to their final spots.
		_enemiesGrayBorder.AddPositionAnimKey(leftTime);
		_enemiesGrayBorder.AddPositionAnimKey(-180.77f, screensize.y+3.0f, 
												361.54f, -screensize.y*2-6.0f,  
												leftTime+0.45f);

		
		_enemiesPhoto.AddPositionAnimKey(leftTime);
		_enemiesPhoto.AddPositionAnimKey(-screensize.x, screensize.y, 
												2*screensize.x, -screensize.y*2,  
												leftTime+0.45f);

		_enemiesPhoto.AddUVWAnimKey(leftTime);
		// Trims the UV span by UVShiftL on each side, centered because the width is 1-2*UVShiftL.
		// With the 355.55 by 200 fallback, UVShiftL is 44.45/800 ≈ 0.056 and the width is about
		// 0.889.
		float UVShiftL = (2.0f*screensize.y - screensize.x)/(4.0f*screensize.y);
		_enemiesPhoto.AddUVWAnimKey(UVShiftL, 0.0f, 1-2*UVShiftL, 1.0f,  leftTime+0.45f);
		
		
		_griffinsGrayBorder.AddPositionAnimKey(leftTime);
		_griffinsGrayBorder.AddPositionAnimKey( -122.71f, -33.0f, 95.0f, -60.0f,  leftTime+0.45f);
		
		_griffinsPhoto.AddPositionAnimKey(leftTime);
		_griffinsPhoto.AddPositionAnimKey(-122.71f, -33.0f, 95.0f, -60.0f,  leftTime+0.45f);
		
		_griffinsPhoto.AddUVWAnimKey(leftTime);
		_griffinsPhoto.AddUVWAnimKey(0.0f,0.0f, 1.0f,1.0f,  leftTime+0.45f);

		_enemyNameLabel.AddPositionAnimKey(leftTime);
		_enemyNameLabel.AddPositionAnimKey(screensize.x*0.97f, screensize.y*0.92f, 15.0f, 15.0f, leftTime+0.45f);

		
		_griffinsNameLabel.AddPositionAnimKey(leftTime);
		_griffinsNameLabel.AddPositionAnimKey(-102, -29f, leftTime+0.45f);
		
		
		_animator.FinishAnimationAdding();
			
		_animator.AnimationLength = 14;
		
		// Update advances the animator only while the step is START, so the step must be set here
		// for the intro to play.
		skypeStep = SkypeSteps.START;
	
		_sound.Play(AudioSkypeStart);
		_animator.Play();

	}
	
}
