/*
 * Concrete bundle without skinning, so merged objects need MeshFilter and MeshRenderer.
 */
using UnityEngine;

public class RegularMeshBundle : MeshBundle, IMeshBundle
{
}
