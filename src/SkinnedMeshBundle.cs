/*
 * Bundle that sets the skinning flag before the base Awake reads it.
 */
using UnityEngine;

public class SkinnedMeshBundle : MeshBundle, IMeshBundle
{
	public override void Awake()
	{
		bundleFlags |= BundleFlags.UseSkinning;
		base.Awake();
	}
}
