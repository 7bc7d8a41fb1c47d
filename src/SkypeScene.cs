/*
 * Base for scenes driven by Skype, which passes data in and polls IsComplete.
 */
using UnityEngine;

public abstract class SkypeScene : MonoBehaviour
{
	public abstract void SetData(SkypeData data, bool canAbort);

	public virtual bool IsComplete()
	{
		return false;
	}
}
