/// <summary>
/// Declares no members of its own, so it behaves exactly as SimpleSprite.
/// </summary>
public class SimpleSpriteAutoSized : SimpleSprite
{
}
