using System;
using UnityEngine;
using UnityEngine.InputSystem;

public enum InputName
{
	Accel,
	Turn,
	TiltForward,
	TiltSideways,
	Jump,
	Duck,
	Reset,
	PrevCheckpoint,
	Menu,
}

/// <summary>
/// One input name with its action in every action map that has it.
/// </summary>
[Serializable]
public class InputBinding
{
	public InputName name;
	public InputActionProperty[] actions = new InputActionProperty[0];
}

/// <summary>
/// Reads the game's inputs by name. Disabled actions read as released and zero, so a name bound in
/// several maps answers from the one that is enabled.
/// </summary>
public class StormInput : MonoBehaviour
{
	public static StormInput instance;

	public InputBinding[] bindings = new InputBinding[0];

	void Awake()
	{
		if (instance != null)
		{
			Debug.LogError("Multiple StormInput!");
		}
		instance = this;
	}

	void OnDestroy()
	{
		instance = null;
	}

	static InputActionProperty[] Actions(InputName name)
	{
		return Array.Find(instance.bindings, b => b.name == name)?.actions ?? new InputActionProperty[0];
	}

	/// <summary>
	/// The bound value of largest size; Accel is one axis where negative values brake.
	/// </summary>
	public static float GetFloat(InputName name)
	{
		float value = 0f;
		foreach (var actionProp in Actions(name))
		{
			var v = actionProp.action.ReadValue<float>();
			if (Mathf.Abs(v) > Mathf.Abs(value))
			{
				value = v;
			}
		}
		return value;
	}

	public static bool GetBool(InputName name)
	{
		foreach (var actionProp in Actions(name))
		{
			if (actionProp.action.IsPressed())
			{
				return true;
			}
		}
		return false;
	}

	public static bool GetButtonWasPressed(InputName name)
	{
		return Actions(name).WasPressedThisFrame();
	}
}
