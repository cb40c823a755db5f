// Stand-ins for the Unity packages that the scripts use: Unity UI (Slider, Image), TextMeshPro (TMPro), the
// Input System (actions that the host binds to the keys and the mouse; the escape key), and the attributes
// of UnityEngine.Serialization, Unity.Collections and Unity.VisualScripting.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Slider : Behaviour { public float value; }
	public class Image : Behaviour { public Color color; }
}

namespace TMPro
{
	public class TextMeshProUGUI : UnityEngine.Behaviour { public string text; }
}

namespace UnityEngine.InputSystem
{
	public class InputAction
	{
		public string name;
		Func<float> read;
		bool enabled;

		public InputAction(string name, Func<float> read)
		{
			this.name = name;
			this.read = read;
		}

		public void Enable() => enabled = true;
		public T ReadValue<T>() => (T)(object)(enabled ? read() : 0f);
		public bool IsPressed() => ReadValue<float>() != 0;
	}

	public class InputActionAsset
	{
		public List<InputAction> actions = new List<InputAction>();
		public InputAction FindAction(string actionName) => actions.Find(a => a.name == actionName);
	}

	public class Keyboard
	{
		public static Keyboard current = new Keyboard();
		public KeyControl escapeKey = new KeyControl { key = "escape" };
	}

	public class KeyControl
	{
		internal string key;
		public bool wasPressedThisFrame => Input.GetKeyDown(key);
	}
}

namespace UnityEngine.Serialization
{
	public class FormerlySerializedAs : Attribute { public FormerlySerializedAs(string oldName) { } }
}

namespace Unity.Collections
{
	public class ReadOnly : Attribute { }
}

namespace Unity.VisualScripting
{
	public class Serialize : Attribute { }
}
