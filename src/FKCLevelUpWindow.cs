using UnityEngine;
using System;

/// <summary>
/// FKClub Level Up Window.
/// </summary>
public class FKCLevelUpWindow : MonoBehaviour
{
    #region Private Properties

    private Action              _onNextButtonPressed;
    private Action              _onOkButtonPressed;
    private UIButton            _nextButton;
    private UIButton            _okButton;
    private Transform           _contentParent;
    private TextScale           _rankScale;

    #endregion

    #region Public Methods

    /// <summary>
    /// Adds actions, which performs on Next button pressed.
    /// </summary>
    /// <param name="action">Action.</param>
    public void AddNextButtonAction(Action action)
    {
        // This is a multicast delegate: adding the same action twice makes it run twice, and
        // removing an action that was never added does nothing.
        _onNextButtonPressed += action;
    }

    /// <summary>
    /// Removes the Next button action.
    /// </summary>
    /// <param name="action">Action.</param>
    public void RemoveNextButtonAction(Action action)
    {
        _onNextButtonPressed -= action;
    }

    /// <summary>
    /// Adds the OK button actions.
    /// </summary>
    /// <param name="func">Func.</param>
    public void AddOkButtonAction(Action func)
    {
        _onOkButtonPressed += func;
    }

    /// <summary>
    /// Removes the OK button actions.
    /// </summary>
    /// <param name="func">Func.</param>
    public void RemoveOkButtonAction(Action func)
    {
        _onOkButtonPressed -= func;
    }

    #endregion


    #region Properties
    /// <summary>
    /// Gets the rank icon left.
    /// </summary>
    /// <value>The rank icon left.</value>
    public Transform RankIconLeft {get; private set;}
    /// <summary>
    /// Gets the rank icon right.
    /// </summary>
    /// <value>The rank icon right.</value>
    public Transform RankIconRight {get; private set;}


    #endregion

    #region Private methods
    private void Awake()
    {
        _nextButton = Utils.FindComponent<UIButton>(transform, "NextButton");
        GUIUtils.HookButton(_nextButton, OnNextButtonTap);

        _okButton = Utils.FindComponent<UIButton>(transform, "OkButton");
        GUIUtils.HookButton(_okButton, OnOkButtonTap);

        _contentParent = Utils.FindTransform(transform, "Content");

        Transform gearTopPanel = Utils.FindTransform(transform, "GearTopPanel");

        {
            SpriteText spriteText = Utils.FindComponent<SpriteText>(gearTopPanel, "NewRankText");
            // The rank name is set here, and Start scales the text after it has been filled in.
            spriteText.Text = Zenmetor.Localization.Strings.GetString(Singleton.FrequentKillerClub.GetCurrentRankName());

            _rankScale = spriteText.GetComponent <TextScale>();
        }

        RankIconLeft = Utils.FindTransform(gearTopPanel, "RankIconLeft");

        {
            SimpleSprite sprite = RankIconLeft.GetComponent<SimpleSprite>();
            // The asset must be a Texture2D; otherwise the cast yields null and the width read
            // below throws.
            Texture2D texture2D =
                Zenmetor.AssetBundles.AssetBundles.Load(Singleton.FrequentKillerClub.GetCurrentRankIconPath()) as Texture2D;

            sprite.renderer.material.mainTexture = texture2D;
            // The sprite's pixel size follows the loaded texture, so icons of any size show at
            // their own dimensions.
            sprite.pixelDimensions.x = texture2D.width;
            sprite.pixelDimensions.y = texture2D.height;
        }

        // The clone is made after the texture is assigned, so both icons show the same image.
        RankIconRight = (Instantiate(RankIconLeft.gameObject) as GameObject).transform;
        // Instantiate puts the copy at the scene root; this returns it next to the original.
        RankIconRight.transform.parent = RankIconLeft.parent;
        // Replaces the "(Clone)" suffix Instantiate adds, so lookups by this name succeed.
        RankIconRight.name = "RankIconRight";
    }

    private void Start ()
    {
        _rankScale.Scale();
    }

    #endregion

    #region Public methods
    /// <summary>
    /// Sets the content.
    /// </summary>
    /// <param name="content">Content.</param>
    public void SetContent(GameObject content)
    {
        // Reparents the content and resets its position and rotation; scale is left unchanged.
        content.transform.parent        = _contentParent;
        content.transform.localPosition = Vector3.zero;
        content.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Sets the OK button visible.
    /// </summary>
    /// <param name="visible">If set to <c>true</c> visible.</param>
    public void SetOkButtonVisible(bool visible)
    {
        _okButton.gameObject.SetActiveRecursively (visible);
    }

    /// <summary>
    /// Sets the Next button visible.
    /// </summary>
    /// <param name="visible">If set to <c>true</c> visible.</param>
    public void SetNextButtonVisible(bool visible)
    {
        _nextButton.gameObject.SetActiveRecursively (visible);
    }

    #endregion


    #region Private events

    private void OnOkButtonTap()
    {
        // With no handlers attached, a tap does nothing.
        if (null != _onOkButtonPressed)
        {
            _onOkButtonPressed();
            return;
        }
    }

    private void OnNextButtonTap()
    {
        if (null != _onNextButtonPressed)
        {
            _onNextButtonPressed();
            return;
        }
    }
    #endregion
}
