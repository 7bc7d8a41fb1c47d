/*
 * Links a merged game object back to its bundle and mesh entry.
 */
using UnityEngine;

public class MeshReference : MonoBehaviour
{
	public MeshBundle MeshBundle;

	public MeshBundle.Mesh Mesh;
}
