/*
 * Builds the safe-house menu backdrop. On Awake it reads picture and motion settings from the
 * Miscellaneous XML config, instantiates the Safehouse2D prefab under this object, and applies one
 * enabled background picture plus its matching shadow texture. The smoke and shadow layers are
 * used only when the quality setting has GUI effects on; otherwise they are destroyed and Update2D
 * leaves them alone. Each frame the man, smoke and shadow layers are placed at their stored
 * default x plus an offset scaled by AccelerometerValue.y, AccSpeed and each layer's configured
 * speed. The chosen picture index is kept in a static field so that the next load can avoid
 * repeating it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class SafeHouseScene : MonoBehaviour {
    /// <summary>
    /// Per-layer setting: whether the layer is shown, and its offset multiplier.
    /// </summary>
    private struct elementState {
        public float speed;
        public bool enable;   
    }   
    
    /// <summary>
    /// The picture and shadow name lists are parallel, so the same index picks a picture and its
    /// shadow.
    /// </summary>
    private struct SafehouseSettings {
        public List<String> PictureNames;
        public List<String> PictureShadowNames;
        public elementState nearSmokeState;
        public elementState farSmokeState;
        public elementState manState;
        public elementState manShadowState;
    };

    private const String SAFEHOUSE_PICTSPATH = "Assets/GUI/Images/";
	private Transform _man2D;
	private Vector3 _defManPosition = Vector3.zero;
	
    private Transform _shadow;
    private Vector3 _defShadowPosition = Vector3.zero;

    private Transform _smokeNear;
    private Vector3 _defSmokeNearPosition = Vector3.zero;

    private Transform _smokeFar;
    private Vector3 _defSmokeFarPosition = Vector3.zero;

    public Vector3 AccelerometerValue = Vector3.zero;
    /// <summary>
    /// Multiplier shared by all layer offsets.
    /// </summary>
    private float AccSpeed = 2.4f;

    private SafehouseSettings shSettings = new SafehouseSettings();
    
    // to avoid repeatance of last picture on MainMenu (static field save real value only for one loading of menus)
    private static int _panelStage = -1;

    private void Awake()
    {
        LoadSafehouse2D();
    }
    
    // modBy must be greater than 0
    private int GetRandomInt(int modBy) {
        // Time.time in tenths of a second, truncated, modulo modBy: at 3.27 seconds with modBy 5
        // it gives 32 % 5 = 2.
        return (int)(Time.time * 10f) % modBy;
    }

    private elementState LoadSettingData(System.Xml.XmlNodeList Nodes) {
        elementState retDat = new elementState();
        retDat.enable = false;
        retDat.speed = 0f;
        // Only the first matching node counts; a missing node leaves the layer disabled with speed
        // 0.
        if (Nodes.Count > 0) {
            // enable is compared against "true" without regard to case. Speed is read only for
            // enabled layers and uses invariant culture, so a value such as 1.5 parses the same in
            // any locale.
            retDat.enable = XmlHelper.GetStringAttribute(Nodes[0], "enable").ToLower().Equals("true");
            if (retDat.enable) {
                retDat.speed = float.Parse(XmlHelper.GetStringAttribute(Nodes[0], "info"), System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        return retDat;
    }

    private void LoadSafehouseSettings() {
        System.Xml.XmlDocument doc = Utils.LoadXMLConfigFromAssetBundleAsXML("Miscellaneous");
        System.Xml.XmlNode rootNode = doc["miscellaneous"];
        System.Xml.XmlNode backNode = rootNode["safeHouseScreenSettings"];

        //Pictures List
        System.Xml.XmlNodeList Nodes = backNode.SelectNodes("backPicture");
        shSettings.PictureNames = new List<String>();
        shSettings.PictureShadowNames = new List<String>();
        // Disabled pictures are skipped in both lists together, which keeps their indices aligned.
        foreach (System.Xml.XmlNode node in Nodes) {
            bool enable = XmlHelper.GetStringAttribute(node, "enable").ToLower().Equals("true");
            if (enable) {
                shSettings.PictureNames.Add(XmlHelper.GetStringAttribute(node, "info"));
                shSettings.PictureShadowNames.Add(XmlHelper.GetStringAttribute(node, "shadow"));
            }
        }
        //SmokeNear
        shSettings.nearSmokeState = LoadSettingData(backNode.SelectNodes("nearSmokeSpeed"));
        //SmokeFar
        shSettings.farSmokeState = LoadSettingData(backNode.SelectNodes("farSmokeSpeed"));
        //Man 
        shSettings.manState = LoadSettingData(backNode.SelectNodes("manSpeed"));
        //Man Shadow
        shSettings.manShadowState = LoadSettingData(backNode.SelectNodes("manShadowSpeed"));
    }


    private void LoadSafehouse2D() {
        LoadSafehouseSettings();
        
        GameObject prefab = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Safehouse/Safehouse2D.prefab");
        // The parent is set first and then the local position is zeroed, so the prefab sits
        // exactly at this object.
        prefab.transform.parent = transform;
        prefab.transform.localPosition = Vector3.zero;
        
        _man2D = prefab.transform.FindChild("PlanesPosition");
        _man2D.gameObject.SetActiveRecursively(shSettings.manState.enable);
        // Default positions come from the prefab layout, and Update2D offsets from them.
        _defManPosition = _man2D.localPosition;

        _shadow = prefab.transform.FindChild("PlanesShadowPosition");
        _smokeNear = prefab.transform.FindChild("Particle System front");
        _smokeFar = prefab.transform.FindChild("Particle System Back");
        // Without GUI effects the extra layers are destroyed. Their default positions stay zero,
        // but Update2D skips them under the same quality check.
        if(Singleton.Quality.GUIEffects) {
            _shadow.gameObject.SetActiveRecursively(shSettings.manShadowState.enable);
            _defShadowPosition = _shadow.localPosition;
            
            _smokeNear.gameObject.SetActiveRecursively(shSettings.nearSmokeState.enable);
            _defSmokeNearPosition = _smokeNear.localPosition;

            _smokeFar.gameObject.SetActiveRecursively(shSettings.farSmokeState.enable);
            _defSmokeFarPosition = _smokeFar.localPosition;
        } else {
            Destroy(_shadow.gameObject);
            Destroy(_smokeNear.gameObject);
            Destroy(_smokeFar.gameObject);
        }

        // On the first load, or with fewer than two pictures, any index may be picked.
        if (_panelStage == -1 || shSettings.PictureNames.Count < 2) {
            _panelStage = GetRandomInt(shSettings.PictureNames.Count);
        } else {
            // Otherwise 1..Count-1 is added to the last index, so the same picture is not shown
            // twice in a row. With 4 pictures and last index 2, GetRandomInt(3) gives 0..2, so the
            // new index is 3, 0 or 1.
            _panelStage = (_panelStage + GetRandomInt(shSettings.PictureNames.Count-1) + 1) % shSettings.PictureNames.Count;
        }
        String textureFilename = SAFEHOUSE_PICTSPATH + shSettings.PictureNames[_panelStage];
        Texture2D texture = Zenmetor.AssetBundles.AssetBundles.Load(textureFilename) as Texture2D;
        // The picture goes on the material of the SHPlane1 child; reading Renderer.material gives
        // this renderer its own material instance.
        GameObject Plane = prefab.transform.FindChild("PlanesPosition/SHPlane1").gameObject;
        Material Material = Plane.GetComponent<MeshRenderer>().material;
        Material.mainTexture = texture;

        if(Singleton.Quality.GUIEffects) {
            // Uses the same index as the picture and relies on the parallel shadow list.
            textureFilename = SAFEHOUSE_PICTSPATH + shSettings.PictureShadowNames[_panelStage];
            texture = Zenmetor.AssetBundles.AssetBundles.Load(textureFilename) as Texture2D;
            GameObject ShadowPlane = prefab.transform.FindChild("PlanesShadowPosition/SHPlaneShadow1").gameObject;
            Material Shadow = ShadowPlane.GetComponent<MeshRenderer>().material;
            Shadow.mainTexture = texture;
        }
    }

    public void Update() {
        Update2D();
    }

    private void Update2DCommon() {
        // AccelerometerValue is set to zero here before Update2DCommon and Update2D read it, so as
        // written each layer's x stays at its stored default.
        AccelerometerValue = Vector3.zero;

        if (shSettings.manState.enable) {
            // x = default x + AccelerometerValue.y × 2.4 × speed; for example, y 0.1 and speed 2
            // give an offset of 0.48. The y and z coordinates keep their current values.
            _man2D.localPosition = new Vector3(_defManPosition.x + AccelerometerValue.y * AccSpeed * shSettings.manState.speed, 
                                              _man2D.localPosition.y, _man2D.localPosition.z);
        }
    }

    private void Update2D() {
        Update2DCommon();
        if (Singleton.Quality.GUIEffects) {
            if (shSettings.nearSmokeState.enable) {
                _smokeNear.localPosition = new Vector3(_defSmokeNearPosition.x + AccelerometerValue.y * AccSpeed * shSettings.nearSmokeState.speed, 
                                                        _smokeNear.localPosition.y, _smokeNear.localPosition.z);
            }
            if (shSettings.farSmokeState.enable) { 
                _smokeFar.localPosition = new Vector3(_defSmokeFarPosition.x + AccelerometerValue.y * AccSpeed * shSettings.farSmokeState.speed,
                                                    _smokeFar.localPosition.y, _smokeFar.localPosition.z);
            }
            if (shSettings.manShadowState.enable) {
                _shadow.localPosition = new Vector3(_defShadowPosition.x + AccelerometerValue.y * AccSpeed * shSettings.manShadowState.speed,
                                                   _shadow.localPosition.y, _shadow.localPosition.z);
            }
        }
    }
}
