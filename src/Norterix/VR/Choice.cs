/*
 * Groups child ChoiceButtons into an ordered list, marks the button the ray from eye points at as
 * Holding, and reports selections as list indices. Build must run first to fill the list and link
 * each button back.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Norterix.VR
{
	public class Choice : MonoBehaviour
	{
		public delegate void OnSelectEventDelegate( int index );
		public OnSelectEventDelegate OnSelectEvent{ get; set; }

		private List<ChoiceButton> buttons = new List<ChoiceButton>();

		public Choice Build()
		{
			this.buttons.Clear();

			ChoiceButton[] buttons = this.transform.GetComponentsInChildren<ChoiceButton>();
			foreach ( ChoiceButton button in buttons )
			{
				button.Choice = this;
				this.buttons.Add( button );
			}

			return this;
		}

		public Choice LookAt( Vector3 eye, Vector3 ray, float degree )
		{
			bool find = false;

			foreach ( ChoiceButton button in this.buttons )
			{
				if ( find == true )
				{
					button.State = ChoiceButton.AnimationState.Idle;
					continue;
				}

				Vector3 dir = ( ( button.transform.position - eye ) ).normalized;
				
				// A hit means inside a cone of half-angle degree around ray, with ray taken as
				// unit length; for example, 10 degrees needs a dot of at least 0.985. Only the
				// first hit in list order holds.
				if ( Vector3.Dot( ray, dir ) >= Mathf.Cos( degree * Mathf.Deg2Rad ) )
				{
					button.State = ChoiceButton.AnimationState.Holding;
					find = true;
				}
				else
				{
					button.State = ChoiceButton.AnimationState.Idle;
				}
			}

			return this;
		}

		internal void OnSelect( ChoiceButton button )
		{
			if ( OnSelectEvent == null )
				return;

			int index = -1;
			for ( int i = 0; i < this.buttons.Count; ++i )
			{
				if ( this.buttons[ i ] == button )
				{
					index = i;
					break;
				}
			}

			this.OnSelectEvent( index );
		}
	}
}
