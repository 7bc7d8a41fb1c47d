/*
 * Opens the IntroTutorialMovie intro on start and lets input skip it.
 */
using UnityEngine;

public class SkypeTest : MonoBehaviour
{
	void Start()
	{
		Skype.Show("IntroTutorialMovie", Skype.SkypeAbortPermission.CANABORT);
	}
}
