/*
 * Collects the main textures of every renderer under a GameObject, inactive ones included, into a
 * static set. The set ignores duplicates and keeps the textures referenced.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TexturesPreloader
{
    private static readonly HashSet<Texture> _preloaded = new HashSet<Texture>();

    public static void Preload(GameObject go)
    {
        foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
        {
            foreach (Material material in renderer.sharedMaterials)
            {
                if (material != null && material.mainTexture != null)
                {
                    _preloaded.Add(material.mainTexture);
                }
            }
        }
    }
}
