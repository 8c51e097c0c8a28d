/*
 * Runs a player avatar as a state machine that alternates between waiting and walking along
 * inherited walk routes. PlayerControl.Create builds the object with a capsule collider on the
 * staff layer and attaches Player, and LoopStart then starts Loop, which drives WaitStep and
 * WalkStep. They share buttingCount_: a blocked walk raises it, which shortens the next wait, and
 * two seconds of walking clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace VelteRo{
public class PlayerControl : AvatarControl 
{

	public Player script { get { return script_ as Player; } }

	public PlayerControl() : base(){
	}

	static public PlayerControl Create(AreaObject areaObject, Transform parent, Vector3 pos){
		var ret = new PlayerControl();
		GameObject obj = new GameObject();
		obj.name = "Player";
		obj.layer = parent.gameObject.layer;
		obj.transform.SetParent( parent );
		obj.transform.localPosition = pos;
		obj.transform.localScale = new Vector3( 1f, 1f, 1f );
		// 配置するとカーソル判定にかかって邪魔なのでレイヤーを変える
		obj.layer = LayerMask.NameToLayer(ConstData.staffLayerName);
		var collider = obj.AddComponent<CapsuleCollider>();
		collider.center = new Vector3( 0 , 0.7f , 0 );
		collider.radius = 0.5f;
		collider.height = 1.4f;
		var instance = obj.AddComponent<Player>();
		ret.script_ = instance;
		ret.gameObject_ = obj;
		instance.Init(areaObject);
		return ret;
	}

	public IEnumerator LoadModel( MonoBehaviour mono, Dictionary<int, int> avatar , int user_id){
		yield return mono.StartCoroutine( script.LoadModel( mono , avatar , user_id ) );
	}

	public void LoopStart(){
		script.LoopStart();
	}

	public void SetWalkingAvatar( System.Collections.Generic.List<Avatar> avatars )
	{
		script.SetWalkingAvatar(avatars);
	}
}

public class Player : Avatar
{
	enum Step{
		NONE,
		WAIT,
		WALK,
	}
	private Step step_;
	private Step requestStep_;
	private Step prevStep_;

	int buttingCount_;

	float waitTime_;

	List<Avatar> walkingAvatars_;

	public Player() : base(){
	}

	void RequestStep( Step step ){
		requestStep_ = step;
	}

	public void Init (AreaObject areaObject)
	{
		this.Init();
		areaObject_ = areaObject;

		step_ = Step.WAIT;
		requestStep_ = Step.NONE;
		prevStep_ = Step.NONE;

		buttingCount_ = 0;
	}

	public void LoopStart(){
		coroutine_ = Loop();
		StartCoroutine(coroutine_);
		isInit = true;
	}
	
	/// <summary>
	/// Each step is a coroutine advanced by hand once per frame, and it is not advanced while
	/// isSuspend_ is set. A pending request replaces step_ and abandons the running coroutine, and
	/// a step that ends without a request is restarted. A request made from inside a step is
	/// applied on the next pass, before the newly created coroutine is first advanced.
	/// </summary>
	private IEnumerator Loop(){
		while(true){
			IEnumerator coroutine = null;
			switch( step_ ){
			case Step.WAIT:
				coroutine = WaitStep();
				break;
			case Step.WALK:
				coroutine = WalkStep();
				break;
			}
			if( coroutine == null ){
				yield return null;
				continue;
			}
			while(true){
				if( isSuspend_ ){
					yield return null;
					continue;
				}
				if( requestStep_ != Step.NONE ){
					prevStep_ = step_;
					step_ = requestStep_;
					requestStep_ = Step.NONE;
					break;
				}else if( coroutine.MoveNext() == false ){
					yield return null;
					break;
				}
				yield return null;
			}
		}
	}

	public override void Release()
	{
		base.Release();
	}

	
	IEnumerator WaitStep()
	{
		waitTime_ = Util.RandFloat(2f,5f);
		// The random wait is divided by buttingCount_ * 5 + 1. After two bumps the divisor is 11,
		// so a 3 second draw becomes about 0.27 seconds.
		waitTime_ /= buttingCount_ * 5 + 1;

		CrossFade(ConstData.CHARA_MTN_STAND, 0.1f);

		while(true){
			waitTime_ = waitTime_ - Time.deltaTime;
			if( waitTime_ <= 0f ){
				RequestStep( Step.WALK );
				break;
			}
			yield return null;
		}
	}

	
	IEnumerator WalkStep(){
		walkRootStep_ = 0;
		targetPosition_ = centerPos;

		if( CheckWalkRandomRoot() == false )
		{
			RequestStep( Step.WAIT );
			yield break;
		}

		// A true result from NextWalkRoot is treated as no further target, here and after each
		// reached target, and sends the player back to WAIT.
		if( NextWalkRoot() )
		{
			RequestStep( Step.WAIT );
			yield break;
		}
		{
			var lookat = LookAtSlow( targetPosition_, 1f );
			while(lookat.MoveNext()){
				yield return null;
			}
		}

		bool isWalk = false; // 歩くモーション
		float startTime = Time.time;
		while(true){
			// After two seconds of walking buttingCount_ is cleared, so later waits return to full
			// length.
			if( startTime + 2f <= Time.time ){
				// すり抜け判定を有効にする
				buttingCount_ = 0;
			}
			
			float speed = moveSpeed_ * Time.deltaTime;
			float dist = Distance(targetPosition_);
			if(dist < speed){
				SetPosition(targetPosition_);
				if( NextWalkRoot() ){
					RequestStep( Step.WAIT );
					break;
				}
				var lookat = LookAtSlow( targetPosition_, 1f );
				while(lookat.MoveNext()){
					yield return null;
				}
			}
			else{
				// The walk stops only when the next step would come within 0.8 of another avatar
				// while the player is currently farther than 0.8 from it, so avatars that already
				// overlap are not stopped. Each such stop passes buttingCount_ + 1 and 5 to
				// Util.SmallOf.
				if( walkingAvatars_ != null )
				{
					var next_pos = MoveFowardPosition(speed);
					foreach( var avatar in walkingAvatars_ )
					{
						if( this == avatar ){ continue; }
						if( Vector3.Distance(next_pos, avatar.transform.position) <= 0.8f )
						{
							if( Vector3.Distance(transform.position, avatar.transform.position) > 0.8f )
							{
								RequestStep( Step.WAIT );
								buttingCount_ = Util.SmallOf( buttingCount_ + 1, 5 );
								yield break;
							}
						}
					}
				}

				if( isWalk == false ){
					// The speed is reset to the default on the first moving frame. That frame's
					// step was already computed from the previous moveSpeed_.
					moveSpeed_ = mUtility_.move_default;
					CrossFade(ConstData.CHARA_MTN_WALK, 0.1f);
					isWalk = true;
				}

				Forward(speed);
			}

			yield return null;
		}
	}

	public void SetWalkingAvatar( System.Collections.Generic.List<Avatar> avatars )
	{
		walkingAvatars_ = avatars;
	}

	public IEnumerator LoadModel( MonoBehaviour mono, Dictionary<int, int> avatar , int _user_id) {
		user_id = _user_id;
		yield return mono.StartCoroutine (model_.CreatePlayer (mono, avatar, transform));
	}
}
}
