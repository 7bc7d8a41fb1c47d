// Stand-in for EZGUI's SimpleSprite: a sprite showing one region of its material's texture; only its SpriteRoot state matters here.
public class SimpleSprite : SpriteRoot
{
}
