/*
 * Gathers the CKHalo components in its hierarchy on Awake and clears that list on destroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class CKHaloManager : MonoBehaviour
{
    private readonly List<CKHalo> _halos = new List<CKHalo>();

    void Awake()
    {
        _halos.Clear();
        _halos.AddRange(GetComponentsInChildren<CKHalo>());
    }

    void OnDestroy()
    {
        _halos.Clear();
    }
}
