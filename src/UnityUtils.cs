/*
 * Small Unity helpers: GUI colour save and restore through shared static fields, vector and ray
 * conversions, and creating or instantiating children with an identity local transform.
 */
using UnityEngine;
using System.Linq;

public static class UnityUtils
{
    /// <summary>
    /// Only one set of colours is held, so a second save before a restore overwrites the first;
    /// pair the calls around code that changes GUI colours.
    /// </summary>
    public static void SaveCurrentColors()
    {
        curContentColor = GUI.contentColor; //  save current content color
        currentColor = GUI.color; //  save current color
        curbackgroundColor = GUI.backgroundColor; //  save current background color
    }

	public static void RestoreCurrentColors()
    {
        GUI.contentColor = curContentColor; //  restore content color
        GUI.color = currentColor; //  restore current color
        GUI.backgroundColor = curbackgroundColor; //  restore background color
    }

    public static Vector2 VectorCut(Vector3 v)
	{
		return new Vector2(v.x, v.y);
	}
	
	public static Ray LineToRay(Vector3 from, Vector3 to)
	{
	    // The direction is to minus from; Unity's Ray normalises it, so the distance between the
	    // points is not kept.
	    return new Ray(from, to - from);
	}

    public static GameObject CreateChild(this GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;

        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
        
        return go;
    }

    /// <summary>
    /// Color is a struct, so the caller's value is untouched and a fully opaque copy is returned.
    /// </summary>
    public static Color RGBA_to_RGB(Color rgba)
    {        
        rgba.a = 1;
        return rgba;
    }

    public static Color RGB_to_RGBA(Color rgb, float a)
    {
        rgb.a = a;
        return rgb;
    }

	static Color curContentColor;
	static Color currentColor;
	static Color curbackgroundColor;

	internal static void ResetTransform(GameObject go)
	{
		Transform go_t = go.transform;
		go_t.localPosition = Vector3.zero;
		go_t.localRotation = Quaternion.identity;
		go_t.localScale = Vector3.one;
	}

	public static GameObject InstantiatePrefabAsChild(GameObject parent, GameObject prefab, string newObjName)
	{
		GameObject o = (GameObject)GameObject.Instantiate(prefab);
		// Setting the parent keeps the world pose, so the local position, rotation and scale are
		// reset afterwards to sit exactly on the parent.
		o.transform.parent = parent.transform;
		o.transform.localPosition = Vector3.zero;
		o.transform.localRotation = Quaternion.identity;
		o.transform.localScale = Vector3.one;
		o.name = newObjName;
        
	    return o;
	}
}
