using UnityEngine;

/// <summary>
/// MonoBehaviour whose Start does nothing; attaching it has no effect.
/// </summary>
public class ScriptSequenceTest : MonoBehaviour {
    

	// Use this for initialization
	void Start () {
	
	}
}
