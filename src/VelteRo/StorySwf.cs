/*
 * Shows swf objects over a window using a fixed pool of StorySwfCtl slots, StoryUtil.SWF_NUM of
 * them. init loads per-id settings from CSV, registers prefabs under 1-based ids and clears the
 * slots, so call it before anything else. playSwf claims a free slot, creates the object under the
 * main window object and starts its timer. Call update once per frame; it ticks each slot's timer
 * and destroys non-looping swfs once their timer expires. A slot counts as free while its swfId_
 * is 0 or below.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VelteRo
{
	/// <summary>
	/// 窓上に表示するswfを管理するクラス.
	/// </summary>
	public class StorySwf
	{
		/// <summary>
		/// Swfリソースの制御テーブル
		/// </summary>
		public class StorySwfCtl
		{
			/// <summary>
			/// 初期化.
			/// </summary>
			public void init()
			{
				swfId_ = -1;
				swf_ = null;
				isPlay_ = false;
				isLoop_ = false;
				isDel_ = false;
				swfTime_ = 0f;
				timer_ = 0f;
			}

			/// <summary>
			/// 再生.
			/// </summary>
			public void play( int id, StorySwfData swfData, GameObject swfObj )
			{
				isPlay_ = true;
				swfId_ = id;
				swf_ = swfObj;
				isPlay_ = true;
				isLoop_ = swfData.loop;
				isDel_ = false;
				swfTime_ = swfData.swf_time;
				timer_ = swfData.swf_time;

				// Converts the table position with getHeightInverse, then to world space at depth
				// SWF_POS_Z.
				Vector2 pos = StoryUtil.getHeightInverse( swfData.pos );
				swf_.transform.position = StoryUtil.screenToWorld( pos, StoryUtil.SWF_POS_Z );
				swf_.transform.localScale = new Vector3( swfData.scale, swfData.scale, 1f );
			}

			/// <summary>
			/// 停止.
			/// </summary>
			public void stop()
			{
				this.init();
			}

			/// <summary>
			/// 更新.
			/// </summary>
			public void update()
			{
				// Counts down by frame time. Expiry is checked on the next update after the timer
				// reaches 0 or below: a looping swf resets to swfTime_, and a non-looping one is
				// flagged isDel_ and stops playing.
				if( isPlay_ )
				{
					if( timer_ <= 0 )
					{
						if( !isLoop_ )
						{
							isDel_ = true;
							isPlay_ = false;
						}
						else
						{
							timer_ = swfTime_;
						}
					}
					else
					{
						timer_ -= Time.deltaTime;
					}
				}
			}

			/// <summary>
			/// 終了判定.
			/// シーケンスで終了するかどうか.
			/// </summary>
			public bool checkEnd ()
			{
				// A looping swf counts as finished, so a sequence never waits on it.
				if( !isPlay_ )
					return true;

				// ループ指定の場合、終了を待たない
				if( isLoop_ )
					return true;

				return false;
			}

			/// <summary>
			/// リソースID.
			/// </summary>
			public int swfId_ = -1;

			/// <summary>
			/// GameObject.
			/// </summary>
			public GameObject swf_ = null;

			/// <summary>
			/// 再生中.
			/// </summary>
			public bool isPlay_ = false;

			/// <summary>
			/// ループ指定の有無.
			/// </summary>
			public bool isLoop_ = false;

			/// <summary>
			/// 削除フラグ.
			/// </summary>
			public bool isDel_ = false;

			/// <summary>
			/// 再生時間.
			/// </summary>
			public float swfTime_ = 0f;

			/// <summary>
			/// タイマー.
			/// </summary>
			public float timer_ = 0f;
		};

		/// <summary>
		/// Swf情報管理クラス.
		/// </summary>
		public class StorySwfData
		{
			/// <summary>
			/// プライベートコンストラクタ.
			/// </summary>
			private StorySwfData() {}

			/// <summary>
			/// ID.
			/// </summary>
			public int swf_id {
				get;
				private set;
			}

			/// <summary>
			/// 表示位置.
			/// </summary>
			public Vector2 pos {
				get;
				private set;
			}

			/// <summary>
			/// 拡大率.
			/// </summary>
			public float scale {
				get;
				private set;
			}

			/// <summary>
			/// 再生時間.
			/// </summary>
			public float swf_time {
				get;
				private set;
			}

			/// <summary>
			/// ループ指定の有無.
			/// </summary>
			public bool loop {
				get;
				private set;
			}

			/// <summary>
			/// テーブル作成.
			/// </summary>
			public static List<StorySwfData> create()
			{
				var csv = CsvLeader.Create( Util.LoadCacheFile(FileName.storySwfInfoCsv) );
				var ret = new List<StorySwfData>();
				for( int i = 0; i < csv.Count(); i ++ )
				{
					var d = new StorySwfData();
					d.swf_id = csv.GetInt( i, "swf_id" );
					d.pos = new Vector2(
						(float)csv.GetInt( i, "pos_x" ),
						(float)csv.GetInt( i, "pos_y" ) );
					// Scale and time are stored in hundredths, so 150 becomes 1.5.
					d.scale = csv.GetInt( i, "scale" ) / 100f;
					d.swf_time = csv.GetInt( i, "swf_time" ) / 100f;
					// Any positive value in the loop column means looping.
					d.loop = 0 < csv.GetInt( i, "loop" );

					ret.Add ( d );
				}

				return ret;
			}
			/// <summary>
			/// IDから情報取得.
			/// </summary>
			public static StorySwfData get( int swf_id, List<StorySwfData> data )
			{
				// Linear search that returns the first row with a matching id, or null.
				for( int i = 0; i < data.Count; i ++ )
				{
					if( data[i].swf_id == swf_id )
					{
						// 見つかった.
						return data[i];
					}
				}

				return null;
			}
		}

		/// <summary>
		/// オブジェクトのコマンド
		/// </summary>
		public enum CMD
		{
			PLAY,
			STOP
		};

		/// <summary>
		/// オブジェクトのパラメータ
		/// </summary>
		public enum PARAM
		{
			RES,
			CMD
		};

		/// <summary>
		/// Swf情報テーブル.
		/// </summary>
		private List<StorySwfData> swfData_ = new List<StorySwfData>();

		/// <summary>
		/// Swf情報ワークテーブル.
		/// </summary>
		private StorySwfCtl[] swfCtl_;

		/// <summary>
		/// Swf連想配列.
		/// </summary>
		private Dictionary<int, GameObject> swfPrefab_ = new Dictionary<int, GameObject>();

		/// <summary>
		/// Swf表示窓.
		/// </summary>
		private GameObject swfMainObj_;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public StorySwf()
		{
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		public void init( GameObject obj1, List <GameObject> obj2 )
		{
			// システム.
			swfMainObj_ = obj1;

			// Swf情報.
			swfData_ = StorySwfData.create();
			// リソースの読み込みが非同期のため、コード側で追加.
			for( int i = 0; i < obj2.Count; i ++ )
				swfPrefab_.Add( i + 1, obj2[i] );

			// ワークRAM.
			swfCtl_ = new StorySwfCtl[StoryUtil.SWF_NUM];
			// 初期化.
			for( int i = 0; i < swfCtl_.Length; i ++ )
			{
				// Every slot starts free with swfId_ -1.
				swfCtl_[i] = new StorySwfCtl();
				swfCtl_[i].init();
			}
		}

		/// <summary>
		/// シーケンス終了判定.
		/// </summary>
		public bool checkEnd()
		{
			foreach( var ctl in swfCtl_ )
			{
				// Skips free slots, then returns false as soon as an occupied, non-looping slot is
				// still playing.
				if( ctl.swfId_ <= 0 )
					continue;
				// シーケンス終了チェック.
				if( !ctl.checkEnd() )
					return false;
			}

			return true;
		}

		/// <summary>
		/// ループ指定の有無.
		/// </summary>
		public bool checkLoop( int id )
		{
			// An unknown id reports as not looping.
			StorySwfData data = StorySwfData.get( id, swfData_ );
			if( data == null )
				return false;

			return data.loop;
		}

		/// <summary>
		/// 再生.
		/// </summary>
		public void playSwf( int id )
		{
			// The call is ignored when the id is 0 or below, when the id has no CSV row, when the
			// id already occupies a slot (it does not restart), or when no slot is free.
			if( id <= 0 ) return;
			
			StorySwfData data = StorySwfData.get( id, swfData_ );
			if( data == null )
				return;

			int ctl_index = getResIndex( id );
			if( ctl_index < 0 )
			{
				ctl_index = getEmptyIndex();
				if( ctl_index < 0 )
					return;
				swfCtl_[ctl_index].init();
			}
			else
			{
				// 同一ファイルはスキップ.
				return;
			}

			// インスタンス作成.
			GameObject swfObj = Util.InstantiateGameObject( swfPrefab_[id] );
			// The prefab is looked up by id, so id n uses the (n-1)th object given to init; an id
			// with a CSV row but no prefab throws KeyNotFoundException.
			swfObj.transform.SetParent( swfMainObj_.transform );
			swfObj.transform.position = swfMainObj_.transform.position;
			swfObj.transform.localScale = new Vector3( 1, 1, 1 );

			// 再生
			swfCtl_[ctl_index].play( id, data, swfObj );

			// 一番上に表示.
			swfObj.transform.SetAsLastSibling();
		}

		/// <summary>
		/// 停止.
		/// </summary>
		public void stopSwf( int id )
		{
			if( id <= 0 ) return;

			// Stopping an id that is not playing does nothing. Otherwise the object is destroyed,
			// and stop resets the slot so getEmptyIndex can reuse it.
			int ctl_index = getResIndex( id );
			if( ctl_index < 0 )
			{
				return;
			}
			
			// インスタンス削除.
			Util.DestroyGameObject( swfCtl_[ctl_index].swf_ );
			swfCtl_[ctl_index].swf_ = null;

			// 領域クリア.
			swfCtl_[ctl_index].stop();
		}

		/// <summary>
		/// 更新.
		/// </summary>
		public void update()
		{
			// Slots flagged isDel_ during this tick are stopped in the same pass.
			foreach( var ctl in swfCtl_ )
			{
				if( ctl.swfId_ <= 0 )
					continue;

				ctl.update();

				// ループ制御管理.
				if( ctl.isDel_ )
				{
					stopSwf( ctl.swfId_ );
				}

				// Elapsed time is swfTime_ minus the remaining timer.
				StoryUtil.drawDebugText( string.Format( "Swf Id:{0} Timer:{1:0.00}",
					ctl.swfId_, ctl.swfTime_ - ctl.timer_ ) );
			}
		}

		/// <summary>
		/// swfのIDからリソースインデックス取得.
		/// </summary>
		private int getResIndex( int id )
		{
			// Returns the first slot with a matching id, or -1. Callers reject ids of 0 or below
			// first, because free slots hold -1.
			for( int i = 0; i < swfCtl_.Length; i ++ )
			{
				if( swfCtl_[i].swfId_ == id )
					return i;
			}

			return -1;
		}

		/// <summary>
		/// 開いているリソースインデックス取得.
		/// </summary>
		private int getEmptyIndex()
		{
			// Returns the first free slot, or -1 when all are busy.
			for( int i = 0; i < swfCtl_.Length; i ++ )
			{
				if( swfCtl_[i].swfId_ <= 0 )
					return i;
			}

			return -1;
		}
	}
}
