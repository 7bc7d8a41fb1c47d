// Stand-in for EZGUI's UIButton: a button that hands pointer events to its input delegates and, on a tap, calls methodToInvoke on scriptWithMethodToInvoke; draws nothing.
using System;
using System.Reflection;
using UnityEngine;

public class UIButton : SpriteRoot, IUIObject
{
    private const BindingFlags InstanceMethods = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";

    private EZInputDelegate _inputDelegate;

    // As EZGUI's controls do, a button without a collider gets a box of its sprite's size to take the touches.
    private void Awake()
    {
        if (GetComponent<Collider>() == null)
        {
            gameObject.AddComponent<BoxCollider>().size = new Vector3(width, height, 0f);
        }
    }

    public void SetInputDelegate(EZInputDelegate del)
    {
        _inputDelegate = del;
    }

    public void AddInputDelegate(EZInputDelegate del)
    {
        _inputDelegate += del;
    }

    public void RemoveInputDelegate(EZInputDelegate del)
    {
        _inputDelegate -= del;
    }

    public void OnInput(ref POINTER_INFO ptr)
    {
        if (!isActiveAndEnabled)
        {
            return;
        }
        if (ptr.targetObj == null)
        {
            ptr.targetObj = this;
        }
        if (_inputDelegate != null)
        {
            _inputDelegate(ref ptr);
        }
        // Only a TAP calls the method, and at once; EZGUI's UIButton picks the event by
        // whenToInvoke and waits its delay.
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            InvokeMethod();
        }
    }

    /// <summary>
    /// What a tap on the button does: a PRESS then a TAP go to the input delegates, then methodToInvoke is called
    /// on scriptWithMethodToInvoke. Nothing happens while the button is disabled or its object inactive.
    /// </summary>
    public void Press()
    {
        POINTER_INFO ptr = new POINTER_INFO();
        ptr.targetObj = this;
        ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
        OnInput(ref ptr);
        ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
        OnInput(ref ptr);
    }

    private void InvokeMethod()
    {
        if (scriptWithMethodToInvoke == null || string.IsNullOrEmpty(methodToInvoke) || !isActiveAndEnabled)
        {
            return;
        }
        for (Type type = scriptWithMethodToInvoke.GetType(); type != null; type = type.BaseType)
        {
            MethodInfo method = type.GetMethod(methodToInvoke, InstanceMethods, null, Type.EmptyTypes, null);
            if (method != null)
            {
                method.Invoke(scriptWithMethodToInvoke, null);
                return;
            }
        }
        Debug.LogWarning("UIButton " + name + ": " + scriptWithMethodToInvoke.GetType().Name + " has no method " + methodToInvoke);
    }
}
