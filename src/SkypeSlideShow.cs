/*
 * Shows the data's images one after another on this object's sprite material. The image switches
 * every SlideShowPeriod seconds and wraps back to the first. A coroutine started in Awake also
 * toggles the "LiveReport" object on and off every half second. Before SetData the image list is
 * null, so Update changes nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SkypeSlideShow : SkypeScene
{
	private const float LIVE_REPORT_BLINK_PERIOD = 0.5f;

	private List<Texture2D> _images;
	private float _period;
	private int _imageID;
	private float _timeToNextImage;

	private SimpleSprite _backgroundSprite;
	private Material _backgroundMaterial;
	private GameObject _liveReport;
	
	/// <summary>
	/// Needs at least one image, because SetImage indexes entry 0 right away.
	/// </summary>
	public override void SetData(SkypeData data, bool canAbort)
	{
		_images = data.Images;
		_period = data.SlideShowPeriod;

		_imageID = 0;
		SetImage();
	}

	private void Awake()
	{
		_backgroundSprite = GetComponent<SimpleSprite>();
		_backgroundMaterial = _backgroundSprite.GetComponent<MeshRenderer>().material;
		_liveReport = GameObject.Find("LiveReport");
		StartCoroutine(BlinkLiveReport());
	}

	private void Update()
	{
		UpdateImages();
	}

	private void UpdateImages()
	{
		if (_images == null)
		{
			return;
		}

		_timeToNextImage -= Time.deltaTime;
		if (_timeToNextImage <= 0)
		{
			// With 3 images, ID 2 wraps to (2 + 1) % 3 = 0.
			_imageID = (_imageID + 1) % _images.Count;
			SetImage();
		}
	}

	private IEnumerator BlinkLiveReport()
	{
		while (true)
		{
			_liveReport.active = true;
			yield return new WaitForSeconds(LIVE_REPORT_BLINK_PERIOD);
			_liveReport.active = false;
			yield return new WaitForSeconds(LIVE_REPORT_BLINK_PERIOD);
		}
	}

	private void SetImage()
	{
		_backgroundMaterial.mainTexture = _images[_imageID];
		_backgroundSprite.SetUVs(new Rect(0, 0, 1f, 1f));

		// The timer restarts at the full period, so any overshoot past zero in the switching frame
		// is dropped.
		_timeToNextImage = _period;
	}
}
