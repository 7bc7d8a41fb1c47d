/*
 * Project configuration stored as a ScriptableObject asset, holding a sound-test flag.
 */
using UnityEngine;

[ProjectConfigSection]
public class Settings : ScriptableObject
{
	
	public bool TestSound = false;

}
