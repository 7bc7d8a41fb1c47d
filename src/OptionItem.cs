/*
 * A tappable entry in an options menu: Start hooks its UIButton tap, which finds the scene's
 * Options object and passes this item to SetItem; SetSelected shows the child named Selected and
 * hides Unselected, or the reverse.
 */
using UnityEngine;

public class OptionItem : MonoBehaviour
{
    private const string SELECTED_NAME = "Selected";
    private const string UNSELECTED_NAME = "Unselected";

    public GameObject ObjectToShow;

    private UIButton _button;

    void Start()
    {
        _button = GetComponent<UIButton>();
        GUIUtils.HookButton(_button, OnTap);
    }

    void OnDestroy()
    {
        GUIUtils.UnHookButton(_button);
    }

    public void SetSelected(bool selected)
    {
        // Either child may be absent; a missing one is skipped.
        Transform selectedPart = transform.FindChild(SELECTED_NAME);
        if (selectedPart != null)
        {
            selectedPart.gameObject.SetActiveRecursively(selected);
        }
        Transform unselectedPart = transform.FindChild(UNSELECTED_NAME);
        if (unselectedPart != null)
        {
            unselectedPart.gameObject.SetActiveRecursively(!selected);
        }
    }

    private void OnTap()
    {
        // With no Options object in the scene the tap does nothing.
        Options options = FindObjectOfType(typeof(Options)) as Options;
        if (options != null)
        {
            options.SetItem(this);
        }
    }
}
