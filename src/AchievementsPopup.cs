/*
 * Shows a one-time popup that slides onto the screen for an achievement. Create returns null if
 * the achievement's saved flag is already set; otherwise it sets the flag, loads the achievement
 * definitions and timing settings from XML on first use, instantiates the prefab under the HUD
 * camera, fills in the texts and icon name, and gives the popup a rising ID. Each Update then runs
 * a stage machine: Init works out off-screen and on-screen positions, Awaiting holds the popup
 * until no popup with a lower ID exists, Moving slides it in, holds it and slides it out, and
 * Terminating destroys it. Timing uses real time, so Time.timeScale does not affect it, and the
 * definitions, settings and ID counter are static and shared by all popups.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Zenmetor.AssetBundles;
using UnityEngine;
using Zenmetor.Localization;

public class AchievementsPopup : MonoBehaviour
{
  /// <summary>
  /// Key pattern for the persisted "already shown" flag. {0} is the achievement ID, so each
  /// achievement has its own flag, which Create reads and then writes before it builds the popup.
  /// </summary>
  const string WAS_POPUP_SHOWN_SAVE = "AchievementsPopup.{0}.WasShown";
  /// <summary>
  /// Edge of the screen the popup slides in from. Only the SHOW_FROM constant selects it.
  /// </summary>
  public enum ShowFrom
  {
    FromTop,
    FromBottom,
    FromLeft,
    FromRigth
  }
  
  /// <summary>
  /// Declaration order matters: Update uses the range Opening..Hiding by comparing values, so new
  /// stages must not be inserted inside that range by accident.
  /// </summary>
  public enum ShowStage
  {
    NoInit,
    Awaiting,
    Opening,    
    Showing,
    Hiding,    
    Terminating,
  }

  /// <summary>
  /// One achievement entry built from an &lt;achieve&gt; XML node. A missing attribute is logged
  /// and stored as an empty string rather than throwing.
  /// </summary>
  class AchieveData
  {
    public string _id;
    public string _nameLoc;
    public string _descriptionLoc;
    public string _iconName;

    public AchieveData(XmlNode node)
    {
        _id = TryToGetAttribute(node, "id");

        string AchieveName = TryToGetAttribute(node, "nameLocId");
        // The attribute holds a localization key. The field stores the string looked up with that
        // key, not the key itself.
        this._nameLoc = Strings.GetParticularString("achieve|nameLocId", AchieveName);

        string AchieveDescription = TryToGetAttribute(node, "descriptionLocId");
        this._descriptionLoc = Strings.GetParticularString("achieve|descriptionLocId", AchieveDescription);

        _iconName = TryToGetAttribute(node, "iconName");
    }
    private string TryToGetAttribute(XmlNode node, string attrName)
    {
        XmlAttribute attr = node.Attributes[attrName];
        if (attr == null)
        {
            Debug.LogError(" Can't find attribute '" + attrName + "' in Achievements.xml");
            return string.Empty;
        }
        else
        {
            return attr.Value;
        }
    }
  }

  /// <summary>
  /// Fixed at FromBottom, so Init's switch only ever takes that branch.
  /// </summary>
  private const ShowFrom SHOW_FROM     = ShowFrom.FromBottom;
  const float            DEFAULT_Y     = 0;
  const float            DEFAULT_X     = 0;
  /// <summary>
  /// Extra inset that the FromBottom branch subtracts from the on-screen y. VERTICAL_BORDER_OFFSET
  /// plays the same role for FromTop.
  /// </summary>
  const float            HIRIZONTAL_BORDER_OFFSET = 10;
  const float            VERTICAL_BORDER_OFFSET   = 4.5f;
  
  /// <summary>
  /// Filled once by LoadConfig on the first Create and keyed by achievement id.
  /// </summary>
  static Dictionary<string, AchieveData> _allAchieves;

  static int _currentID = 0;
  /// <summary>
  /// Incremented by every Create that builds a popup. The value becomes that popup's ID, and
  /// CheckAwaiting uses it to queue popups in creation order.
  /// </summary>
  static int _newID = 0;

  public SimpleSprite RankIcon;
  public SpriteText   AchievementNameSprite;
  public SpriteText   AchievementDescriptionSprite;
  public CompositeFrame _backgroundFrame;

  static string IconsPath;
  public static float ShowSpeed;
  public static float HideSpeed;
  /// <summary>
  /// Defaults to 0.6 s until LoadConfig replaces it with the configured value.
  /// </summary>
  public static float ShowingDuration = 0.6f;
  
  /// <summary>
  /// Starts at NoInit, the first enum value, so the first Update calls Init.
  /// </summary>
  ShowStage _showStage;
  Vector3   _hidePosition;
  Vector3   _showPosition;
  
  float _showTime;
  /// <summary>
  /// Progress of the current slide, from 0 to 1. It is reset to 0 before each slide.
  /// </summary>
  float _posInterpolator;

  Material  _material;
  Texture2D _texture;

  /// <summary>
  /// Real seconds since the previous Update. It is 0 on the first frame because
  /// LastRealtimeSinceStartup is still null.
  /// </summary>
  float AbsoleteDeltaTime;
  float? LastRealtimeSinceStartup = null;

  [HideInInspector]
  public int    ID              { get; set; }
  public string RankIconName    { get; set; }
  public string AchievementName { get; set; }
  public string AchievementDescription { get; set; }  

 #region MONO BEHAVIOUR
  /// <summary>
  /// Any failure to find a usable camera destroys the popup at once. Otherwise Init loads the rank
  /// icon texture, computes the positions, sets the texts, re-aligns the children and parks the
  /// popup at its hidden position in the Awaiting stage.
  /// </summary>
  void Init()
  {
      GameObject achieverCameraObj = GameObject.Find("HUD_Camera");
      if (null == achieverCameraObj)
      {
          achieverCameraObj = GameObject.Find("GUI_Camera");
      }

      if(null == achieverCameraObj)
        {
            Terminating();
            return;
        }

      Camera achieverCamera = achieverCameraObj.GetComponent<Camera>();
      if(null == achieverCamera)
      {
          Terminating();
          return;
      }
      
      // Icon for rank
      _texture = AssetBundles.Load(IconsPath + RankIconName) as Texture2D;            

      _material = RankIcon.gameObject.GetComponent<MeshRenderer>().renderer.material;
      _material.mainTexture = _texture;
      {  
        Vector3 newSize = new Vector3(355.55f, 200, 0) * 0.5f;        
        // Projects the top-right screen pixel into world space. Its y is then used as the distance
        // from the centre to the screen edge, and every direction uses that same y.
        newSize = achieverCamera.ScreenToWorldPoint(new Vector3(achieverCamera.pixelWidth, achieverCamera.pixelHeight, 0));

        float offscreenDist = newSize.y;
        float border = _backgroundFrame.height;

        switch (SHOW_FROM)
        {
        case ShowFrom.FromTop:
          _hidePosition = new Vector3( DEFAULT_X,  offscreenDist + border * 0.5f, 100);
          _showPosition = new Vector3( DEFAULT_X,  offscreenDist - border * 0.5f + VERTICAL_BORDER_OFFSET, 100);
          break;
        case ShowFrom.FromBottom:
          // Worked example with offscreenDist 100 and a frame height of 40: the hidden y is -100 -
          // 20 = -120, just past the bottom edge, and the shown y is -100 + 20 - 10 = -90.
          _hidePosition = new Vector3( DEFAULT_X, -offscreenDist - border * 0.5f, 100);
          _showPosition = new Vector3( DEFAULT_X, -offscreenDist + border * 0.5f - HIRIZONTAL_BORDER_OFFSET, 100);
          break;
        case ShowFrom.FromLeft:
          _hidePosition = new Vector3(-offscreenDist - border * 0.5f,  DEFAULT_Y, 100);
          _showPosition = new Vector3(-offscreenDist + border * 0.5f, DEFAULT_Y, 100);
          break;
        case ShowFrom.FromRigth:
          _hidePosition = new Vector3( offscreenDist + border * 0.5f,  DEFAULT_Y, 100);
          _showPosition = new Vector3( offscreenDist - border * 0.5f, DEFAULT_Y, 100); 
          break;
        }
      }
      _showTime = AchievementsPopup.ShowingDuration;
      _showStage = ShowStage.Opening;
      _posInterpolator = 0;

      AchievementDescriptionSprite.Text = AchievementDescription;      
      AchievementNameSprite.Text = AchievementName;

      // Children are re-aligned after the texts change, so the layout matches the new text sizes
      // before the popup is positioned.
      GetComponent<AlignedParent>().UpdateChildren();
      transform.localPosition = _hidePosition; 
      _showStage = ShowStage.Awaiting;
  }
  /// <summary>
  /// Checks every popup in the scene, including this one, whose own ID is never lower than itself.
  /// The popup stays in Awaiting while any popup with a smaller ID still exists, so popups appear
  /// one at a time in Create order as earlier ones destroy themselves.
  /// </summary>
  void CheckAwaiting()
  {
      foreach (AchievementsPopup other in FindObjectsOfType(typeof(AchievementsPopup)))
      {
          if (other.ID < ID)
              return;
      }
      _showStage = ShowStage.Opening;
  }
  void Moving()
  {
      switch(_showStage)
      {
        case ShowStage.Opening:          
          _posInterpolator = Mathf.Clamp01(_posInterpolator + ShowSpeed * AbsoleteDeltaTime);
          
          // The ease-out factor is (1 - t)^4. At t = 0.5 it is 0.0625, so the popup already covers
          // 93.75% of the distance: the slide starts fast and settles slowly.
          float hideFactor = 1 - _posInterpolator;
          hideFactor *= hideFactor;
          hideFactor *= hideFactor;          
          transform.localPosition = _hidePosition * hideFactor + _showPosition * (1-hideFactor);

          // Snaps to the exact end position, because the clamped interpolator can stop just short
          // of 1 due to float steps.
          if (_posInterpolator > 0.999f)
          {
            transform.localPosition = _showPosition;
            _showStage = ShowStage.Showing;
          }
          break;
          
        case ShowStage.Showing:
          // Counts down ShowingDuration seconds of real time before the hide slide starts.
          _showTime -= AbsoleteDeltaTime;
          if (_showTime < 0)
          {
            _posInterpolator = 0;
            _showStage = ShowStage.Hiding;            
          }
          break;
          
        case ShowStage.Hiding:
          _posInterpolator = Mathf.Clamp01(_posInterpolator + HideSpeed * AbsoleteDeltaTime);

          // The ease-in factor is t^4. At t = 0.5 it is 0.0625, so the popup barely moves at first
          // and then speeds off-screen.
          float showFactor = _posInterpolator * _posInterpolator;
          showFactor *= showFactor;          
          transform.localPosition = _hidePosition * showFactor + _showPosition * (1-showFactor);

          if (_posInterpolator > 0.999f)
          {
            transform.localPosition = _hidePosition; 
            _showStage = ShowStage.Terminating;
          }
          break;       
      }
  }
  /// <summary>
  /// Used both at the end of the animation and when Init cannot find a camera.
  /// </summary>
  void Terminating()
  {
    _currentID++;
    Destroy(gameObject);
  }
  void OnDestroy()
  {
    RankIcon = null;
    AchievementNameSprite = null;
    AchievementDescriptionSprite = null;
    _backgroundFrame = null;
    // Detaches the icon texture from the renderer's material before the references are dropped.
    if (_material != null)
      _material.mainTexture = null;
    _material = null;
    _texture = null;
  }
  void Update()
  {
    AbsoleteDeltaTime = LastRealtimeSinceStartup.HasValue ? Time.realtimeSinceStartup - LastRealtimeSinceStartup.Value : 0f;
    LastRealtimeSinceStartup = Time.realtimeSinceStartup;
    
    // These are separate ifs rather than else-ifs, so a stage change made by one step is acted on
    // in the same frame. For example, Init ends in Awaiting, and CheckAwaiting can move straight
    // on to Opening and the first Moving step.
    if (_showStage == AchievementsPopup.ShowStage.NoInit)
    {
      Init();
    }

    if (_showStage == AchievementsPopup.ShowStage.Awaiting)
    {
      CheckAwaiting();
    }
    
    if (_showStage >= AchievementsPopup.ShowStage.Opening && 
        _showStage <= AchievementsPopup.ShowStage.Hiding)
    {
        Moving();
    }
    
    if (_showStage == AchievementsPopup.ShowStage.Terminating)
    {
      Terminating();
    }
  }
  #endregion
  /// <summary>
  /// Callers must handle a null result for an achievement whose popup was already shown. An ID
  /// missing from the config still creates a popup, but its icon name and texts stay unset.
  /// </summary>
  public static AchievementsPopup Create(string AchieveID)
  {
    string saveKey = string.Format(WAS_POPUP_SHOWN_SAVE, AchieveID);
    if (StorageHelper.ReadBool(saveKey, false)) {
        return null;
    }
    StorageManagerCached.WriteCached(saveKey, true);

    if (_allAchieves == null)
      LoadConfig();
    
    GameObject obj = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Common/Achievements.prefab");
    
    GameObject camera = GameObject.Find("HUD_Camera");
    if (null == camera)
    {
      camera = GameObject.Find("GUI_Manager");
    }
    
    Transform parent = (null == camera ? null : camera.transform);
    obj.transform.parent = parent;  
    // Parked far above until the first Update runs Init and moves it to the hidden position.
    obj.transform.localPosition = new Vector3(0, 1000, 110);   
    GUIUtils.SetToVisibleLayer(obj);
    
    AchievementsPopup returnObj = obj.GetComponent<AchievementsPopup>();
    
      AchieveData achiveData = null;
      _allAchieves.TryGetValue(AchieveID, out achiveData);
      if (achiveData != null)
      {
         returnObj.RankIconName = _allAchieves[AchieveID]._iconName;
         returnObj.AchievementName = _allAchieves[AchieveID]._nameLoc ;
         returnObj.AchievementDescription = _allAchieves[AchieveID]._descriptionLoc;
      }

    // Post-increment, so the first popup gets ID 0 and later ones queue behind it.
    returnObj.ID = _newID++;
    return returnObj;
  }

  /// <summary>
  /// Expects achievements/achieves/achieve entries and an achievements/settings/values node. A
  /// duplicate id makes Dictionary.Add throw. The float settings are parsed with the invariant
  /// culture, so "0.5" reads the same in every locale.
  /// </summary>
  static void LoadConfig()
  {
     
    _allAchieves = new Dictionary<string,AchieveData>();
      
    XmlDocument xmlDoc=  Utils.LoadXMLConfigFromAssetBundleAsXML("Achievements");
    
      XmlNode rootNode = xmlDoc["achievements"];
      
        XmlNode listOfAchievesNode = rootNode["achieves"];
        XmlNodeList achieveItems = listOfAchievesNode.SelectNodes("achieve");
        foreach (XmlNode node in achieveItems)
        {
          AchieveData a = new AchieveData(node);
          _allAchieves.Add(a._id, a);
        }

        XmlNode listOfValuesNode = rootNode["settings"];
        XmlNode settingsValueNode = listOfValuesNode.SelectNodes("values")[0];
      
        IconsPath = settingsValueNode.Attributes["iconsPath"].Value;   
        ShowSpeed = float.Parse(settingsValueNode.Attributes["showSpeed"].Value, CultureInfo.InvariantCulture);
        HideSpeed = float.Parse(settingsValueNode.Attributes["hideSpeed"].Value, CultureInfo.InvariantCulture);
        ShowingDuration = float.Parse(settingsValueNode.Attributes["showingDuration"].Value, CultureInfo.InvariantCulture);
  }  
}
