// Stand-in for the Unity engine: the UI, its events and the event system's data, headless.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		internal List<Delegate> listeners = new List<Delegate>();

		internal UnityEventBase Copy()
		{
			UnityEventBase copy = (UnityEventBase)MemberwiseClone();
			copy.listeners = new List<Delegate>(listeners);
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public class BaseEventData { }
	public class PointerEventData : BaseEventData { }
}

namespace UnityEngine.SceneManagement
{
	// The scripts import this namespace but load scenes through Application.LoadLevel.
	public static class SceneManager { }
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color32 color = new Color32(255, 255, 255, 255);
	}

	public class Text : Graphic
	{
		public string text { get; set; }
	}

	public class Image : Graphic { }

	public class Selectable : MonoBehaviour
	{
		/// <summary>
		/// Always null here, whereas Unity follows the selectable's navigation settings to a
		/// neighbour.
		/// </summary>
		public virtual Selectable FindSelectableOnUp() { return null; }
		public virtual Selectable FindSelectableOnDown() { return null; }
		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
		public virtual void OnPointerDown(PointerEventData eventData) { }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		string value = "";

		public string text {
			get { return value; }
			set {
				if (this.value == value) return;
				this.value = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Scrollbar : Selectable
	{
		/// <summary>
		/// These are plain fields here, whereas Unity clamps size and value to 0..1 and raises
		/// onValueChanged when value changes.
		/// </summary>
		public float size;
		public float value;
	}
}
