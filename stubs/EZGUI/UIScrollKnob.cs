// Stand-in for EZGUI's UIScrollKnob: the knob a UISlider creates for itself when it starts.
public class UIScrollKnob : SpriteRoot
{
}
