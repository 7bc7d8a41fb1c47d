/*
 * Runs the editor-side boot, which skips the content download: it destroys the boot popup, then
 * calls Boot.OnLoadComplete after a 0.1-second Invoke delay.
 */
using UnityEngine;

public class BootEditor : MonoBehaviour
{
	private Boot _boot;
    
	// Use this for initialization
	void Awake()
	{
        _boot = gameObject.GetComponent<Boot>();
        
        GameObject popup = GameObject.Find("BootPopup");
        DestroyImmediate(popup);
        popup = null;

        Invoke("LoadComplete", 0.1f);
	}
    
    void LoadComplete()
    {
        _boot.OnLoadComplete();
    }
}
