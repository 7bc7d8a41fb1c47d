/// <summary>
/// Id, clip name and reverse flag of one animation, stored and looked up by AnimationList.
/// </summary>
public class AnimationDesc
{
    public int id;
    public string name;
    public bool isReverse;

    public AnimationDesc(int id, string name, bool isReverse)
    {
        this.id = id;
        this.name = name;
        this.isReverse = isReverse;
    }
}
