// Stand-in for Zenmetor.AssetMapping.AssetGroup: a named group of assets (e.g. one locale's localized assets).
using UnityEngine;

namespace Zenmetor.AssetMapping
{
    public class AssetGroup : ScriptableObject
    {
    }
}
