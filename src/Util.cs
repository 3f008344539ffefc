using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.Switch;
using UnityEngine.InputSystem.XInput;

public static class Util
{

    /// <summary>
    /// Similar to how BoxCast works where it detects if any Collider2D is hitting it but no Collider2D is manipulated.
    /// </summary>
    public static Collider2D[] OverlapBoxColliderAll(BoxCollider2D hitbox, LayerMask layerMask)
    {
        // A negative lossy scale flips the offset on that axis, so the box follows mirrored
        // objects.
        Vector2 offset;

        if (hitbox.gameObject.transform.lossyScale.x < 0)
        {
            offset.x = -hitbox.offset.x;
        }
        else
        {
            offset.x = hitbox.offset.x;
        }

        if (hitbox.gameObject.transform.lossyScale.y < 0)
        {
            offset.y = -hitbox.offset.y;
        }
        else
        {
            offset.y = hitbox.offset.y;
        }

        // The offset is scaled and turned with the object, as the collider's own box is.
        Vector2 coordinates = (Vector2)hitbox.transform.position + (Vector2)(hitbox.transform.rotation * (offset * new Vector2(Mathf.Abs(hitbox.gameObject.transform.lossyScale.x), Mathf.Abs(hitbox.gameObject.transform.lossyScale.y))));
        // Size uses absolute scale because OverlapBoxAll needs a positive size.
        Vector2 size = hitbox.size * new Vector2(Mathf.Abs(hitbox.gameObject.transform.lossyScale.x), Mathf.Abs(hitbox.gameObject.transform.lossyScale.y));
        float angle = hitbox.transform.eulerAngles.z;

        return Physics2D.OverlapBoxAll(coordinates, size, angle, (int) layerMask);
    }

    /// <summary>
    /// Changes the strings in place, so the caller's array holds the renamed labels.
    /// </summary>
    public static void FixControlsName(string[] texts)
    {
        Gamepad gamepad = Gamepad.current;
        // With no gamepad, or an unlisted type, the face button names are left as they are.
        if (gamepad != null)
        {
            // Check if the wand is connected via a PlayStation controller.
            if (gamepad is DualShockGamepad)
            {
                for (int i = 0; i < texts.Length; i++)
                {
                    texts[i] = texts[i].Replace("Button South", "Cross");
                    texts[i] = texts[i].Replace("Button West", "Square");
                    texts[i] = texts[i].Replace("Button East", "Circle");
                    texts[i] = texts[i].Replace("Button North", "Triangle");
                }
            }
            // Check if the wand is connected via an XInput controller such as XBox controllers.
            else if (gamepad is XInputController)
            {
                for (int i = 0; i < texts.Length; i++)
                {
                    texts[i] = texts[i].Replace("Button South", "A Button");
                    texts[i] = texts[i].Replace("Button West", "X Button");
                    texts[i] = texts[i].Replace("Button East", "B Button");
                    texts[i] = texts[i].Replace("Button North", "Y Button");
                }

            }
            // Check if the wand is connected via a Switch Pro controller.
            else if (gamepad is SwitchProControllerHID)
            {
                for (int i = 0; i < texts.Length; i++)
                {
                    texts[i] = texts[i].Replace("Button South", "B Button");
                    texts[i] = texts[i].Replace("Button West", "Y Button");
                    texts[i] = texts[i].Replace("Button East", "A Button");
                    texts[i] = texts[i].Replace("Button North", "X Button");
                }
            }
        }

        // Runs for every device, including keyboard.
        for (int i = 0; i < texts.Length; i++)
        {
            texts[i] = texts[i].Replace("Right Trigger", "RT");
            texts[i] = texts[i].Replace("Right Shoulder", "RB");
            texts[i] = texts[i].Replace("Left Trigger", "LT");
            texts[i] = texts[i].Replace("Left Shoulder", "LB");
            // Must come before the plain "[Keyboard]" replacement, or the arrow label would become
            // "Arrow Key" by another path and this line would never match.
            texts[i] = texts[i].Replace("Arrow [Keyboard]", "Arrow Key");
            texts[i] = texts[i].Replace("[Keyboard]", "Key");
            // The leading space is removed along with the tag.
            texts[i] = texts[i].Replace(" [Gamepad]", "");
        }
    }
}
