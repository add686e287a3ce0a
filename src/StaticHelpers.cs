/*
 * An extension method that reports whether any of several input actions was pressed this frame; it
 * stops at the first hit and returns false for an empty array.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public static class StaticHelpers {
    public static bool WasPressedThisFrame(this InputActionProperty[] actions) {
        foreach (var actionProp in actions) {
            var action = actionProp.action;
            if (action.WasPressedThisFrame()) {
                return true;
            }
        }

        return false;
    }
}
