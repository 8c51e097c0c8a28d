/*
 * Each ChoiceButton swaps between an idle child and a running child, and ChoiceButtonUnit copies
 * an integer State into its Animator every frame. A unit's OnSelectAnimation calls its parent
 * button, which passes itself to the Choice that Choice.Build assigned.
 */
using UnityEngine;

namespace Norterix.VR
{
	public class ChoiceButton : MonoBehaviour
	{
		public enum AnimationState
		{
			Idle = 0,
			Holding = 1
		}

		private Choice choice_;
		private ChoiceButtonUnit idle_;
		private ChoiceButtonUnit running_;
		private TextMesh textMesh_;
		private AnimationState state_;

		internal Choice Choice
		{
			set{ choice_ = value; }
		}

		public TextMesh TextMesh
		{
			get{ return textMesh_; }
		}

		public AnimationState State
		{
			get{ return state_; }
			set
			{ 
				// Assigning the current state again does nothing, so LookAt can set it every call
				// without re-toggling children.
				if ( state_ == value )
					return;

				state_ = value; 
				if ( state_ == AnimationState.Idle )
				{
					idle_.gameObject.SetActive( true );
					running_.gameObject.SetActive( false );
					running_.AnimationState = ( int )AnimationState.Idle;
				}
				else if ( state_ == AnimationState.Holding )
				{
					idle_.gameObject.SetActive( false );
					running_.gameObject.SetActive( true );
					running_.AnimationState = ( int )AnimationState.Holding;
				}
			}
		}

		void Awake()
		{
			// Requires children named idle and running that carry ChoiceButtonUnit; the button
			// starts idle.
			idle_ = transform.Find( "idle" ).GetComponent<ChoiceButtonUnit>();
			running_ = transform.Find( "running" ).GetComponent<ChoiceButtonUnit>();
			textMesh_ = this.transform.GetComponentInChildren<TextMesh>();
			idle_.gameObject.SetActive( true );
			running_.gameObject.SetActive( false );
			running_.AnimationState = ( int )AnimationState.Idle;
		}

		internal void OnSelect()
		{
			if ( choice_ == null )
				return;

			choice_.OnSelect( this );
		}
	}

	internal class ChoiceButtonUnit : MonoBehaviour
	{
		private ChoiceButton button_;
		internal Animator animator_;

		void Awake()
		{
			// The unit's parent must hold the ChoiceButton; otherwise OnSelectAnimation does
			// nothing.
			button_ = transform.parent.GetComponent<ChoiceButton>();
			animator_ = GetComponent< Animator >();
		}

		public int AnimationState{ get; set; }

		void Update()
		{
			if ( animator_ != null )
			{
				animator_.SetInteger( "State", AnimationState );
			}
		}

		public void OnSelectAnimation()
		{
			if ( button_ == null )
				return;

			button_.OnSelect();
		}
	}
}
