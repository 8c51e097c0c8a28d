/*
 * Provides an avatar that shows speech balloons and walks across an area grid. Walk clamps the
 * start cell into the grid, fills a per-cell cost map through CreateMoveCostMap, then has
 * CreateRoute trace back from the destination and prune corners a straight line can skip, and
 * finally moves from cell center to cell center, slowing and turning near each corner. Balloon
 * objects and their expiry times live in two parallel lists that are always added to and removed
 * from together.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;


namespace VelteRo{


public class MessageAvatarControl : AvatarControl 
{
	public MessageAvatar script { get { return script_ as MessageAvatar; } }

	public MessageAvatarControl() : base(){
	}

	static public MessageAvatarControl Create(Transform parent , AreaObject areaObject){
		var ret = new MessageAvatarControl();
		GameObject obj = new GameObject();
		obj.name = "MessageAvatar";
		obj.layer = parent.gameObject.layer;
		obj.transform.SetParent( parent );
		obj.transform.localPosition = new Vector3();
		obj.transform.localScale = new Vector3( 1f, 1f, 1f );
		var instance = obj.AddComponent<MessageAvatar>();
		ret.script_ = instance;
		ret.gameObject_ = obj;
		instance.Init(areaObject);
		return ret;
	}

}
/// <summary>
/// メッセージ用アバター
/// </summary>
public class MessageAvatar : Avatar
{
	/// <summary>
	/// statusMap_ is the map given to SetStatusMap. calcStatusMap_ is the working map used for cost
	/// calculation and shortcut checks; it is created only in SetStatusMap, so that call must come
	/// before Walk.
	/// </summary>
	private AreaStatusMap statusMap_;
    private AreaStatusMap calcStatusMap_;

	private const int ROOT_COST = 1;

	private List<GameObject> textBalloons_ = new List<GameObject>();
	private List<float> textBalloonReleaseTimes_ = new List<float>();

	/// <summary>
	/// Init passes this default to SetSpeedRate, so the avatar moves at twice
	/// mUtility_.move_default. Walk also hands it to LookAtSlow for the final turn.
	/// </summary>
	private	float	speed_rate_ = 2f;

	public MessageAvatar() : base(){
	}

	private void Init(){
	}

	public void Init(AreaObject areaObject)
	{
		base.Init();

		areaObject_ = areaObject;

		SetSpeedRate(speed_rate_);
	}

	public override void Release()
	{
		base.Release();
	}

	/// <summary>
	/// Does nothing without a position converter or camera. Each balloon expires 15 seconds after
	/// creation, and adding a third drops the oldest, so at most two remain. The prefab must
	/// contain Balloon/DummyBalloon/Text, because the result of Find is used directly.
	/// </summary>
	public override void CreateTextBalloon( string text ){
		if( convertPosition == null ){
			return;
		}
		if( null == camera_ ){
			return;
		}
		GameObject obj = Util.InstantiateGameObject(materialData_.GetTextBalloon(1));
		obj.transform.SetParent(balloonParent_);

		Text balloonText = obj.transform.Find("Balloon/DummyBalloon/Text").GetComponent<Text>();
		balloonText.text = text;

		obj.GetComponent<Animator>().Play("move");

		textBalloons_.Add(obj);
		textBalloonReleaseTimes_.Add(Time.time + 15f);

		if( 2 < textBalloons_.Count ){
			ReleaseTextBalloonOne();
		}
	}

	protected override void UpdateTextBalloon()
	{
		if( convertPosition == null ){
			return;
		}
		if( null == camera_ ){
			return;
		}
		// Textを消去するか
		float now = Time.time;
		// Expiry times are appended in creation order, so index 0 expires first. At most one
		// balloon is dropped per call.
		for(int i = 0; i < textBalloons_.Count; ++i)
		{
			if( textBalloonReleaseTimes_[i] < now )
			{
				ReleaseTextBalloonOne();
				break;
			}
		}
		int balloonCount = 0;
		// The newest balloon sits lowest, 1.8 above the avatar, and each older one is 0.47 higher.
		// For example, with two balloons the older one sits at 2.27.
		for(int i = textBalloons_.Count - 1; 0 <= i; --i) // 表示されなさそうな順に計算する
		{
			var balloonTransform = textBalloons_[i].transform;
			balloonTransform.position = convertPosition.Invoke(transform.position + new Vector3(0, 1.8f + 0.47f * balloonCount, 0));
			balloonTransform.localScale = Util.ScreenOrthoScaleVector(camera_);
			++balloonCount;
		}
	}

	public int TextBalloonCount(){
		return textBalloons_.Count;
	}

	public override void ReleaseTextBalloon()
	{
		foreach( var obj in textBalloons_ ){
			Util.DestroyGameObject(obj);
		}
		textBalloons_.Clear();
		textBalloonReleaseTimes_.Clear();
	}

	public void ReleaseTextBalloonOne(){
		if( textBalloons_.Count <= 0 ){
			return;
		}
		Util.DestroyGameObject(textBalloons_[0]);
		textBalloons_.RemoveAt(0);
		textBalloonReleaseTimes_.RemoveAt(0);
	}

	// 吹き出しのアニメを止める
	public void StopBalloonAnim(){
		foreach (var obj in textBalloons_){
			obj.GetComponent<Animator>().CrossFade("stop", 0.1f);
		}
	}

	// レンダリングのために情報を更新
	public override void BalloonSortOrder( ref int index){
		foreach (var obj in textBalloons_)
		{
			obj.transform.SetSiblingIndex(index++);
		}
		namePlate_.transform.SetSiblingIndex(index++);
	}

	public void BalloonSortLast(){
		if( textBalloons_.Count <= 0 ){
			return;
		}
		textBalloons_[textBalloons_.Count - 1].transform.SetAsLastSibling();
	}

	public void SetSpeedRate( float rate )
	{
		speed_rate_ = rate;
		// Recomputes the speed from the default each time, so repeated calls do not compound.
		moveSpeed_ = mUtility_.move_default * rate;
	}

	public void SetStatusMap( AreaStatusMap status_map )
	{
		statusMap_ = status_map;
		calcStatusMap_ = new AreaStatusMap();
	}

	/// <summary>
	/// 指定した位置に歩いていく
	/// Y軸の角度はそのままです
	/// </summary>
	public IEnumerator Walk(int dst_x, int dst_z, int last_angle_y){
		// 配置済みの物体の判定
		// 上にものが置いてあったら移動不可エリア

		int now_x = intPosX;
		int now_z = intPosZ;

		// Route cells are stored as {z, x} pairs and cost maps are indexed [z, x]. A cell's world
		// point is its center, at x + 0.5 and z + 0.5.
		List<int[]> route = new List<int[]>();
		int[,] cost_map_from_chara = new int[areaObject_.size_z, areaObject_.size_x];
		int[,] cost_map = new int[areaObject_.size_z, areaObject_.size_x];
		int max_cost = 0;
		{
			int sx = now_x;
			int sz = now_z;
			// 座標の補正
			if( sx < 0 ){
				sx = 0;
			}
			if( sx > areaObject_.size_x - 1 ){
				sx = areaObject_.size_x - 1;
			}
			if( sz < 0 ){
				sz = 0;
			}
			if( sz > areaObject_.size_z - 1 ){
				sz = areaObject_.size_z - 1;
			}
			max_cost = CreateMoveCostMap( cost_map , sx , sz );
			now_x = sx;
			now_z = sz;
		}

		CreateRoute( route, cost_map, now_x , now_z , dst_x, dst_z);

        //最後がどっち向いて行くか決める
        //デフォルトだと奥を向いてる。奥から今来た道に始点を設定して
        //そこからのベクトル＝向いてる向きにしとく

		bool motionChange = false; // 歩くモーションに切り替えたら true
		// Each pass moves from route[i] to route[i + 1], so a route with fewer than two cells
		// produces no movement. For the first segment, point0 is set one unit behind point1 along
		// the current heading, so the first turn blends from the way the avatar already faces.
		for( int routeIndex = 0; routeIndex < route.Count - 1 ; ++routeIndex ){
			Vector3 point0 = Vector3.zero;
			Vector3 point1 = new Vector3(route[routeIndex][1] + 0.5f, 0, route[routeIndex][0] + 0.5f);
			Vector3 point2 = new Vector3(route[routeIndex+1][1] + 0.5f, 0, route[routeIndex+1][0] + 0.5f);

			if( routeIndex == 0 ){ // 最初だったら背後に向けて置く。
				point0 = (point1 + (Quaternion.AngleAxis(transform.localEulerAngles.y,Vector3.up) * (Vector3.back * 1f)));
			}else{
				point0.Set(route[routeIndex-1][1] + 0.5f, 0, route[routeIndex-1][0] + 0.5f);
			}

			// 曲がる角度を考える
			var dir1 = Quaternion.LookRotation(( point1 - point0 ).SetY(0), Vector3.up);
			var dir2 = Quaternion.LookRotation(( point2 - point1 ).SetY(0), Vector3.up);
			Quaternion dir = dir1;
			// turn_var maps the two headings' dot product into 0..1: 1 when going straight, 0.5 at
			// a right angle, and 0 for a U-turn.
			var turn_var = Vector3.Dot(dir1 * Vector3.forward , dir2 * Vector3.forward) * 0.5f + 0.5f;

			var wait_count = (int)(0.25f / Time.deltaTime);
			while(true){
				float speed = moveSpeed_ * Time.deltaTime;

				Vector3 to_point2 = point2 - transform.localPosition;
				float to_point2_len = to_point2.magnitude;
				if( to_point2_len < speed ){
					transform.localPosition = point2;
					break;
				}else{
					// Within 0.5 of corner point1, speed rises linearly from min_speed_rate to
					// full. At a right angle min_speed_rate is 0.55, so 0.25 past the corner the
					// rate is 0.55 + 0.45 * 0.5 = 0.775.
					float min_speed_rate = turn_var * 0.9f + 0.1f;
					float move_speed = speed;
					Vector3 to_point1 = transform.localPosition - point1;
					float to_point1_len = to_point1.magnitude;
					if( to_point1_len < 0.5f ){
						var rate = min_speed_rate + (1f - min_speed_rate) * to_point1_len / 0.5f;
						move_speed = move_speed * rate;
					}
					Vector3 move = to_point2 / to_point2_len * move_speed;
					Vector3 next_pos = transform.localPosition + move;
					transform.localPosition = next_pos;

					// 目的地より手前だったら、回転を補完する
					{
						var to_point1_len0 = (transform.localPosition-point1).magnitude;
						if( to_point1_len0 < 0.5f ){
							// Moving off point1, the facing blends from the incoming to the
							// outgoing heading over the first 0.5 units, then holds dir2.
							var rate = to_point1_len0 / 0.5f;
							dir = Quaternion.Slerp(dir1, dir2, rate);
						}else{
							dir = dir2;
						}
					}
					
					transform.localRotation = dir;
				}

				if( motionChange == false ){
					CrossFade( ConstData.CHARA_MTN_RUN, 0.1f );
					motionChange = true;
				}
				yield return null;
			}
		}

		// 向き直る補完
		if( 0 <= last_angle_y ){
			var lookat = LookAtSlow( last_angle_y, speed_rate_ );
			while(lookat.MoveNext()){
				yield return null;
			}
		}
	}

    /// <summary>
    /// 移動コストのマップを生成
    /// 返り値は最大コスト(移動距離の最大値)
    /// </summary>
    private int CreateMoveCostMap(
         int[,] cost_map
		 , int x , int z ){

		// The working map is refilled from statusMap_ before every cost calculation.
		calcStatusMap_.Copy(statusMap_);

		calcStatusMap_.CalculateMoveCostMap( cost_map, x, z , ROOT_COST );

		int max_cost = 0;
		for(int z0 = 0;z0 < areaObject_.size_z;z0++){
			for(int x0 = 0;x0 < areaObject_.size_x;x0++){
				if( max_cost < cost_map[z0,x0] ){
					max_cost = cost_map[z0,x0];
				}
			}
		}
		return max_cost;
	}

	private bool CreateRoute(
		 List<int[]> route
		, int[,] cost_map
		, int src_x , int src_z
		, int dst_x , int dst_z
	)
	{
		route.Clear();

		{
			int x = dst_x;
			int z = dst_z;
			// Walks backward from the destination, each time stepping to the neighbor whose cost
			// is positive and strictly below the current cell's. Neighbors are tried in the order
			// lower x, higher x, lower z, higher z, and on equal costs the first one tried wins.
			// It returns false when no neighbor qualifies.
			while( !(x == src_x && z == src_z) ){
				int cost = cost_map[z,x];
				int next_x = x;
				int next_z = z;

				int tx = 0;
				int tz = 0;

				tx = x - 1;
				tz = z;
				if( 0 <= tx ){
					if( 0 < cost_map[tz,tx] && cost_map[tz,tx] < cost ){
						cost = cost_map[tz,tx];
						next_x = tx;
						next_z = tz;
					}
				}
				tx = x + 1;
				tz = z;
				if( tx < areaObject_.size_x ){
					if( 0 < cost_map[tz,tx] && cost_map[tz,tx] < cost ){
						cost = cost_map[tz,tx];
						next_x = tx;
						next_z = tz;
					}
				}
				tx = x;
				tz = z - 1;
				if( 0 <= tz ){
					if( 0 < cost_map[tz,tx] && cost_map[tz,tx] < cost ){
						cost = cost_map[tz,tx];
						next_x = tx;
						next_z = tz;
					}
				}
				tx = x;
				tz = z + 1;
				if( tz < areaObject_.size_z ){
					if( 0 < cost_map[tz,tx] && cost_map[tz,tx] < cost ){
						cost = cost_map[tz,tx];
						next_x = tx;
						next_z = tz;
					}
				}

				if( next_x == x && next_z == z ){
					return false;
				}

				route.Add(new int[]{z,x});
				x = next_x;
				z = next_z;
			}

		}
		// The source is appended last and the list reversed, so the route runs from start to
		// destination.
		route.Add(new int[]{src_z,src_x});
		route.Reverse ();

		// ルートの整理
		for( int i = 0 ; i < route.Count - 2; ){
			var now = route[i];
			var after = route[i+2];

			var dx = after[1] - now[1];
			var dz = after[0] - now[0];

			var dx_sign = (dx > 0) ? 1 : (dx < 0) ? -1 : 0;
			var dz_sign = (dz > 0) ? 1 : (dz < 0) ? -1 : 0;

			var dx_abs = Mathf.Abs(dx)+1;
			var dz_abs = Mathf.Abs(dz)+1;

			{
				// The line is stepped with two accumulators that each gain v, the smaller of
				// dx_abs and dz_abs. x moves when next exceeds dz_abs, and z moves when next0
				// exceeds dx_abs. For dx = 2, dz = 1 (dx_abs 3, dz_abs 2, v 2), starting from
				// (0,0) the line passes (1,1) and stops at (2,1).
				int err_x = dz_abs;
				int err_z = dx_abs;
				int next = 0;
				int next0 = 0;
				int v = int.MaxValue;
				if( dx_abs > 0 )
				{
					if(v>dx_abs){v=dx_abs;}
				}
				if( dz_abs > 0 )
				{
					if(v>dz_abs){v=dz_abs;}
				}
				int sx, sz;
				sx = now[1];
				sz = now[0];

				bool ng = false;
				while( !(sx==after[1] && sz == after[0]) )
				{
					// Each cell on the line must have status 0, and so must its neighbor one step
					// along each moving axis when that neighbor lies inside the grid. Any other
					// status rejects the shortcut.
					if( calcStatusMap_.GetStatus(sx, sz) != 0 ){ ng = true; break; }
					if( 0 <= sx + dx_sign && sx + dx_sign < areaObject_.size_x )
					{
						if( calcStatusMap_.GetStatus(sx + dx_sign, sz) != 0 ){ ng = true; break; }
					}
					if( 0 <= sz + dz_sign && sz + dz_sign < areaObject_.size_z )
					{
						if( calcStatusMap_.GetStatus(sx, sz + dz_sign) != 0 ){ ng = true; break; }
					}

					next += v;	// 判定痕
					next0 += v;	// 判定跡
					if( next > err_x )
					{
						next -= err_x;
						sx += dx_sign;
					}
					if( next0 > err_z )
					{
						next0 -= err_z;
						sz += dz_sign;
					}
				}
				if( ng == false )
				{
					route.RemoveAt(i+1);
				}
				else
				{
					++i;
				}
			}
		}

		return true;
	}
}
}
