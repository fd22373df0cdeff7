/*
 * Test display for mobile controller input. Depending on two flags, it subscribes to A, B and
 * right-trigger events, which move a cube and show press counts, and to swipe events, which show
 * the direction. Update writes the same three text meshes every frame with the active controller,
 * the device product name and whether a controller is tracking.
 */
using Core;
using Core.Input;
using UnityEngine;

public class MobileReactor : MonoBehaviour
{
    public Transform cube;
    public TextMesh coordText;
    public TextMesh coordText2;
    public TextMesh coordText3;
    int acount;
    int bcount;
    int ccount;

    public bool ListenForButtons;
    public bool ListenForSwipes;

    /// <summary>
    /// The flags must stay unchanged between enable and disable so that OnDisable removes exactly
    /// the handlers added here.
    /// </summary>
    private void OnEnable()
    {
        if (ListenForButtons)
        {
            InputManager.APress += InputManager_APress;
            InputManager.BPress += InputManager_BPress;
            InputManager.TriggerRPress += InputManager_TriggerRPress;
        }

        if (ListenForSwipes)
        {
            InputTypeManager.SwipeAction += InputTypeManager_SwipeAction;
        }
    }

    private void OnDisable()
    {
        if (ListenForButtons)
        {
            InputManager.APress -= InputManager_APress;
            InputManager.BPress -= InputManager_BPress;
            InputManager.TriggerRPress -= InputManager_TriggerRPress;
        }

        if (ListenForSwipes)
        {
            InputTypeManager.SwipeAction -= InputTypeManager_SwipeAction;
        }
    }

    /// <summary>
    /// Shares acount with the A button, so swipes and A presses increase the same counter shown in
    /// coordText2.
    /// </summary>
    private void InputTypeManager_SwipeAction(Direction swipeDir, Controller controller)
    {
        acount++;
        coordText2.text = acount.ToString();
        switch (swipeDir)
        {
            case Direction.Left:
                coordText.text = "Left";
                break;
            case Direction.Right:
                coordText.text = "Right";
                break;
            case Direction.Up:
                coordText.text = "Up";
                break;
            case Direction.Down:
                coordText.text = "Down";
                break;
        }
    }

    /// <summary>
    /// Each press moves the cube +0.25 on x, while release only reports the running count. Four
    /// presses shift it by 1 unit.
    /// </summary>
    private void InputManager_TriggerRPress(bool IsPressed)
    {
        if (IsPressed)
        {
            ccount++;
            coordText3.text = "C Down " + ccount;
            cube.position += new Vector3(0.25f,0,0);
        }
        else
        {
            coordText3.text = "C Up " + ccount;
        }
    }

    /// <summary>
    /// A B press moves the cube up by 0.25 on y.
    /// </summary>
    private void InputManager_BPress(bool IsPressed)
    {
        if (IsPressed)
        {
            bcount++;
            coordText.text = "B Down " + bcount;
            cube.position += new Vector3(0, 0.25f, 0);
        }
        else
        {
            coordText.text = "B Up " + bcount;
        }
    }

    /// <summary>
    /// An A press moves the cube down by 0.25, undoing one B press.
    /// </summary>
    private void InputManager_APress(bool IsPressed)
    {
        if (IsPressed)
        {
            acount++;
            coordText2.text = "A Down " + acount;
            cube.position += new Vector3(0, -0.25f, 0);
        }
        else
        {
            coordText2.text = "A Up " + acount;
        }
    }

    /// <summary>
    /// Polls OVRInput first so the controller and tracking state read below are current.
    /// </summary>
    void Update ()
    {
        OVRInput.Update();
        coordText.text = InputManager.Instance.ActiveMobileController.ToString();
        coordText2.text = OVRPlugin.productName;
        if (InputManager.Instance.MobileControllerIsTracking)
        {
            coordText3.text = InputManager.Instance.ConnectedGearVRController.ToString();
        }
        else
        {
            coordText3.text = "No GearVR Controller Is Connected.";
        }
    }
}
