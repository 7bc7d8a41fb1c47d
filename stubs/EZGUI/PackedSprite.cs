// Stand-in for EZGUI's PackedSprite: a sprite taken from a packed atlas; only its SpriteRoot state matters here.
public class PackedSprite : SpriteRoot
{
}
