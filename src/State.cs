/// <summary>
/// A named set of bit flags. IsInState is true when any bit of the mask is set, SetState and
/// ClearState add or remove the mask's bits, and ToString shows the name with the raw value.
/// </summary>
public class State
{
    private readonly string _name;
    private int _flags;

    public State(string name)
    {
        _name = name;
    }

    public bool IsInState(int state)
    {
        return (_flags & state) != 0;
    }

    public void SetState(int state)
    {
        _flags |= state;
    }

    public void ClearState(int state)
    {
        _flags &= ~state;
    }

    public void Reset()
    {
        _flags = 0;
    }

    public override string ToString()
    {
        return _name + " [" + _flags + "]";
    }
}
