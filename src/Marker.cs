/*
 * Each frame, copies an externally set Action into the Animator's integer State parameter. It also
 * exposes the transform of the first SkinnedMeshRenderer found on this object or its children, and
 * relays OnAnimationEvent ids to the receiver callback along with this marker.
 */
using UnityEngine;

public class Marker : MonoBehaviour
{
	public enum Action
	{
		Static = 0,
		Active = 1,
		Decide = 2
		
	}
	
	public delegate void AnimationEvent( Marker marker, int id );
	public AnimationEvent receiver{ get; set; }

	private Animator animator;
	private Transform mesh;
	private Action actionState;

	public Transform Mesh
	{
		get{ return mesh; }
	}

	public Action ActionState
	{
		set{ actionState = value; }
	}
	
    void Awake()
    {
		animator = this.GetComponent< Animator >();

		SkinnedMeshRenderer mesh = transform.GetComponentInChildren<SkinnedMeshRenderer>();
		// Mesh stays null when no SkinnedMeshRenderer is found.
		this.mesh = ( mesh != null ) ? mesh.transform : null;
	}


	void Update()
	{
		animator.SetInteger( "State", ( int )actionState );
	}

	public void OnAnimationEvent( int id )
	{
		if ( receiver != null )
		{
			receiver( this, id );
		}
	}
}
