/*
 * Up or down navigation returns this same selectable, which keeps focus in place, unless it is at
 * an edge. An edge is no owner, an owner not yet initialised, an empty item list, or the first
 * item (up) or last item (down) selected. At an edge the base lookup picks a neighbour. Select and
 * deselect are forwarded to the owner as true and false.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Endgame
{
	internal class CustomSelectable : Selectable 
	{
		
		public ListView Owner;
		
		public override Selectable FindSelectableOnUp()
		{
			bool isEdge = true;
			
			if( ( Owner != null ) && Owner.Initialised )
			{
				isEdge = false;
				
				if( Owner.Items.Count == 0 || Owner.IsFirstItemSelected )
					isEdge = true;
			}
			
			Selectable nextSelectable = this;
			
			if (isEdge)
				nextSelectable = base.FindSelectableOnUp();
			
			return nextSelectable;
		}
		
		
		public override Selectable FindSelectableOnDown()
		{
			
			bool isEdge = true;
			
			if( ( Owner != null ) && Owner.Initialised )
			{
				isEdge = false;
				
				if( Owner.Items.Count == 0 || Owner.IsLastItemSelected )
					isEdge = true;
			}
			
			Selectable nextSelectable = this;
			
			if (isEdge)
				nextSelectable = base.FindSelectableOnDown();
			
			return nextSelectable;
		}
		
		public override void OnSelect( BaseEventData eventData )
		{
			if( Owner != null )
				Owner.OnSelect( true );
		}
		
		public override void OnDeselect( BaseEventData eventData )
		{
			if( Owner != null )
				Owner.OnSelect( false );
		}
	}
}
