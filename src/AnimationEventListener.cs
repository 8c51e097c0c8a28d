/*
 * Forwards each OnEvent call to the onAnimationEvent callback, if one is set, passing this
 * component's GameObject.
 */
using UnityEngine;

public class AnimationEventListener : MonoBehaviour
{
	public delegate void OnAnimationEvent( GameObject gameObject );
	public OnAnimationEvent onAnimationEvent{ get; set; }


    public void OnEvent()
    {
		if ( onAnimationEvent != null )
			onAnimationEvent( this.gameObject );
	}
}
