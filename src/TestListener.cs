/*
 * Debug listener for controller input. When ListenForInput is set, OnEnable subscribes to every
 * InputManager trigger, menu, grip, joystick and face-button event, and each handler prints one
 * fixed line. The handlers ignore their pressed or touched argument, so both press and release
 * print the same text. OnDisable removes the same set of handlers.
 */
using UnityEngine;
using Core.Input;
using Core;

public class TestListener : MonoBehaviour
{
    /// <summary>
    /// Read in both OnEnable and OnDisable; it must not change while the component is enabled, or
    /// the handlers are left subscribed.
    /// </summary>
    public bool ListenForInput;
    public bool ListenForReticle;
    
    /// <summary>
    /// Subscribes through the type name, so these are static events shared by all listeners.
    /// </summary>
    private void OnEnable ()
    {
        if (ListenForInput)
        {
            InputManager.TriggerRPress += InputManager_TriggerRPress;
            InputManager.TriggerLPress += InputManager_TriggerLPress;
            InputManager.MenuRPress += InputManager_MenuRPress;
            InputManager.MenuLPress += InputManager_MenuLPress;
            InputManager.GripRPress += InputManager_GripRPress;
            InputManager.GripLPress += InputManager_GripLPress;
            InputManager.JoystickLPress += InputManager_JoystickLPress;
            InputManager.JoystickRPress += InputManager_JoystickRPress;
            InputManager.JoystickRTouch += InputManager_JoystickRTouch;
            InputManager.JoystickLTouch += InputManager_JoystickLTouch;
            InputManager.APress += InputManager_APress;
            InputManager.BPress += InputManager_BPress;
            InputManager.XPress += InputManager_XPress;
            InputManager.YPress += InputManager_YPress;
        }
    }

    /// <summary>
    /// Prints on both press and release because IsPressed is not checked.
    /// </summary>
    private void InputManager_YPress(bool IsPressed)
    {
        print("Y PRESSED");
    }

    private void InputManager_XPress(bool IsPressed)
    {
        print("X PRESSED");
    }

    private void InputManager_BPress(bool IsPressed)
    {
        print("B PRESSED");
    }

    private void InputManager_APress(bool IsPressed)
    {
        print("A PRESSED");
    }

    /// <summary>
    /// Touch events print on both touch and release as well.
    /// </summary>
    private void InputManager_JoystickLTouch(bool IsTouched)
    {
        print("JOYSTICK LEFT TOUCHED");
    }

    private void InputManager_JoystickRTouch(bool IsTouched)
    {
        print("JOYSTICK RIGHT TOUCHED");
    }

    private void InputManager_JoystickRPress(bool IsPressed)
    {
        print("JOYSTICK RIGHT");
    }

    private void InputManager_JoystickLPress(bool IsPressed)
    {
        print("JOYSTICK LEFT");
    }

    private void InputManager_GripLPress(bool IsPressed)
    {
        print("GRIP LEFT");
    }

    private void InputManager_GripRPress(bool IsPressed)
    {
        print("GRIP RIGHT");
    }

    private void InputManager_TriggerLPress(bool IsPressed)
    {
        print("TRIGGER LEFT");
    }

    private void InputManager_TriggerRPress(bool IsPressed)
    {
        print("TRIGGER RIGHT");
    }

    private void InputManager_MenuLPress(bool IsPressed)
    {
        print("MENU LEFT");
    }

    private void InputManager_MenuRPress(bool IsPressed)
    {
        print("MENU RIGHT");
    }

    /// <summary>
    /// Mirrors the OnEnable list exactly. Because the events are static, any handler left out here
    /// would keep this component receiving events after it is disabled.
    /// </summary>
    private void OnDisable()
    {
        if (ListenForInput)
        {
            InputManager.TriggerRPress -= InputManager_TriggerRPress;
            InputManager.TriggerLPress -= InputManager_TriggerLPress;
            InputManager.MenuRPress -= InputManager_MenuRPress;
            InputManager.MenuLPress -= InputManager_MenuLPress;
            InputManager.GripRPress -= InputManager_GripRPress;
            InputManager.GripLPress -= InputManager_GripLPress;
            InputManager.JoystickLPress -= InputManager_JoystickLPress;
            InputManager.JoystickRPress -= InputManager_JoystickRPress;
            InputManager.JoystickRTouch -= InputManager_JoystickRTouch;
            InputManager.JoystickLTouch -= InputManager_JoystickLTouch;
            InputManager.APress -= InputManager_APress;
            InputManager.BPress -= InputManager_BPress;
            InputManager.XPress -= InputManager_XPress;
            InputManager.YPress -= InputManager_YPress;
        }
    }
}
