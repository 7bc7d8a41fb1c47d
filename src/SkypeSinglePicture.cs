/*
 * Ignores its data and never reports completion, because IsComplete stays false.
 */
using UnityEngine;

public class SkypeSinglePicture : SkypeScene
{
	public override void SetData(SkypeData data, bool canAbort)
	{
	}
}
