/*
 * Extends the UI button so that, after the base press handling, a pointer-down also raises a
 * separate parameterless event when one is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace Endgame
{
	public class CustomButton : Button 
	{
		[System.Serializable]
		public class PointerDownEvent : UnityEngine.Events.UnityEvent{}
		
		public PointerDownEvent onPointerDown {get;set;}
		
		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);

			if (onPointerDown != null)
			{
				onPointerDown.Invoke();
			}
		}
	}
}
