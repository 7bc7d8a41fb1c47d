/*
 * Plays a bomb-detonation cutscene. Init attaches this object to the given anchor, moves the main
 * camera onto the cutscene's "Camera01" transform, loads the explosion clip and adds an animation
 * event at explosionTime. When that event fires, OnAnimationEvent plays the sound, may swap the
 * "target" child in for the target object, and triggers a world explosion. Update reports the
 * cutscene complete to the objective manager whenever the animation is not playing.
 */
using UnityEngine;

public class BombExplosionComponent : MonoBehaviour 
{
    private GameObject _targetObj;
    private GameObject _objToHide;
    private AudioClip _explosionSound;
    private bool _replaceImmediately = false;

    public void Init(GameObject target, GameObject explosivePosition, float explosionTime, bool replaceImmediately)
    {
        Time.timeScale = 1;
        _replaceImmediately = replaceImmediately;
        if (null != explosivePosition)
        {
            // The object is zeroed in the anchor's local space, so it sits at the anchor's
            // position.
            gameObject.transform.parent = explosivePosition.transform;
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localRotation = new Quaternion(0, 0, 0, 0);
        }
        _targetObj = target;
        _objToHide = Utils.FindObject(gameObject, "target", true);

        Utils.UseLightProbes(gameObject);

        Transform cameraPos = Utils.FindTransform(transform, "Camera01", true);
        // The camera is parented to the cutscene's own transform and then turned 180 degrees about
        // Y, so it follows that transform as the animation plays.
        Camera.main.transform.parent = cameraPos;
        Camera.main.transform.position = cameraPos.position;
        Camera.main.transform.rotation = cameraPos.rotation;
        Camera.main.transform.Rotate(0, -180, 0);

        InitSound();        
        InitAnimatinEvent(explosionTime);
    }

    private void InitAnimatinEvent(float explosionTime)
    {
        AnimationClip clip = gameObject.animation.clip;

        AnimationEvent animEvent = new AnimationEvent();
        animEvent.functionName = "OnAnimationEvent";
        animEvent.time = explosionTime;
        // Unity calls OnAnimationEvent on this object by name when playback reaches explosionTime
        // seconds into the clip.
        clip.AddEvent(animEvent);
    }

    private void InitSound()
    {
        _explosionSound = Zenmetor.AssetBundles.AssetBundles.Load("Assets/Sounds/Objective/bomb_explosion.wav") as AudioClip;
    }

    private void OnAnimationEvent()
    {
        PlayBombSound();
        // Only when replaceImmediately is false does the swap happen here, at the moment of the
        // explosion.
        if(false == _replaceImmediately)
        {
            _objToHide.SetActiveRecursively(true);
            _targetObj.SetActiveRecursively(false);            
        }

		World.Explosions.Explode (_targetObj.transform.position, Camera.main.transform.position);
    }

    private void PlayBombSound()
    {
        if(null == _explosionSound)
        {
            return;
        }
        Singleton.Sound.Play(_explosionSound);
    }

    public void Update()
    {
        // This runs on every frame while the animation is stopped, not just once.
        if (!gameObject.animation.isPlaying)
        {
            Singleton.ObjectiveManager.OnPlayerCutSceneCompleted(PlayerModel.CutSceneType.DetonateBomb);
        }
    }
}
