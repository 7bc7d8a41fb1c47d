using UnityEngine;

public class CameraBehaviour : MonoBehaviour
{
    /// How far up the vertical axis can you look?
    /// How far down the vertical axis can you look?
    public int maxAngleX = 90;
	public int minAngleX = -90;
	
	/// How far around can you look on each side?
	public int maxAngleY = 90;
	public int minAngleY = -90;

    /// <summary>
    /// Copies only the four angle limits.
    /// </summary>
    public void CopyFrom(CameraBehaviour cam)
    {
        maxAngleX = cam.maxAngleX;
        minAngleX = cam.minAngleX;
        maxAngleY = cam.maxAngleY;
        minAngleY = cam.minAngleY;    
    }
}
