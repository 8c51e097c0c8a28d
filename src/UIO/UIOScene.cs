/*
 * Loads a binary layout of UI spots (images, text, bars, numbers, nine-slice windows, masks and
 * control containers), animates them from keyframes and shows them through pooled Unity UI
 * objects. Init must come before Load, and Setup after it, where Setup links control children and
 * group leaders and runs a first tick; RegisterImages must have supplied textures before anything
 * draws. While isRunning is set and images is non-null, Update calls Run about sixty times a
 * second to advance spot state, then DeploySpots, which sends each visible spot through DrawSpot
 * to a type-specific drawer. Drawers compose a Matrix2x3 and pull pooled RawImage, Text or mask
 * objects; unused pool entries are deactivated.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;
using Rect = UnityEngine.Rect;
using Shader = UnityEngine.Shader;
using Texture = UnityEngine.Texture;
using Vector2 = UnityEngine.Vector2;

namespace UIO
{
	public class UIOScene : MonoBehaviour
	{
		/// <summary>
		/// MaxColor bounds the palette loop in Load and matches the eight entries created for
		/// m_color; the palette digit in text markup is likewise limited to 0 to 7.
		/// </summary>
		private enum Config
		{
			MaxName		= 16,
			MaxDigit	= 9,
			MaxNumber	= 10,	// UIO_NUM(#)
			MaxColor	= 8
		}

		/// <summary>
		/// Mirroring state for the next DrawImage or CopyRawImage: Horizontal makes them flip the
		/// uvRect so the source is sampled right to left. The drawers set it just before drawing a
		/// flipped spot and put it back to None afterwards, because the field is shared by every
		/// later draw in the tick.
		/// </summary>
		private enum Flip
		{
			None,
			Horizontal
		}

		/// <summary>
		/// Its integer value is the index GetBlendMaterial uses into materials, so Standard selects
		/// materials[0] and Add selects materials[1].
		/// </summary>
		private enum Blend    : int
		{
			Standard = 0,
			Add      = 1,
		}

		/// <summary>
		/// Indexed by Blend value in GetBlendMaterial; the two default slots line up with Standard
		/// and Add, and a shorter array makes that lookup throw.
		/// </summary>
		public Material[] materials = new Material[2];

		/// <summary>
		/// Templates cloned on demand by PullRawImage, PullText and PullMask when a pool runs
		/// short. Init also clones textPrefab once, under a shared UIOSupport object, as the hidden
		/// text that MeasureString measures with.
		/// </summary>
		public GameObject rawImagePrefab;
		public GameObject textPrefab;
		public GameObject maskPrefab;

		/// <summary>
		/// Base transform for every image drawer. Init translates it by the canvas reference height
		/// so the matrices start at the top-left corner; the drawers then pass negated y values,
		/// turning top-down layout coordinates into the upward y of that space.
		/// </summary>
		private Matrix2x3 origin = Matrix2x3.identity;
		/// <summary>
		/// The same top-left origin as a plain vector, for text, box and mask placement, which
		/// compute a position directly instead of going through a matrix.
		/// </summary>
		private Vector2 originVec = Vector2.zero;

		/// <summary>
		/// Atlas textures indexed by each chip's m_id. Update and DeploySpots return early while it
		/// is null, so nothing is drawn until RegisterImages supplies it.
		/// </summary>
		private Texture[]	images;

		[HideInInspector] public int m_version;				// バージョン
		[HideInInspector] public int m_x;					// 表示座標
		[HideInInspector] public int m_y;					// 表示座標
		[HideInInspector] public int m_width;				// サイズ
		[HideInInspector] public int m_height;				// サイズ
		[HideInInspector] public UIOColor[]	m_color = new UIOColor[] 	// 色
		{
			new UIOColor(), new UIOColor(), new UIOColor(), new UIOColor(),
			new UIOColor(), new UIOColor(), new UIOColor(), new UIOColor()
		};

		/// <summary>
		/// Loop bound used by nearly every pass in place of m_spot.Count; the binary Load resets it
		/// to zero and then sets it from the spot section header.
		/// </summary>
		[HideInInspector] public int m_spotCount;			// SPOT数
		[HideInInspector] public List<UIOSpot>	m_spot = new List<UIOSpot>();				// SPOT[]
		/// <summary>
		/// Name lookup for FindSpot, filled only at the end of the binary Load. Dictionary.Add
		/// throws on a repeated key, so two spots with the same name stop the load there.
		/// </summary>
		Dictionary<string, UIOSpot>			m_spotDic = new Dictionary<string, UIOSpot>();	// _name と紐付けられた SPOT
		/// <summary>
		/// RestoreGroup2 indexes it in parallel with m_spot, reading an earlier snapshot of each
		/// spot's position, so it needs at least m_spotCount entries before that call.
		/// </summary>
		[HideInInspector] public List<UIOSpot>	m_spotBackup = new List<UIOSpot>();			// SPOT[]

		[HideInInspector] public int m_materialCount;		// マテリアル数
		[HideInInspector] public List<string> m_materialName = new List<string>();	// マテリアル名[]

		[HideInInspector] public int m_sampleCount;			// 部品数
		/// <summary>
		/// m_sampleName and m_sampleImages are parallel lists: when Load runs with useDummy, entry
		/// i of the images is the texture loaded for entry i of the names, or null when none was
		/// found.
		/// </summary>
		[HideInInspector] public List<string> m_sampleName = new List<string>();		// 部品の名称

		[HideInInspector] public List<Texture> m_sampleImages = new List<Texture>();	// 部品画像[]

		/// <summary>
		/// Scene-wide offset and scale applied by every drawer after origin; offsets are in layout
		/// units, and m_scale multiplies both position and size of text, boxes and masks.
		/// </summary>
		[HideInInspector] public float m_offsetX;			// オフセット
		[HideInInspector] public float m_offsetY;			// オフセット
		[HideInInspector] public float m_scale = 1f;		// スケール


		CanvasScaler canvasScaler;
		RectTransform vc;
		RectTransform rectTransform;
		Text		measureText;
		bool		isRunning;

		/// <summary>
		/// Three object pools, each a list plus a count of how many entries this tick has handed
		/// out. DeploySpots sets the counts to zero, the Pull methods hand out or create entries in
		/// list order, and entries past the count are deactivated after drawing.
		/// </summary>
		List<Text>		text = new List<Text>();
		int				textCount;
		List<RawImage>	rawImage = new List<RawImage>();
		int				rawImageCount;
		List<RectTransform> mask = new List<RectTransform>();
		int				maskCount;
		/// <summary>
		/// The mask currently open, if any. While it is set, pulled images and texts are reparented
		/// under it and positioned relative to it; nowMaskInverseMatrix starts each image matrix so
		/// positions computed in canvas space become local to the mask.
		/// </summary>
		RectTransform	nowMask;
		Matrix2x3		nowMaskMatrix = U.Matrix2x3Identity;
		Matrix2x3		nowMaskInverseMatrix = U.Matrix2x3Identity;

		/// <summary>
		/// Next sibling index for objects drawn at the top level and inside the open mask; handing
		/// these out in draw order makes later spots render above earlier ones.
		/// </summary>
		int				order;
		int				maskOrder;

		Flip  flip;
		Blend blend;
		/// <summary>
		/// Current tint, written by SetColor and copied onto every RawImage that DrawImage,
		/// DrawRect or CopyRawImage sets up.
		/// </summary>
		Color color = new Color( 1f, 1f, 1f, 1f );

		/// <summary>
		/// Shared by every instance; DrawTextSpot sets Length to zero before building each run, so
		/// no text carries over between calls.
		/// </summary>
		static StringBuilder sb = new StringBuilder();

		#region Number
		/// <summary>
		/// Scratch buffer for DrawNumberSpot, shared across instances: digit values 0 to 9 plus the
		/// code 10 for a separator. Thirteen slots cover ten digits and the three separators the
		/// code can insert.
		/// </summary>
		static int[] numberID = new int[13];	// 最大11桁＋オマケ2 (#)対応
		/// <summary>
		/// Powers of ten indexed by digit position. DrawNumberSpot starts at
		/// Digit[m_numberDigit-1], so m_numberDigit may be at most 10; a value of zero skips the
		/// loop and draws a lone 0.
		/// </summary>
		static readonly int[] Digit = new int[]
		{
		         1,
		        10,
		       100,
		      1000,
		     10000,
		    100000,
		   1000000,
		  10000000,
		 100000000,
		1000000000,
		};
		#endregion


		/// <summary>
		/// Binds the scene to the canvas. The parent transform's RectTransform is sized to the
		/// scaler's reference resolution and origin is moved by that height, giving the top-left
		/// origin the drawers build on. It then finds or creates a root object named UIOSupport
		/// holding an inactive Text named Measure, reusing an existing one so several scenes share
		/// it. Load measures text through that object when a text spot has no typing speed, so Init
		/// must run before Load.
		/// </summary>
		public void Init( CanvasScaler _canvasScaler )
		{
			canvasScaler = _canvasScaler;
			vc = transform.parent.GetComponent<RectTransform>();
			rectTransform = GetComponent<RectTransform>();
			sizeDeltaI.Set( canvasScaler.referenceResolution.x, canvasScaler.referenceResolution.y );
			vc.sizeDelta = sizeDeltaI;

			vecI.Set( 0f, vc.sizeDelta.y );
			originVec = vecI;

			origin.Translate( 0f, vc.sizeDelta.y );

			string rootname = "UIOSupport";
			GameObject root = GameObject.Find( rootname );
			if( root==null )
			{
				root = new GameObject();
				root.name = rootname;
			}

			string measurename = "Measure";
			Transform measure = root.transform.Find( measurename );
			if( measure==null )
			{
				measureText = Instantiate( textPrefab ).GetComponent<Text>();
				measureText.name = measurename;
				measureText.transform.SetParent( root.transform );
				measureText.gameObject.SetActive( false );
			}
			else
			{
				measureText = measure.gameObject.GetComponent<Text>();
			}

			// Zero makes the first Update of a running scene tick at once, since the clamp below
			// pulls it up to one second before the clock.
			nextUpdateTime = 0f;
		}

		private void Start()
		{
		}

		/// <summary>
		/// One sixtieth of a second, the minimum spacing between ticks.
		/// </summary>
		const float FrameInterval = 60f / 3600f;
		float nextUpdateTime;

		/// <summary>
		/// Ticks the scene at most once per Unity frame and no more often than FrameInterval. The
		/// next tick time is measured from the moment of the last tick rather than accumulated, so
		/// a slow frame rate gives one tick per frame with no catch-up burst. Example: a tick at t
		/// = 10.000 sets the next to about 10.0167; an Update at 10.010 skips, one at 10.020 runs
		/// Run and DeploySpots.
		/// </summary>
		private void Update()
		{
			if( !isRunning ) return;

			if( images == null ) return;

			float t = Time.realtimeSinceStartup;
			// Keeps nextUpdateTime within one second of the clock in both directions, so a stored
			// time far ahead of the clock delays ticking by at most one second.
			if( t-1f>nextUpdateTime )
			{
				nextUpdateTime = t-1f;
			}
			if( t+1f<nextUpdateTime )
			{
				nextUpdateTime = t+1f;
			}

			// Run must precede DeploySpots: the drawers read the positions, sizes, chips and bar
			// values that Run has just computed.
			if( t>=nextUpdateTime )
			{
				nextUpdateTime = t+FrameInterval;
				Run();
				DeploySpots();
			}
		}

		[Obsolete("Use New Method 'U#Interpolate'")]
		public static int GetAcceleration( int a, int b, int maxFrame, int frame, float N )
		{
			return U.Interpolate( a,b, maxFrame, frame, N );
		}

		/// <summary>
		/// Reads a spot's keyframe block at p and advances p past it: one loop-flag byte, a
		/// four-byte count, then ten four-byte fields per keyframe, 40 bytes each. Keyframes are
		/// appended to m_keyFrame in file order, and SetTime scans consecutive pairs, so their
		/// frames need to ascend. m_first and m_last become the smallest and largest frame seen;
		/// for frames 0, 30 and 10 they are 0 and 30. The return value is always true.
		/// </summary>
		private bool LoadKeyFrame( UIOSpot spot, byte[] data, ref int p )
		{
			spot.m_isLoop				= data[p++];
			spot.m_keyFrameCount		= U.Bytes2Int( data, p ); p+=4;

			// With no keyframes the range collapses to 0..0; Run's playback step also skips spots
			// whose m_keyFrameCount is zero.
			if( spot.m_keyFrameCount == 0 )
			{
				spot.m_first = 0;
				spot.m_last = 0;
			}
			else
			{
				int first = int.MaxValue;
				int last = 0;
				for( int i=0 ; i<spot.m_keyFrameCount ; ++i )
				{
					UIOKeyFrame keyFrame = new UIOKeyFrame();

					keyFrame.m_frame			= U.Bytes2Int( data, p ); p+=4;
					keyFrame.m_x				= U.Bytes2Int( data, p ); p+=4;
					keyFrame.m_y				= U.Bytes2Int( data, p ); p+=4;
					keyFrame.m_scaleX			= U.Bytes2Int( data, p ); p+=4;
					keyFrame.m_scaleY			= U.Bytes2Int( data, p ); p+=4;
					keyFrame.m_rotation			= U.Bytes2Int( data, p ); p+=4;
					keyFrame.m_alpha			= U.Bytes2Int( data, p ); p+=4;
					keyFrame.m_acceleration		= U.Bytes2Int( data, p ); p+=4;
					keyFrame.m_animationAttribute = U.Bytes2Int( data, p ); p+=4;
					keyFrame.m_heightRate		= U.Bytes2Int( data, p ); p+=4;
					// Width rate is not stored in the file; with every keyframe at 1000,
					// interpolation always yields 1000, so SetTime gives a Window its full m_right
					// width.
					keyFrame.m_widthRate		= 1000;

					// 最初・最後の値を取る
					if( keyFrame.m_frame<first ) first = keyFrame.m_frame;
					if( keyFrame.m_frame>last ) last = keyFrame.m_frame;

					spot.m_keyFrame.Add( keyFrame );
				}
				spot.m_first = first;
				spot.m_last = last;
			}

			return true;
		}

		[Obsolete("Use New Method 'UIOSpot#Clear'")]
		public void InitializeSpot( UIOSpot spot )
		{
			spot.Clear();
		}

		[Obsolete("Use New Method 'Load'")]
		public bool LoadUI( byte[] data, bool useDummy )
		{
			return Load( data, useDummy );
		}

		/// <summary>
		/// Parses the layout bytes into m_spot and related lists and sets isRunning. The binary
		/// branch runs only when the data starts with the D.BinaryMode tag; other input skips
		/// parsing and goes straight to the dummy-image and margin passes. Sections follow in a
		/// fixed order, with the version, Environment, spot and Sample sections each present only
		/// when their tag matches, and every name field is a four-byte index into the string table
		/// read near the start. Lists are appended to rather than emptied, so a second Load needs
		/// Unload first. Short data or bad indices throw; otherwise it returns true.
		/// </summary>
		public bool	Load( byte[] data, bool useDummy )
		{
			bool isBinary;
			int filePointer = 0;
		
			isBinary = U.IsEquals( data, filePointer, D.BinaryMode );
			if( isBinary )
			{
				// Binary Mode
				filePointer += 4;

				m_spotCount = 0;
				// Without the version tag m_version keeps the value it already had, and the
				// branches below then choose field layouts by comparing it against 990 and 991.
				if( U.IsEquals( data, filePointer, D.Version ) )
				{
					filePointer += 4;
					m_version = U.Bytes2Int( data, filePointer );
					filePointer += 4;
				}

				// This local list named materials is the file's string table, not the Material
				// array field of the same name; every later name lookup indexes it.
				List<string> materials = new List<string>();
				// The four-byte file size is skipped unread.
				filePointer += 4;	// file size

				// The string table is UTF-8 up to the first zero byte, one entry per line, with
				// CR, LF or CR LF as separators. Example: A CR LF B LF C gives A, B, C; a trailing
				// line break adds no entry, but a blank line in the middle adds an empty string.
				int ep = filePointer;
				while( data[ep] != 0 )	++ep;	// UTF8の"\0"文字が\0であることに依存
				string nameBase = Encoding.UTF8.GetString( data, filePointer, ep-filePointer );
				filePointer = ep+1;
				int i = 0;
				while( i<nameBase.Length )
				{
					int si = i;
					while( i<nameBase.Length && nameBase[i]!='\0' && nameBase[i]!='\r' && nameBase[i]!='\n' ) ++i;
					materials.Add( nameBase.Substring( si, i-si ) );
					if( i<nameBase.Length && nameBase[i] == '\r' ) ++i;
					if( i<nameBase.Length && nameBase[i] == '\n' ) ++i;
				}

				// Environment: scene width and height, then one red, green and blue byte for each
				// of the eight palette entries (24 bytes), then a count of material names given as
				// string-table indices.
				if( U.IsEquals( data, filePointer, D.Environment ) )
				{
					filePointer += 4;
					m_width = U.Bytes2Int( data, filePointer ); filePointer += 4;
					m_height = U.Bytes2Int( data, filePointer ); filePointer += 4;
					for( i=0 ; i<(int)Config.MaxColor ; ++i )
					{
						UIOColor color = m_color[i];
						color.m_red   = data[filePointer++];
						color.m_green = data[filePointer++];
						color.m_blue  = data[filePointer++];
					}

					m_materialCount = U.Bytes2Int( data, filePointer ); filePointer += 4;
					for( i=0 ; i<m_materialCount ; i++ )
					{
						m_materialName.Add( materials[U.Bytes2Int( data, filePointer )] ); filePointer += 4;
					}
				}


				// Spot section: a count, then each spot as a four-byte type tag followed by that
				// type's fields. Most types share a header of group, parent and name indices,
				// three attribute words, an alignment byte, and position and size, with the
				// initial position copied to m_init_x and m_init_y. A tag matching none of the
				// branches consumes only its four bytes and adds no spot.
				if( U.IsEquals( data, filePointer, D.Sopt ) )
				{
					filePointer += 4;
					m_spotCount = U.Bytes2Int( data, filePointer ); filePointer += 4;

					// Holds the tag so it can be compared at offset zero against each known tag in
					// turn.
					byte[]	buff = new byte[4];

					for( i=0 ; i<m_spotCount ; ++i )
					{
						Array.Copy( data, filePointer, buff, 0, 4 );
						filePointer += 4;

						// Image: after the header, the base chip (texture index and source rect)
						// becomes the shown chip, then m_maxAnimationCount further chips form the
						// flipbook that Run steps through.
						if( U.IsEquals( buff, 0, D.Image ) )
						{
							UIOSpot spot = new UIOSpot();
							spot.m_type				= (int)(Type.Image);
							spot.m_isEnable			= true;
							spot.m_groupName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_parentName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_name				= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_attribute		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_animationAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_groupAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;

							// The alignment byte exists only from version 990; older data has
							// none, so the pointer must not advance and 1 is used instead.
							if( m_version>=990 )
							{
								spot.m_layoutAlign	= data[filePointer++];
							}
							else
							{
								spot.m_layoutAlign	= 1;
							}

							spot.m_x				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_y				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_init_x			= spot.m_x;
							spot.m_init_y			= spot.m_y;
							spot.m_width			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_height			= U.Bytes2Int( data, filePointer ); filePointer += 4;

							spot.m_chip.m_id		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_chip.m_x			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_chip.m_y			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_chip.m_width		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_chip.m_height	= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_pChip			= spot.m_chip;	// スポット生成時は必ずノーマルアニメの先頭を指す

							spot.m_maxSpeed			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_maxAnimationCount= U.Bytes2Int( data, filePointer ); filePointer += 4;
							for( int j=0 ; j<spot.m_maxAnimationCount ; ++j )
							{
								UIOChip chip = new UIOChip();
								chip.m_id			= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_x			= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_y			= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_width		= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_height		= U.Bytes2Int( data, filePointer ); filePointer += 4;

								spot.m_chipAnimation.Add( chip );
							}

							LoadKeyFrame( spot, data, ref filePointer );

							m_spot.Add( spot );
						}
						else if( U.IsEquals( buff, 0, D.Dummy ) )
						{
							// Dummy: like Image, but the base chip has no texture index and the
							// spot carries the name of a sample image instead; each flipbook entry
							// likewise stores a sample name, kept in m_dummyAnimationName at the
							// same index as its chip. The image stays null here and is filled in
							// by the useDummy pass.
							UIOSpot spot = new UIOSpot();
							spot.m_type				= (int)(Type.Dummy);
							spot.m_isEnable			= true;
							spot.m_groupName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_parentName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_name				= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_attribute		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_animationAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_groupAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;

							if( m_version>=990 )
							{
								spot.m_layoutAlign	= data[filePointer++];
							}
							else
							{
								spot.m_layoutAlign	= 1;
							}

							spot.m_x				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_y				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_init_x			= spot.m_x;
							spot.m_init_y			= spot.m_y;
							spot.m_width			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_height			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_dummyName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_chip.m_x			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_chip.m_y			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_chip.m_width		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_chip.m_height	= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_chip.m_pImage	= null;
							spot.m_pChip			= spot.m_chip;	// スポット生成時は必ずノーマルアニメの先頭を指す

							spot.m_maxSpeed			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_maxAnimationCount= U.Bytes2Int( data, filePointer ); filePointer += 4;
							for( int j=0 ; j<spot.m_maxAnimationCount ; ++j )
							{
								UIOChip chip = new UIOChip();
								spot.m_dummyAnimationName.Add( materials[U.Bytes2Int( data, filePointer )] ); filePointer += 4;
								chip.m_x			= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_y			= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_width		= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_height		= U.Bytes2Int( data, filePointer ); filePointer += 4;

								spot.m_chipAnimation.Add( chip );
							}

							LoadKeyFrame( spot, data, ref filePointer );

							m_spot.Add( spot );
						}
						else if( U.IsEquals( buff, 0, D.Text ) )
						{
							// Text: typing speed, the packed word m_textEnter, font size,
							// alignment, the authored text width, a base colour and the text
							// itself as a string-table entry.
							UIOSpot spot = new UIOSpot();
							spot.m_type				= (int)(Type.Text);
							spot.m_isEnable			= true;
							spot.m_groupName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_parentName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_name				= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_attribute		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_animationAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_groupAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;

							if( m_version>=990 )
							{
								spot.m_layoutAlign	= data[filePointer++];
							}
							else
							{
								spot.m_layoutAlign	= 1;
							}

							spot.m_x				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_y				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_init_x			= spot.m_x;
							spot.m_init_y			= spot.m_y;
							spot.m_width			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_height			= U.Bytes2Int( data, filePointer ); filePointer += 4;

							spot.m_maxSpeed			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_textEnter		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_fontSize			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_textAlign		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_textWidth		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_red				= data[filePointer++];
							spot.m_green			= data[filePointer++];
							spot.m_blue				= data[filePointer++];
							spot.m_text				= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;

							spot.m_isDisableMetacharacter = false;

							// A speed of zero shows the whole string at once: the typing cursor is
							// put at the end, the text is marked finished and SetText replaces the
							// authored width with a measured one now. Otherwise the cursor starts
							// at zero and DrawTextSpot reveals characters over later ticks.
							if( spot.m_maxSpeed==0 )
							{
								spot.m_textOffset		= spot.m_text.Length;
								spot.m_isTextEnd		= true;
								SetText( spot, spot.m_text );
							}
							else
							{
								spot.m_textOffset		= 0;
								spot.m_isTextEnd		= false;
							}

							LoadKeyFrame( spot, data, ref filePointer );

							m_spot.Add( spot );
						}
						else if( U.IsEquals( buff, 0, D.PatchBar ) )
						{
							UIOSpot spot = new UIOSpot();
							spot.m_type				= (int)(Type.PatchBar);
							spot.m_isEnable			= true;
							spot.m_groupName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_parentName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_name				= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_attribute		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_animationAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_groupAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;

							// PatchBar reads its alignment byte whatever m_version says, unlike
							// the other spot types.
							spot.m_layoutAlign		= data[filePointer++];

							spot.m_x				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_y				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_init_x			= spot.m_x;
							spot.m_init_y			= spot.m_y;
							spot.m_width			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_height			= U.Bytes2Int( data, filePointer ); filePointer += 4;

							spot.m_barAmount		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_barCurrentRate	= U.Bytes2Int( data, filePointer ); filePointer += 4;
							// The stored rate is a percentage of the spot width turned into pixels
							// with integer maths; rate 75 on width 200 gives 150 for both the
							// current and the target value, so the bar starts at rest.
							spot.m_barCurrentValue	= spot.m_barNextValue = spot.m_barCurrentRate * spot.m_width / 100;
							spot.m_maxSpeed			= U.Bytes2Int( data, filePointer ); filePointer += 4;

							// hPatch
							if( m_version>=991 )
							{
								// hPatch holds the fixed left and right cap widths for
								// DrawPatchBarSpot's three slices; data before version 991 has
								// none, and zero caps draw the bar as one stretched middle slice.
								spot.m_hPatch[0]	= U.Bytes2Int( data, filePointer ); filePointer += 4;
								spot.m_hPatch[1]	= U.Bytes2Int( data, filePointer ); filePointer += 4;
							}
							else
							{
								spot.m_hPatch[0]	= 0;
								spot.m_hPatch[1]	= 0;
							}

							spot.m_maxAnimationCount= U.Bytes2Int( data, filePointer ); filePointer += 4;
							for( int j = 0; j < spot.m_maxAnimationCount; ++j )
							{
								UIOChip chip = new UIOChip();
								chip.m_id			= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_x			= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_y			= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_width		= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_height		= U.Bytes2Int( data, filePointer ); filePointer += 4;

								spot.m_chipBar.Add( chip );
							}

							LoadKeyFrame( spot, data, ref filePointer );

							m_spot.Add( spot );
						}
						else if( U.IsEquals( buff, 0, D.Box ) )
						{
							// Box: header plus a solid red, green and blue colour; DrawBoxSpot
							// fills its rectangle with no texture.
							UIOSpot spot = new UIOSpot();
							spot.m_type				= (int)(Type.Box);
							spot.m_isEnable			= true;
							spot.m_groupName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_parentName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_name				= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_attribute		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_animationAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_groupAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;

							if( m_version>=990 )
							{
								spot.m_layoutAlign	= data[filePointer++];
							}
							else
							{
								spot.m_layoutAlign	= 1;
							}

							spot.m_x				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_y				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_init_x			= spot.m_x;
							spot.m_init_y			= spot.m_y;
							spot.m_width			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_height			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_red				= data[filePointer++];
							spot.m_green			= data[filePointer++];
							spot.m_blue				= data[filePointer++];

							LoadKeyFrame( spot, data, ref filePointer );

							m_spot.Add( spot );
						}
						else if( U.IsEquals( buff, 0, D.Mask ) )
						{
							// Mask: only header and keyframes; DrawSpot opens a mask over its
							// rectangle for the spots that follow it.
							UIOSpot spot = new UIOSpot();
							spot.m_type				= (int)(Type.Mask);
							spot.m_isEnable			= true;
							spot.m_groupName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_parentName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_name				= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_attribute		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_animationAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_groupAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;

							if( m_version>=990 )
							{
								spot.m_layoutAlign	= data[filePointer++];
							}
							else
							{
								spot.m_layoutAlign	= 1;
							}

							spot.m_x				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_y				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_init_x			= spot.m_x;
							spot.m_init_y			= spot.m_y;
							spot.m_width			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_height			= U.Bytes2Int( data, filePointer ); filePointer += 4;

							LoadKeyFrame( spot, data, ref filePointer );

							m_spot.Add( spot );
						}
						else if( U.IsEquals( buff, 0, D.MaskOff ) )
						{
							// MaskOff carries only a name index: no header and no keyframes.
							// DrawSpot closes the open mask when it reaches this spot, so spots
							// lying between a Mask and a MaskOff in m_spot are drawn under the
							// mask object.
							UIOSpot spot = new UIOSpot();
							spot.m_spotTagCount	= 0;
							spot.m_type			= (int)(Type.MaskOff);
							spot.m_isEnable		= true;
							spot.m_name			= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;

							m_spot.Add( spot );
						}
						else if( U.IsEquals( buff, 0, D.Control ) )
						{
							// Control: a container whose children name it as parent. Its tag list
							// maps tag ids to spot names; the active tag id picks which tagged
							// spot DrawControl draws and which finished child may switch the
							// control to another tag.
							UIOSpot spot = new UIOSpot();
							spot.m_type				= (int)(Type.Control);
							spot.m_isEnable			= true;
							spot.m_groupName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_parentName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_name				= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_attribute		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_animationAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_groupAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;
	
							if( m_version>=990 )
							{
								spot.m_layoutAlign	= data[filePointer++];
							}
							else
							{
								spot.m_layoutAlign	= 1;
							}
	
							spot.m_spotTagID		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_spotTagLastID	= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_x				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_y				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_init_x			= spot.m_x;
							spot.m_init_y			= spot.m_y;
							spot.m_width			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_height			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_spotTagCount		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							// Each tag is eight four-byte fields: name index, id, padding, first
							// and last frame, attribute, a next-control flag and the id to switch
							// to.
							for( int j=0 ; j<spot.m_spotTagCount ; ++j )
							{
								UIOSpotTag spotTag = new UIOSpotTag();
								spotTag.m_name				= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
								spotTag.m_id				= U.Bytes2Int( data, filePointer ); filePointer += 4;
								spotTag.m_padding			= U.Bytes2Int( data, filePointer ); filePointer += 4;
								spotTag.m_first				= U.Bytes2Int( data, filePointer ); filePointer += 4;
								spotTag.m_last				= U.Bytes2Int( data, filePointer ); filePointer += 4;
								spotTag.m_attribute			= U.Bytes2Int( data, filePointer ); filePointer += 4;
								spotTag.m_isNextControl		= U.Bytes2Int( data, filePointer ); filePointer += 4;
								spotTag.m_nextControlID		= U.Bytes2Int( data, filePointer ); filePointer += 4;
	
								spot.m_spotTag.Add( spotTag );
							}

							LoadKeyFrame( spot, data, ref filePointer );
	
							m_spot.Add( spot );
						}
						else if( U.IsEquals( buff, 0, D.Number ) )
						{
							// Number: digit glyph chips follow the header and number settings;
							// chips 0 to 9 are the digits and an eleventh chip, when present, is
							// the separator DrawNumberSpot inserts.
							UIOSpot spot = new UIOSpot();
							spot.m_type				= (int)(Type.Number);
							spot.m_isEnable			= true;
							spot.m_groupName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_parentName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_name				= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_attribute		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_animationAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_groupAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;

							if( m_version>=990 )
							{
								spot.m_layoutAlign	= data[filePointer++];
							}
							else
							{
								spot.m_layoutAlign	= 1;
							}

							spot.m_x				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_y				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_init_x			= spot.m_x;
							spot.m_init_y			= spot.m_y;
							spot.m_width			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_height			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_numberAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_numberDigit		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_numberSpace		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_numberAlign		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_number			= U.Bytes2Int( data, filePointer ); filePointer += 4;

							spot.m_maxAnimationCount = U.Bytes2Int( data, filePointer ); filePointer += 4;
							for( int j=0 ; j<spot.m_maxAnimationCount ; ++j )
							{
								UIOChip chip = new UIOChip();
								chip.m_id			= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_x			= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_y			= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_width		= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_height		= U.Bytes2Int( data, filePointer ); filePointer += 4;

								spot.m_chipNumber.Add( chip );
							}

							LoadKeyFrame( spot, data, ref filePointer );

							m_spot.Add( spot );
						}
						else if( U.IsEquals( buff, 0, D.Window ) )
						{
							// Window: a nine-slice frame whose size can follow a binder spot.
							UIOSpot spot = new UIOSpot();
							spot.m_type				= (int)(Type.Window);
							spot.m_isEnable			= true;
							spot.m_groupName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_parentName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_name				= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_attribute		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_animationAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_groupAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;

							if( m_version>=990 )
							{
								spot.m_layoutAlign	= data[filePointer++];
							}
							else
							{
								spot.m_layoutAlign	= 1;
							}

							spot.m_x				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_y				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_init_x			= spot.m_x;
							spot.m_init_y			= spot.m_y;
							spot.m_width			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_height			= U.Bytes2Int( data, filePointer ); filePointer += 4;

							// The bottom field overrides the height just read, and m_right copies
							// the width: m_right and m_bottom keep the authored full size, which
							// SetTime and Run shrink by the width and height rates to get the
							// drawn size.
							spot.m_bottom			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_height			= spot.m_bottom;

							spot.m_right			= spot.m_width;

							// バインドスポットの読み出し
							if( m_version>=991 )
							{
								// The binder spot name exists from version 991; older data leaves
								// m_binderSpot at its default.
								spot.m_binderSpot		= materials[U.Bytes2Int( data, filePointer )];	filePointer += 4;
							}

							// Margins start at zero and are worked out after all spots are read,
							// because the binder may appear later in the file.
							spot.m_topMargin		= 0;
							spot.m_bottomMargin		= 0;
							spot.m_leftMargin		= 0;
							spot.m_rightMargin		= 0;

							spot.m_maxAnimationCount= U.Bytes2Int( data, filePointer ); filePointer += 4;
							for( int j=0 ; j<spot.m_maxAnimationCount ; ++j )
							{
								UIOChip chip		= new UIOChip();
								chip.m_id			= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_x			= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_y			= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_width		= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_height		= U.Bytes2Int( data, filePointer ); filePointer += 4;

								spot.m_chipWindow.Add( chip );
							}

							LoadKeyFrame( spot, data, ref filePointer );

							m_spot.Add( spot );
						}
						else if( U.IsEquals( buff, 0, D.Bar ) )
						{
							// Bar: the same bar fields as PatchBar without the caps; chip 0 is the
							// background, chip 1 the fill, and chips 2 and 3, when present, the
							// shrink and growth layers DrawBarSpot shows while the bar animates.
							UIOSpot spot = new UIOSpot();
							spot.m_type				= (int)(Type.Bar);
							spot.m_isEnable			= true;
							spot.m_groupName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_parentName		= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_name				= materials[U.Bytes2Int( data, filePointer )]; filePointer += 4;
							spot.m_attribute		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_animationAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_groupAttribute	= U.Bytes2Int( data, filePointer ); filePointer += 4;

							if( m_version>=990 )
							{
								spot.m_layoutAlign	= data[filePointer++];
							}
							else
							{
								spot.m_layoutAlign	= 1;
							}

							spot.m_x				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_y				= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_init_x			= spot.m_x;
							spot.m_init_y			= spot.m_y;
							spot.m_width			= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_height			= U.Bytes2Int( data, filePointer ); filePointer += 4;

							spot.m_barAmount		= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_barCurrentRate	= U.Bytes2Int( data, filePointer ); filePointer += 4;
							spot.m_barCurrentValue	= spot.m_barNextValue = spot.m_barCurrentRate * spot.m_width / 100;
							spot.m_maxSpeed			= U.Bytes2Int( data, filePointer ); filePointer += 4;

							spot.m_maxAnimationCount= U.Bytes2Int( data, filePointer ); filePointer += 4;
							for( int j=0 ; j<spot.m_maxAnimationCount ; ++j )
							{
								UIOChip chip = new UIOChip();
								chip.m_id			= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_x			= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_y			= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_width		= U.Bytes2Int( data, filePointer ); filePointer += 4;
								chip.m_height		= U.Bytes2Int( data, filePointer ); filePointer += 4;

								spot.m_chipBar.Add( chip );
							}

							LoadKeyFrame( spot, data, ref filePointer );

							m_spot.Add( spot );
						}
					}
				}

				// Sample: names of images that dummy spots may display, as string-table indices.
				if( U.IsEquals( data, filePointer, D.Sample ) )
				{
					filePointer += 4;
					m_sampleCount = U.Bytes2Int( data, filePointer ); filePointer += 4;
					for( i=0 ; i<m_sampleCount ; ++i )
					{
						m_sampleName.Add( materials[U.Bytes2Int( data, filePointer )] ); filePointer += 4;
					}
				}

				// スポット名⇒スポット生成テーブル作成
				foreach( UIOSpot s in m_spot )
				{
					m_spotDic.Add( s.m_name, s );
				}
			}


			// When useDummy is set, each sample name minus its last extension is loaded through
			// Resources.Load, and each Dummy spot whose dummy name equals a sample name exactly,
			// extension included, gets that texture; with several equal names the last one wins.
			// Example: a sample named ui/face.png loads the resource ui/face. A resource that is
			// not found or is not a Texture leaves null, and DrawDummySpot then skips the spot.
			if( useDummy )
			{
				for( int i=0; i<m_sampleCount; ++i )
				{
					// サンプル画像の読み込み
					string name = m_sampleName[i];
					int p = name.LastIndexOf(".");
					if( p>=0 )
					{
						name = name.Substring(0, p);
					}
					Texture texture = Resources.Load(name) as Texture;
					m_sampleImages.Add( texture );
				}

				for( int i=0; i<m_spotCount; ++i )
				{
					UIOSpot spot = m_spot[i];
					if( spot.m_type == (int)(Type.Dummy) )
					{
						for( int j=0; j<m_sampleCount; ++j )
						{
							if( spot.m_dummyName == m_sampleName[j] )
							{
								spot.m_pChip.m_pImage = m_sampleImages[j];
							}
						}
					}
				}
			}


			// バインドスポットによるマージン計算
			for( int i=0 ; i<m_spotCount ; ++i )
			{
				// For every Window whose binder is not NONE_NAME and names a known spot, the
				// margins record how far each window edge sits from the binder's box, so
				// AdjustSpot can keep the same distances each tick. For a Text binder the box is
				// its text width by its font size, shifted right by alignment (1 centres, 2
				// right-aligns). Example: text at x 100, width 300, text width 200, centred, spans
				// 150 to 350; a window from 130 to 370 gets left margin -20 and right margin 20.
				UIOSpot spot = m_spot[i];
				if( spot.m_type == (int)(Type.Window) && spot.m_binderSpot!="NONE_NAME" )
				{
					UIOSpot bindSpot = FindSpot( spot.m_binderSpot );
					if( bindSpot != null )
					{
						if( bindSpot.m_type == (int)(Type.Text) )
						{
							int bindSpotX = bindSpot.m_x;
							int bindSpotY = bindSpot.m_y;

							if( bindSpot.m_textAlign==1 )
							{
								bindSpotX+=(bindSpot.m_width-bindSpot.m_textWidth)/2;
							}
							else if( bindSpot.m_textAlign==2 )
							{
								bindSpotX+=bindSpot.m_width-bindSpot.m_textWidth;
							}

							spot.m_leftMargin = spot.m_x-(bindSpotX);
							spot.m_topMargin = spot.m_y-(bindSpotY);
							spot.m_rightMargin = (spot.m_x+spot.m_width)-(bindSpotX+bindSpot.m_textWidth);
							spot.m_bottomMargin = (spot.m_y+spot.m_height)-(bindSpotY+bindSpot.m_fontSize);
						}
						else
						{
							spot.m_leftMargin = spot.m_x-(bindSpot.m_x);
							spot.m_topMargin = spot.m_y-(bindSpot.m_y);
							spot.m_rightMargin = (spot.m_x+spot.m_width)-(bindSpot.m_x+bindSpot.m_width);
							spot.m_bottomMargin = (spot.m_y+spot.m_height)-(bindSpot.m_y+bindSpot.m_height);
						}
					}
				}
			}

			// Enables Update's ticking; Clear switches it off again.
			isRunning = true;
			return true;
		}

		/// <summary>
		/// Resets all loaded state through Clear and stops ticking. Pooled UI objects are left as
		/// they are, still showing the last drawn tick, until DeploySpots runs again or they are
		/// destroyed.
		/// </summary>
		public void Unload()
		{
			Clear();
		}

		[Obsolete("Use New Method 'Setup'")]
		public void	SetupUI()
		{
			Setup();
		}

		/// <summary>
		/// Builds the links that Run depends on, then runs a first tick; it needs the spots from
		/// Load. Each pass compares every spot against every other, so the cost grows with the
		/// square of the spot count.
		/// </summary>
		public void Setup()
		{
			//コントロールスポットの親子関係を初期化
			for( int i=0; i<m_spotCount; ++i )
			{
				// Pass one, for each Control: every tag is bound to the spot with the same name,
				// the last match in m_spot winning.
				UIOSpot controlSpot = m_spot[i];
				if( controlSpot.m_type == (int)(Type.Control) )
				{
					for( int j=0; j<controlSpot.m_spotTagCount; ++j )
					{
						UIOSpotTag spotTag = controlSpot.m_spotTag[j];
						for( int k=0; k<m_spotCount; ++k )
						{
							UIOSpot spot = m_spot[k];
							if( spotTag.m_name == spot.m_name )
							{
								spotTag.m_pSpot = spot;
							}
						}
					}

					// Children are chained backwards through m_spot: with children A, B and C in
					// that order, m_pSpotChild is C, C's sibling is B, B's is A, and A's is null.
					// CalculateAbsolutePosition walks this chain.
					UIOSpot pSpotPrev = null;
					for( int j=0; j<m_spotCount; ++j )
					{
						UIOSpot spot = m_spot[j];
						if( controlSpot.m_name == spot.m_parentName )
						{
							spot.m_pSpotParent = controlSpot;
							spot.m_pSpotSiblings = pSpotPrev;
							pSpotPrev = spot;
						}
					}
					controlSpot.m_pSpotChild = pSpotPrev;
				}
			}


			//コントロールスポットの初期化
			for( int i=0; i<m_spotCount; ++i )
			{
				// Pass two calls ChangeSpotTag(0) on every control without a parent; it has to
				// follow pass one, which is where m_pSpotParent gets set.
				UIOSpot spot = m_spot[i];
				if( spot.m_type == (int)(Type.Control) && spot.m_pSpotParent==null )
				{
					spot.ChangeSpotTag(0);
				}
			}


			//スポットグループの親子関係構築
			for( int i=0; i<m_spotCount; i++ )
			{
				// Pass three: a spot in a named group acts as leader for each property bit set in
				// its m_groupAttribute, and every other member of the group gets a pointer to it
				// for that property. When two members set the same bit, the later one in m_spot
				// overwrites the earlier. Spots in the NONE_NAME group take part in no group.
				UIOSpot spotFrom = m_spot[i];
				if( spotFrom.m_groupName=="NONE_NAME" ) continue;

				for( int j=0; j<m_spotCount; j++ )
				{
					if( i==j ) continue;

					UIOSpot spotTo = m_spot[j];
					if( spotFrom.m_groupName!=spotTo.m_groupName ) continue;

					if( (spotFrom.m_groupAttribute&4)!=0 )
					{ 
						spotTo.m_pSpotGroupScaleX = spotFrom;	//X軸スケールを従う
					}
					if( (spotFrom.m_groupAttribute&8)!=0 )
					{ 
						spotTo.m_pSpotGroupScaleY = spotFrom;	//Y軸スケールを従う
					}
					if( (spotFrom.m_groupAttribute&16)!=0 )
					{ 
						spotTo.m_pSpotGroupRotation = spotFrom;	//回転を従う
					}
					if( (spotFrom.m_groupAttribute&32)!=0 )
					{ 
						spotTo.m_pSpotGroupTransparency = spotFrom;	//透明度を従う
					}
					if( (spotFrom.m_groupAttribute&1)!=0 )
					{ 
						spotTo.m_pSpotGroupX = spotFrom;	//位移量（X）を従う
					}
					if( (spotFrom.m_groupAttribute&2)!=0 )
					{ 
						spotTo.m_pSpotGroupY = spotFrom;	//位移量（Y）を従う
					}
				}
			}


			// A first Run fills positions, display sizes and group-following before any drawing.
			Run();
		}

		/// <summary>
		/// Stores the caller's array itself, not a copy, so later changes to its elements are seen
		/// by the drawers; chip ids index into it.
		/// </summary>
		public void RegisterImages( Texture[] textures )
		{
			images = textures;
		}

		[Obsolete("Use New Method 'SetTime'")]
		public void SetFrame(
			UIOSpot pSpot,
			int frame,
			bool isFirst = false)
		{
			SetTime( pSpot, frame, isFirst );
		}

		/// <summary>
		/// Sets a spot's animated properties for the given frame from its keyframes. The animation
		/// attribute comes from the last keyframe once the frame reaches it, else from the keyframe
		/// starting the segment that holds the frame; before the first keyframe it is left alone.
		/// With one keyframe, scale, alpha, rotation, acceleration and height rate are copied but
		/// position is not. With more, the first segment enclosing the frame is interpolated; past
		/// the last keyframe nothing changes, so values stay as the previous tick left them.
		/// </summary>
		public void SetTime(
			UIOSpot pSpot,
			int frame,
			bool isFirst = false)
		{
			bool useGroup = false;

			// Grouped spots move only along the axes their own group bits allow, and only when
			// acceleration is not linear; see below.
			if( pSpot.m_groupName!="NONE_NAME" ) useGroup = true;


			//アニメーション属性の決定（最終２コマのアニメーション属性を優先する）
			if( pSpot.m_keyFrameCount>0 && frame>=pSpot.m_keyFrame[pSpot.m_keyFrameCount-1].m_frame )
			{
				UIOKeyFrame	nextKeyFrame = pSpot.m_keyFrame[pSpot.m_keyFrameCount-1];
				pSpot.m_animationAttribute = nextKeyFrame.m_animationAttribute;
			}
			else
			{
				for( int i=0; i<pSpot.m_keyFrameCount-1; ++i )
				{
					UIOKeyFrame	nowKeyFrame  = pSpot.m_keyFrame[i];
					UIOKeyFrame	nextKeyFrame = pSpot.m_keyFrame[i+1];
					if( nowKeyFrame.m_frame <= frame && frame < nextKeyFrame.m_frame )
					{
						pSpot.m_animationAttribute = nowKeyFrame.m_animationAttribute;
						break;
					}
				}
			}

			//スポット属性の決定
			if( pSpot.m_keyFrameCount==1 )
			{
				UIOKeyFrame keyFrame = pSpot.m_keyFrame[0];
				pSpot.m_scaleX				= keyFrame.m_scaleX;
				pSpot.m_scaleY				= keyFrame.m_scaleY;
				pSpot.m_alpha				= keyFrame.m_alpha;
				pSpot.m_rotation			= keyFrame.m_rotation;
				pSpot.m_acceleration		= keyFrame.m_acceleration;
				pSpot.m_widthRate			= 1000;
				pSpot.m_heightRate			= keyFrame.m_heightRate;

			}
			else
			{
				for( int i=0; i<pSpot.m_keyFrameCount-1; ++i )
				{
					UIOKeyFrame	nowKeyFrame  = pSpot.m_keyFrame[i];
					UIOKeyFrame	nextKeyFrame = pSpot.m_keyFrame[i+1];

					// Segment ends are inclusive here but half-open in the attribute search above,
					// so at a frame shared by two segments the earlier one wins and yields its end
					// keyframe's values.
					if( nowKeyFrame.m_frame<=frame && frame<=nextKeyFrame.m_frame )
					{
						// Consecutive keyframes need different frames, since interval is used as a
						// divisor below.
						int interval = nextKeyFrame.m_frame-nowKeyFrame.m_frame;

						frame -= nowKeyFrame.m_frame;

						// Integer interpolation: now + (next - now) * offset / interval. Example:
						// scaleX 1000 at frame 10 and 2000 at frame 30, evaluated at frame 20,
						// gives 1000 + 1000 * 10 / 20 = 1500.
						pSpot.m_scaleX				= nowKeyFrame.m_scaleX			+(nextKeyFrame.m_scaleX			-nowKeyFrame.m_scaleX)			*frame/interval;
						pSpot.m_scaleY				= nowKeyFrame.m_scaleY			+(nextKeyFrame.m_scaleY			-nowKeyFrame.m_scaleY)			*frame/interval;
						pSpot.m_rotation			= nowKeyFrame.m_rotation		+(nextKeyFrame.m_rotation		-nowKeyFrame.m_rotation)		*frame/interval;
						pSpot.m_alpha				= nowKeyFrame.m_alpha			+(nextKeyFrame.m_alpha			-nowKeyFrame.m_alpha)			*frame/interval;
						pSpot.m_widthRate			= nowKeyFrame.m_widthRate		+(nextKeyFrame.m_widthRate		-nowKeyFrame.m_widthRate)		*frame/interval;
						pSpot.m_heightRate			= nowKeyFrame.m_heightRate		+(nextKeyFrame.m_heightRate		-nowKeyFrame.m_heightRate)		*frame/interval;

						// A Window's drawn size is the chip 0 and chip 5 widths plus the rest of
						// m_right scaled by the width rate in thousandths. Example: m_right 300,
						// both chip widths 16, width rate 500: 32 + (300 - 32) * 500 / 1000 = 166.
						// Height works the same with m_bottom and the chip 0 and chip 6 heights.
						if( pSpot.m_type == (int)(Type.Window) )
						{
							int fixedW = pSpot.m_chipWindow[0].m_width + pSpot.m_chipWindow[5].m_width;
							int variableW = ((pSpot.m_right-pSpot.m_chipWindow[0].m_width-pSpot.m_chipWindow[5].m_width)*pSpot.m_widthRate)/1000;
							pSpot.m_width = fixedW + variableW;

							int fixedH = pSpot.m_chipWindow[0].m_height + pSpot.m_chipWindow[6].m_height;
							int variableH = ((pSpot.m_bottom-pSpot.m_chipWindow[0].m_height-pSpot.m_chipWindow[6].m_height)*pSpot.m_heightRate)/1000;
							pSpot.m_height = fixedH + variableH;
						}

						pSpot.m_acceleration		= nowKeyFrame.m_acceleration	+(nextKeyFrame.m_acceleration	-nowKeyFrame.m_acceleration)	*frame/interval;

						//X座標、Y座標の決定
						if( pSpot.m_acceleration == 1000 )
						{
							// Acceleration 1000 means plain linear motion on both axes, grouped or
							// not; any other value bends the path through U.Interpolate with N =
							// acceleration / 1000, for example 1.5 for 1500.
							pSpot.m_x = nowKeyFrame.m_x + (nextKeyFrame.m_x - nowKeyFrame.m_x) * frame / interval;
							pSpot.m_y = nowKeyFrame.m_y + (nextKeyFrame.m_y - nowKeyFrame.m_y) * frame / interval;
						}
						else
						{
							//Nの補正＝現在の加速度
							float N = (float)pSpot.m_acceleration/1000f;

							//Mの補正＝グループの基準スポット限定で共通の加速度を参照する。
							if( useGroup )
							{
								// A grouped spot only updates the axes its own bits 1 (X) and 2
								// (Y) select; the other axis keeps its value from earlier ticks.
								if( (pSpot.m_groupAttribute & 1)!=0 )
								{
									pSpot.m_x = U.Interpolate( nowKeyFrame.m_x, nextKeyFrame.m_x, interval, frame, N );
								}
								if( (pSpot.m_groupAttribute & 2)!=0 )
								{
									pSpot.m_y = U.Interpolate( nowKeyFrame.m_y, nextKeyFrame.m_y, interval, frame, N );
								}
							}
							else
							{
								pSpot.m_x = U.Interpolate( nowKeyFrame.m_x, nextKeyFrame.m_x, interval, frame, N );
								pSpot.m_y = U.Interpolate( nowKeyFrame.m_y, nextKeyFrame.m_y, interval, frame, N );
							}
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Each tick, moves a Window bound to a binder spot so its edges keep the margins Load
		/// recorded around the binder's current box. With keyframes the new size goes into m_right
		/// and m_bottom, the full size SetTime then scales by the rates; without them it goes into
		/// m_width and m_height directly. Example continuing Load's: the centred text grows to
		/// width 260, so its box spans 120 to 380, and the window becomes x 100 with size 300.
		/// </summary>
		public void AdjustSpot( UIOSpot pSpot )
		{
			// バインドスポットによるマージン計算
			if( pSpot.m_type == (int)(Type.Window) && pSpot.m_binderSpot!=string.Empty )
			{
				UIOSpot bindSpot = FindSpot( pSpot.m_binderSpot );

				if( bindSpot != null )
				{
					int bindSpotX = bindSpot.m_x;
					int bindSpotY = bindSpot.m_y;
					int rbX = 0;
					int rbY = 0;

					if( bindSpot.m_type == (int)(Type.Text) )
					{
						if( bindSpot.m_textAlign==1 )
						{
							bindSpotX += (bindSpot.m_width-bindSpot.m_textWidth)/2;
						}
						else if( bindSpot.m_textAlign==2 )
						{
							bindSpotX += bindSpot.m_width-bindSpot.m_textWidth;
						}

						rbX = bindSpotX + bindSpot.m_textWidth;
						rbY = bindSpotY + bindSpot.m_fontSize;

					}
					else
					{
						rbX = bindSpotX + bindSpot.m_width;
						rbY = bindSpotY + bindSpot.m_height;
					}

					int rightX = rbX + pSpot.m_rightMargin;
					int rightY = rbY + pSpot.m_bottomMargin;
					int leftX = bindSpotX + pSpot.m_leftMargin;
					int leftY = bindSpotY + pSpot.m_topMargin;

					if( pSpot.m_keyFrameCount>0 )
					{
						pSpot.m_x = leftX;
						pSpot.m_y = leftY;
						pSpot.m_right = rightX - leftX;
						pSpot.m_bottom = rightY - leftY;
					}
					else
					{
						pSpot.m_x = leftX;
						pSpot.m_y = leftY;
						pSpot.m_width = rightX - leftX;
						pSpot.m_height = rightY - leftY;
					}
				}
			}
		}

		[Obsolete("Use New Method 'CalculateAbsolutePosition'")]
		public void GetParentPosition( UIOSpot pSpotParent )
		{
			CalculateAbsolutePosition( pSpotParent );
		}

		/// <summary>
		/// Passes a Control's movement during this tick on to its children. The shift is the
		/// parent's m_x and m_y minus the backup Run took at the start of the tick; each child
		/// moves by it, and so does every one of the child's keyframes, because otherwise SetTime
		/// would put the child back on its old path next tick. Attribute bit 4 also copies the
		/// parent's animation attribute and bit 2 its alpha. m_isNotify, raised by Run, makes each
		/// control pass its shift on at most once per tick.
		/// </summary>
		public void CalculateAbsolutePosition( UIOSpot pSpotParent )
		{
			if( pSpotParent.m_isNotify )
			{
				if( pSpotParent.m_type == (int)(Type.Control) )
				{
					//子要素に変化量を伝える
					for( UIOSpot pSpotChild = pSpotParent.m_pSpotChild; pSpotChild!=null; pSpotChild = pSpotChild.m_pSpotSiblings )
					{
						int xx = pSpotParent.m_x - pSpotParent.m_backupX;
						int yy = pSpotParent.m_y - pSpotParent.m_backupY;

						//X座標、Y座標
						pSpotChild.m_x += xx;
						pSpotChild.m_y += yy;


						//アニメーション属性
						if( (pSpotParent.m_attribute & 4) != 0 )
						{
							pSpotChild.m_animationAttribute = pSpotParent.m_animationAttribute;
						}

						//透明度
						if( (pSpotParent.m_attribute & 2) != 0 )
						{
							pSpotChild.m_alpha = pSpotParent.m_alpha;
						}

						//アニメーション軌跡
						for( int i=0; i<pSpotChild.m_keyFrameCount; ++i )
						{
							pSpotChild.m_keyFrame[i].m_x += xx;
							pSpotChild.m_keyFrame[i].m_y += yy;
						}

						//子要素のサブコントロールスポットならば再起処理を呼び出す（さらに下の子要素へ伝える）
						if( pSpotChild.m_type == (int)(Type.Control) && pSpotChild.m_pSpotChild!=null )
						{
							// A child control has already been shifted, so its own delta against
							// its backup includes the parent's move and reaches the grandchildren
							// too. Example: the parent moves 30 right and the child control does
							// not animate; its delta is 30 and its children move 30.
							CalculateAbsolutePosition( pSpotChild );
						}
					}
					
					//伝播が完了したら通知フラグを下げる
					pSpotParent.m_isNotify = false;
				}
			}
		}



		/// <summary>
		/// Applies group following at the end of Run. A follower copies the scale of its X or Y
		/// scale leader and recomputes its display size and position so it scales about the
		/// leader's centre, copies rotation and alpha from those leaders, and adds the tick's
		/// movement of its X and Y leaders. Example for X: leader x 100, width 100 (centre 150);
		/// follower x 200, width 50 (centre 225), scale 2000: display width 100, display x = 150 +
		/// 75 * 2 - 50 = 250.
		/// </summary>
		public void RestoreGroup()
		{
			for( int i=0; i<m_spotCount; i++ )
			{
				UIOSpot spot = m_spot[i];

				if	( spot.m_pSpotGroupScaleX != null )
				{
					//スケールを従わせる
					spot.m_scaleX				= spot.m_pSpotGroupScaleX.m_scaleX;
					//スケール変化に応じて「スポットX座標」を変更する
					int thisWidth				= spot.m_width;
					int scaleWidth				= (thisWidth*spot.m_scaleX)/1000;
					spot.m_displayW				= scaleWidth;


					int baseSpotMiddleX			= spot.m_pSpotGroupScaleX.m_x + spot.m_pSpotGroupScaleX.m_width/2;
					int thisSpotMiddleX			= spot.m_x + spot.m_width/2;
					spot.m_displayX				= baseSpotMiddleX + ((thisSpotMiddleX - baseSpotMiddleX) * spot.m_scaleX) / 1000;
					spot.m_displayX				-= scaleWidth/2;
				}

				if	( spot.m_pSpotGroupScaleY != null )
				{
					//スケールを従わせる
					spot.m_scaleY				= spot.m_pSpotGroupScaleY.m_scaleY;
					//スケール変化に応じて「スポットY座標」を変更する
					int thisHeight				= spot.m_height;
					int scaleHeight				= (thisHeight*spot.m_scaleY)/1000;
					spot.m_displayH				= scaleHeight;


					int baseSpotMiddleY			= spot.m_pSpotGroupScaleY.m_y + spot.m_pSpotGroupScaleY.m_height/2;
					int thisSpotMiddleY			= spot.m_y + spot.m_height/2;
					spot.m_displayY				= baseSpotMiddleY + ((thisSpotMiddleY - baseSpotMiddleY) * spot.m_scaleY) / 1000;
					spot.m_displayY				-= scaleHeight/2;
				}

				if	( spot.m_pSpotGroupRotation != null )
				{
					//回転を従わせる
					spot.m_rotation				= spot.m_pSpotGroupRotation.m_rotation;
				}

				if	( spot.m_pSpotGroupTransparency != null )
				{
					//透明度を従わせる
					spot.m_alpha				= spot.m_pSpotGroupTransparency.m_alpha;
				}


				if	( spot.m_pSpotGroupX != null )
				{
					//X座標を従わせる
					int spotXDelta				= spot.m_pSpotGroupX.m_x - spot.m_pSpotGroupX.m_backupX;
					spot.m_x					+= spotXDelta;
				}

				if	( spot.m_pSpotGroupY != null )
				{
					//Y座標を従わせる
					int spotYDelta				= spot.m_pSpotGroupY.m_y - spot.m_pSpotGroupY.m_backupY;
					spot.m_y					+= spotYDelta;
				}
			}
		}

		/// <summary>
		/// Variant of RestoreGroup that reads the group attribute bits directly rather than the
		/// pointers Setup builds. For each spot in a named group it applies the enabled properties
		/// to every other same-group spot, measuring movement against m_spotBackup at the same
		/// index, so that list needs a snapshot of m_spot first.
		/// </summary>
		public void RestoreGroup2()
		{
			for( int i=0; i<m_spotCount; i++ )
			{
				if( m_spot[i].m_groupName=="NONE_NAME" ) continue;

				UIOSpot spotFrom = m_spot[i];
				UIOSpot spotBackup = m_spotBackup[i];
				for( int j=0; j<m_spotCount; j++ )
				{
					if( i==j ) continue;

					UIOSpot spotTo = m_spot[j];

					int xx = spotFrom.m_x - spotBackup.m_x;
					int yy = spotFrom.m_y - spotBackup.m_y;

					if	(	spotFrom.m_groupName == spotTo.m_groupName	)
					{
						if( (spotFrom.m_groupAttribute & 4) != 0 )
						{
							//スケールを従わせる
							spotTo.m_scaleX			= spotFrom.m_scaleX;
							//スケール変化に応じて「スポットX座標」を変更する
							int thisWidth			= spotTo.m_width;
							int scaleWidth			= (thisWidth*spotTo.m_scaleX)/1000;
							spotTo.m_displayW		= scaleWidth;


							int baseSpotMiddleX		= spotFrom.m_x + spotFrom.m_width/2;
							int thisSpotMiddleX		= spotTo.m_x + spotTo.m_width/2;
							spotTo.m_displayX		= baseSpotMiddleX + ((thisSpotMiddleX - baseSpotMiddleX) * spotTo.m_scaleX) / 1000;
							spotTo.m_displayX		-= scaleWidth/2;
						}
						if( (spotFrom.m_groupAttribute & 8) != 0 )
						{
							//スケールを従わせる
							spotTo.m_scaleY			= spotFrom.m_scaleY;
							//スケール変化に応じて「スポットY座標」を変更する
							int thisHeight			= spotTo.m_height;
							int scaleHeight			= (thisHeight*spotTo.m_scaleY)/1000;
							spotTo.m_displayH		= scaleHeight;


							int baseSpotMiddleY		= spotFrom.m_y + spotFrom.m_height/2;
							int thisSpotMiddleY		= spotTo.m_y + spotTo.m_height/2;
							spotTo.m_displayY		= baseSpotMiddleY + ((thisSpotMiddleY - baseSpotMiddleY) * spotTo.m_scaleY) / 1000;
							spotTo.m_displayY		-= scaleHeight/2;
						}
						if( (spotFrom.m_groupAttribute & 16) != 0 )
						{
							//回転を従わせる
							spotTo.m_rotation		= spotFrom.m_rotation;
						}
						if( (spotFrom.m_groupAttribute & 32) != 0 )
						{
							//透明度を従わせる
							spotTo.m_alpha			= spotFrom.m_alpha;
						}

						if( (spotFrom.m_groupAttribute & 1) != 0 )
						{
							//X座標を従わせる
							spotTo.m_x += xx;
						}
						if( (spotFrom.m_groupAttribute & 2) != 0 )
						{
							//Y座標を従わせる
							spotTo.m_y += yy;
						}
					}
				}
			}
		}

		[Obsolete("Use New Method 'Run'")]
		public void NextFrame(bool isFirst = false)
		{
			Run( isFirst );
		}

		/// <summary>
		/// Advances the whole scene by one tick. The order matters: positions are backed up first
		/// so later passes can measure this tick's movement; SetTime and AdjustSpot then set
		/// animated values; display sizes follow from the new size and scale; per-type counters
		/// advance typing, flipbooks, bars and keyframe playback; and finally control movement and
		/// group following are applied, both needing the backups and the new positions.
		/// </summary>
		public void Run( bool isFirst = false )
		{
			//仮バックアップ
			for( int i=0; i<m_spotCount; i++ )
			{
				UIOSpot spot = m_spot[i];
				spot.m_backupX = spot.m_x;
				spot.m_backupY = spot.m_y;
			}

			//「SPOT属性」の決定、「KeyFrame属性」の決定
			for( int i=0; i<m_spotCount; i++ )
			{
				UIOSpot spot = m_spot[i];

				SetTime( spot, spot.m_frame, isFirst );
			}

			//「バインドスポットによるマージン再計算」
			for( int i=0; i<m_spotCount; i++ )
			{
				UIOSpot spot = m_spot[i];

				AdjustSpot( spot );
			}

			//表示サイズの計算
			for( int i=0; i<m_spotCount; i++ )
			{
				UIOSpot spot = m_spot[i];

				// Display size is the size scaled in thousandths, and the display position moves
				// back by half the growth so the spot scales about its centre. Example: width 100
				// at scale 1500 gives display width 150 and display x = x - 25.
				int spotW = spot.m_width;
				int spotH = spot.m_height;

				int scaleW = (spotW*spot.m_scaleX)/1000;
				int scaleH = (spotH*spot.m_scaleY)/1000;

				spot.m_displayW = scaleW;
				spot.m_displayH = scaleH;
				spot.m_displayX = spot.m_x - (scaleW-spotW)/2;
				spot.m_displayY = spot.m_y - (scaleH-spotH)/2;


				spot.m_centerX = scaleW/2;
				spot.m_centerY = scaleH/2;

				// Windows recompute display size from the corner chips and rates as SetTime does,
				// then scale it, with the centre taken as half the scaled m_right and m_bottom.
				if( spot.m_type == (int)(Type.Window) )
				{
					int fixedW		= spot.m_chipWindow[0].m_width + spot.m_chipWindow[5].m_width;
					int variableW	= ((spot.m_right-spot.m_chipWindow[0].m_width-spot.m_chipWindow[5].m_width)*spot.m_widthRate)/1000;
					int displayW	= fixedW + variableW;
					displayW		= (displayW*spot.m_scaleX)/1000;
					spot.m_displayW	= displayW;


					int right = spot.m_right;
					int displayR = (right*spot.m_scaleX)/1000;
					spot.m_centerX	= displayR/2;


					int fixedH		= spot.m_chipWindow[0].m_height + spot.m_chipWindow[6].m_height;
					int variableH	= ((spot.m_bottom-spot.m_chipWindow[0].m_height-spot.m_chipWindow[6].m_height)*spot.m_heightRate)/1000;
					int displayH	= fixedH + variableH;
					displayH		= (displayH*spot.m_scaleY)/1000;
					spot.m_displayH	= displayH;


					int bottom = spot.m_bottom;
					int displayB = (bottom*spot.m_scaleY)/1000;
					spot.m_centerY	= displayB/2;
				}
			}

			//プッシュ管理（テキスト、アニメーション、拡張機能）
			for( int i=0; i<m_spotCount; i++ )
			{
				UIOSpot spot = m_spot[i];

				if	( spot.m_isEnable )
				{
					if	( spot.m_type == (int)(Type.Text) )
					{
						// Text spots count ticks here; DrawTextSpot reveals the next character
						// once the count passes m_maxSpeed and resets it.
						spot.m_speed++;
					}

					// Flipbook: with more than one chip, the shown chip changes once the tick
					// counter passes m_maxSpeed, so each frame lasts m_maxSpeed + 1 ticks; with
					// m_maxSpeed 2 it changes every third tick. The chip at m_animationCount is
					// shown before the count moves on, so the first change shows chip 0, and the
					// count wraps to 0 after the last chip.
					if( spot.m_type == (int)(Type.Image) )
					{
						//毎フレーム更新
						if	( spot.m_maxAnimationCount>1 )
						{
							spot.m_speed++;
							if( spot.m_speed > spot.m_maxSpeed )
							{
								spot.m_speed = 0;
								spot.m_pChip = spot.m_chipAnimation[spot.m_animationCount];
								spot.m_animationCount++;
								if	( spot.m_animationCount >= spot.m_maxAnimationCount )
								{
									spot.m_animationCount = 0;
								}
							}
						}
					}


					//バーの伸縮処理
					if	( spot.m_type == (int)(Type.Bar) )
					{
						// Bars with more than two chips step the current value toward the target
						// by m_barAmount every m_maxSpeed + 1 ticks, clamping on arrival. Example:
						// current 150, target 100, amount 20 goes 130, 110, then 100.
						if	( spot.m_maxAnimationCount > 2 )
						{
							spot.m_speed++;
							if( spot.m_speed > spot.m_maxSpeed )
							{
								spot.m_speed = 0;

								//推移アニメーション処理
								if	( spot.m_barCurrentValue>spot.m_barNextValue )
								{
									spot.m_barCurrentValue -= spot.m_barAmount;

									//手数を減らすためにオーバーアニメーションをキャッチ
									if	( spot.m_barCurrentValue<spot.m_barNextValue )
									{
										spot.m_barCurrentValue = spot.m_barNextValue;
									}
								}
								if	( spot.m_barCurrentValue<spot.m_barNextValue )
								{
									spot.m_barCurrentValue += spot.m_barAmount;

									//手数を減らすためにオーバーアニメーションをキャッチ
									if	( spot.m_barCurrentValue>spot.m_barNextValue )
									{
										spot.m_barCurrentValue = spot.m_barNextValue;
									}
								}
							}
						}
					}


					//毎フレームアニメーション
					if	( spot.m_isAnimation && spot.m_keyFrameCount!=0 )
					{
						// Keyframe playback, only for spots with m_isAnimation set and keyframes.
						// Before the last frame, a non-zero m_padding is counted down first and
						// holds the frame still; after that the frame advances by one per tick.
						if	( spot.m_last>spot.m_frame )
						{
							if	( spot.m_padding == 0 )
							{
								spot.m_frame++;
							}
							else
							{
								spot.m_padding--;
							}
						}
						else
						{
							//Control-SpotのSpotTagのChange判定
							if	( spot.m_pSpotParent!=null )
							{
								// At the end of its animation, a child whose parent's active tag
								// is bound to it, with next-control on, switches the parent to
								// that tag's next id. The check runs again on each tick the spot
								// stays at its end.
								for( int j=0; j<spot.m_pSpotParent.m_spotTagCount; j++ )
								{
									UIOSpotTag spotTag = spot.m_pSpotParent.m_spotTag[j];

									if( spot.m_pSpotParent.m_spotTagID==spotTag.m_id )
									{
										//スポットセットが紐付けられている
										if( spot == spotTag.m_pSpot )
										{
											//ネクスト制御が有効であれば
											if( spotTag.m_isNextControl == (int)1 )
											{
												spot.m_pSpotParent.ChangeSpotTag( spotTag.m_nextControlID );
											}
										}
									}
								}
							}

							//ループ属性があればスタートフレームに戻す
							if	( spot.m_isLoop == 1 )
							{
								// Looping spots jump back to their first keyframe frame; others
								// stay at the end.
								spot.m_frame = spot.m_first;
							}
						}
					}
				}
			}

			//通知フラグの立ち上げ
			for( int i=0; i<m_spotCount; i++ )
			{
				// Every spot is marked so each control passes its movement on at most once;
				// CalculateAbsolutePosition lowers the flag on controls as it goes.
				UIOSpot spot = m_spot[i];
				spot.m_isNotify = true;
			}

			// スポットの種類によって絶対座標を決める
			for( int i=0; i<m_spotCount; i++ )
			{
				// Only top-level controls start the propagation; nested ones are reached through
				// recursion, so they see their parent's shift first.
				UIOSpot spot = m_spot[i];
				if( spot.m_type == (int)(Type.Control) && spot.m_pSpotParent==null )
				{
					CalculateAbsolutePosition( spot );
				}
			}

			//グループ属性による座標決定
			RestoreGroup();
		}

		/// <summary>
		/// Sends a spot to its drawer by type. Mask and MaskOff spots draw nothing themselves but
		/// open and close the mask that holds the objects drawn after them; Control spots and
		/// unknown types draw nothing.
		/// </summary>
		public void DrawSpot( UIOSpot spot )
		{
			switch( spot.m_type )
			{
				case (int)(Type.Image):		{ DrawImageSpot( spot ); } break;
				case (int)(Type.Dummy):		{ DrawDummySpot( spot ); } break;
				case (int)(Type.Text):		{ DrawTextSpot( spot ); } break;
				case (int)(Type.PatchBar):	{ DrawPatchBarSpot( spot ); } break;
				case (int)(Type.Box):		{ DrawBoxSpot( spot ); } break;
				case (int)(Type.Mask):		{ SetMask( m_x + spot.m_x, m_y + spot.m_y, spot.m_width, spot.m_height ); } break;
				case (int)(Type.MaskOff):	{ ClearMask(); } break;
				case (int)(Type.Number):	{ DrawNumberSpot( spot ); } break;
				case (int)(Type.Window):	{ DrawWindowSpot( spot ); } break;
				case (int)(Type.Bar):		{ DrawBarSpot( spot ); } break;
				default:
					break;
			}
		}

		/// <summary>
		/// Moves a Control to the given layout position, runs a full tick and draws the spots bound
		/// to tags whose id equals its current tag id. Because Run advances every spot, each call
		/// also moves all animations one step on. Non-control spots are ignored.
		/// </summary>
		public void DrawControl(
			UIOSpot	pSpot,
			int		x,
			int		y)
		{
			if	( pSpot.m_type != (int)(Type.Control) ) return;

			pSpot.m_x = x;
			pSpot.m_y = y;

			Run();

			for( int i=0; i<pSpot.m_spotTagCount; i++ )
			{
				if	(
						pSpot.m_spotTagID == pSpot.m_spotTag[i].m_id
					)
				{
					DrawSpot( pSpot.m_spotTag[i].m_pSpot );
				}
			}
		}

		/// <summary>
		/// Draws each enabled spot whose animation attribute bit 1 is clear, in m_spot order.
		/// Unlike DeploySpots it leaves order and the pool counters as they are, so its objects
		/// follow whatever has already been pulled this tick and leftovers are not deactivated.
		/// </summary>
		public void DrawScene()
		{
			for( int i=0; i<m_spotCount; i++ )
			{
				UIOSpot pSpot = m_spot[i];
				if( pSpot.m_isEnable && (pSpot.m_animationAttribute&0x00000001)==0 )
				{
					DrawSpot( pSpot );
				}
			}
		}

		/// <summary>
		/// Same drawing as DrawScene after first wrapping a scrolling background: when the named
		/// spot's chip source x or y is move_limit or more away from the spot's initial position,
		/// that coordinate is set back to it. Example: initial 0, limit 512, a chip x of 512 resets
		/// to 0 while 511 stays.
		/// </summary>
		public void DrawScene2( string background, int move_limit, float spd_coordinate )
		{
			// move_limit分移動したら初期値に戻す処理
			UIOSpot bg = FindSpot( background );
			if( bg!=null )
			{
				if( spd_coordinate==0.0f ) spd_coordinate = 1.0f;

				// 初期位置と現在位置の差
				int dx = Mathf.Abs( bg.m_chip.m_x - bg.m_init_x );
				int dy = Mathf.Abs( bg.m_chip.m_y - bg.m_init_y );
				if( dx>=move_limit ) bg.m_chip.m_x = bg.m_init_x;
				if( dy>=move_limit ) bg.m_chip.m_y = bg.m_init_y;
			}

			// ここから普通に描画処理
			for( int i=0; i<m_spotCount; i++ )
			{
				UIOSpot pSpot = m_spot[i];
				if( pSpot.m_isEnable && (pSpot.m_animationAttribute&0x00000001)==0 )
				{
					DrawSpot( pSpot );
				}
			}
		}

		/// <summary>
		/// Same as DrawScene, limited to spots whose group name equals groupName.
		/// </summary>
		public void DrawGroup( string groupName )
		{
			for( int i=0; i<m_spotCount; i++ )
			{
				UIOSpot pSpot = m_spot[i];
				if	(	pSpot.m_isEnable && (pSpot.m_animationAttribute&0x00000001)==0 && 
						groupName==pSpot.m_groupName )
				{
					DrawSpot( pSpot );
				}
			}
		}

		[Obsolete("Use New Method 'UISpot#ChangeSpotTag'")]
		public void	SetSpotTag(
			UIOSpot pSpot,
			int		tagID)
		{
			pSpot.ChangeSpotTag( tagID );
		}

		[Obsolete("Use New Method 'UIOSpot#DisableChild'")]
		public void SetChildDisable( UIOSpot pSpot )
		{
			pSpot.DisableChild();
		}

		[Obsolete("Use New Method 'UIOSpot#EnableChild'")]
		public void SetChildEnable( UIOSpot pSpot )
		{
			pSpot.EnableChild();
		}


		/// <summary>
		/// Returns the topmost enabled Control with the touch attribute whose rectangle holds the
		/// point, or null. The search runs from the end of m_spot, so spots drawn later win. The
		/// rectangle uses layout position and size, not display values, and includes its left and
		/// top edges but not its right and bottom: with scene x 0, spot x 10 and width 20, x 10
		/// hits and x 30 misses.
		/// </summary>
		public UIOSpot TouchSpot(
			int		x,
			int		y)
		{
			for( int i=m_spotCount-1; i>=0; --i )
			{
				UIOSpot pSpot = m_spot[i];

				if (!pSpot.m_isEnable)
				{
					continue;
				}
				if	(
						pSpot.m_type == (int)(Type.Control) && 
						(pSpot.m_attribute & (int)(Attribute.Control.Touch))!=0
					)
				{
					if (x >= (m_x + pSpot.m_x)
					 && x < (m_x + pSpot.m_x + pSpot.m_width)
					 && y >= (m_y + pSpot.m_y)
					 && y < (m_y + pSpot.m_y + pSpot.m_height)
						)
					{
						return pSpot;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Tests the point against one named spot of any type, enabled or not, with the same
		/// half-open rectangle; null when the name is unknown or the point is outside.
		/// </summary>
		public UIOSpot TouchSpot(
			string	spotName, 
			int		x, 
			int		y)
		{
			UIOSpot spot = FindSpot( spotName );
			if( spot==null ) return null;

			if	(
				(x >= m_x + spot.m_x)
			 && (x < m_x + spot.m_x + spot.m_width)
			 && (y >= m_y + spot.m_y)
			 && (y < m_y + spot.m_y + spot.m_height)
				)
			{
				return spot;
			}
			return null;
		}

		[Obsolete("Use New Method 'FindSpot'")]
		public UIOSpot GetSpot( string name )
		{
			return FindSpot( name );
		}

		/// <summary>
		/// Returns null for unknown names. The dictionary is only filled by the binary Load, and a
		/// null name makes ContainsKey throw.
		/// </summary>
		public UIOSpot FindSpot( string name )
		{
			if( !m_spotDic.ContainsKey( name ) ) {
				return null;
			}
			return m_spotDic[name];
		}

		/// <summary>
		/// Sets a bar's target as a percentage of its width; the rate is truncated, so 62.9 on
		/// width 200 gives 62 percent and 124 pixels. PatchBar jumps at once. Bar jumps only when
		/// isAnimation is false; otherwise Run moves the current value toward the target over later
		/// ticks. Other spot types are ignored.
		/// </summary>
		public void	SetSpotBar(
			UIOSpot pSpot,
			float 	rate,
			bool	isAnimation)
		{
			if( pSpot.m_type == (int)(Type.PatchBar) )
			{
				pSpot.m_barNextRate = (int)rate;
				pSpot.m_barNextValue = pSpot.m_barNextRate * pSpot.m_width / 100;
				pSpot.m_barCurrentRate = pSpot.m_barNextRate;
				pSpot.m_barCurrentValue = pSpot.m_barNextValue;
			}
			else if( pSpot.m_type == (int)(Type.Bar) )
			{
				pSpot.m_barNextRate = (int)rate;
				pSpot.m_barNextValue = pSpot.m_barNextRate * pSpot.m_width / 100;

				//アニメーションが無しの場合は現在のバー幅を即時変更する
				if( !isAnimation )
				{
					pSpot.m_barCurrentRate = pSpot.m_barNextRate;
					pSpot.m_barCurrentValue = pSpot.m_barNextValue;
				}
			}
		}

		/// <summary>
		/// Only the size is stored; m_textWidth, which alignment and window binding use, changes
		/// only when SetText measures again.
		/// </summary>
		public void	SetFontSize(
			UIOSpot	spot, 
			int		fonstSize)
		{
			spot.m_fontSize = fonstSize;
		}

		/// <summary>
		/// Stores new text, measures its widest line with markup left out into m_textWidth, and
		/// puts the typing cursor at the end so the whole text shows. A # and the character after
		/// it are skipped. After @, an optional digit 0 to 7 is taken, then in order an optional n
		/// for a line break, r for bold off and b for bold on; bold spans are wrapped in b tags so
		/// bold width is measured. Example: Hi@nWorld measures Hi and World and keeps the wider.
		/// </summary>
		public void SetText(
			UIOSpot spot, 
			string text)
		{
			spot.m_text = text;

			// フォントサイズを取得
			int fontSize = spot.m_fontSize;

			// #無効で計算
			if( spot.m_isDisableMetacharacter )
			{
				// With metacharacters off the raw string, markup included, is measured as one
				// line.
				float[] size = MeasureString( text, fontSize );
				spot.m_textWidth = (int)size[0];
				spot.m_textOffset = text.Length;
				return;
			}

			string mojiretsu = string.Empty;
			int moji = 0;
			int lineFine = 0;
			float lineMax = 0f;
			bool useBold = false;
			while( spot.m_text.Length>moji )
			{
				if( spot.m_text[moji]=='#' )
				{
					moji++;//@
					moji++;//c
				}
				else if( spot.m_text[moji]=='@' )
				{
					moji++;
					if( spot.m_text[moji]>='0' && spot.m_text[moji]<='7' )
					{
						moji++;
					}

					if( moji<spot.m_text.Length && spot.m_text[moji]=='n' )
					{
						moji++;
						if( useBold ) mojiretsu += "</b>";
						float[] size = MeasureString( mojiretsu, fontSize );
						if( size[0]>lineMax ) lineMax = size[0];
						mojiretsu = string.Empty;
						if( useBold ) mojiretsu += "<b>";
						lineFine = 0;
					}

					// Bold
					if( moji<spot.m_text.Length && spot.m_text[moji]=='r' )
					{
						if( useBold )
						{
							useBold = false;
							mojiretsu += "</b>";
						}
						moji++;
					}
					if( moji<spot.m_text.Length && spot.m_text[moji]=='b' )
					{
						if( !useBold )
						{
							useBold = true;
							mojiretsu += "<b>";
						}
						moji++;
					}
				}
				else
				{
					mojiretsu += spot.m_text[moji];
					moji++;
					lineFine++;
				}
			}
			// An open bold span is closed and the last line is measured, since lines are only
			// measured at @n inside the loop.
			if( useBold ) mojiretsu += "</b>";

			float[] size2 = MeasureString( mojiretsu, fontSize );
			if( size2[0]>lineMax ) lineMax = size2[0];

			// Textの横幅をスポットに記録しておく。(X座標に依存するため)
			spot.m_textWidth = (int)lineMax;
			spot.m_textOffset = text.Length;
		}

		/// <summary>
		/// Draws an image spot's current chip. The matrix starts at origin, applies scene offset
		/// and scale, then either the group path or the normal path. Both end by scaling chip
		/// pixels to spot size: a 64-wide chip in a 128-wide spot is stretched by 2.
		/// </summary>
		private void DrawImageSpot( UIOSpot spot )
		{
			bool useControl = false;

			int saveWidth = spot.m_width;		// スポットサイズ
			int saveHeight = spot.m_height;		// スポットサイズ

			int nowImageWidth = spot.m_pChip.m_width;
			int nowImageHeight = spot.m_pChip.m_height;

			matrixDIS = origin;

			//表示オフセット反映
			matrixDIS.Translate( m_offsetX, -m_offsetY );
			//表示スケール反映
			matrixDIS.Scale( m_scale, m_scale );



			//グループ属性はグループ基準スポットのキャラクタサイズに変更される
			if	(spot.m_groupName!="NONE_NAME")
			{
				// If any member of the spot's group, possibly the spot itself, leads rotation or X
				// or Y scale (bits 16, 4, 8), the spot is placed relative to the first such
				// member: moved to that member's centre, rotated and scaled there, then offset by
				// its own distance from the member. Windows use m_bottom as their height for this
				// centre.
				for( int j = 0; j < m_spotCount; j++ )
				{
					UIOSpot baseSpot = m_spot[j];
					if	( baseSpot.m_groupName == spot.m_groupName )
					{
						if( 
								(baseSpot.m_groupAttribute & 0x00000010)!=0 
							||	(baseSpot.m_groupAttribute & 0x00000004)!=0
							||	(baseSpot.m_groupAttribute & 0x00000008)!=0
							)
						{
							useControl = true;
							SetColor( 255, 255, 255, (int)(spot.m_alpha * 255f / 1000f) );

							//グループ基準スポットから従属スポットへの位置補正
							int baseHeight = baseSpot.m_type == (int)(Type.Window) ? baseSpot.m_bottom : baseSpot.m_height;
							matrixDIS.Translate( m_x + baseSpot.m_x + baseSpot.m_width / 2f, -(m_y + baseSpot.m_y + baseHeight / 2f) );
							matrixDIS.Rotate( -spot.m_rotation / 10f );		//グループ回転補正
							if	( ( (spot.m_animationAttribute & 2)!=0 ) )
							{
								SetFlip( Flip.Horizontal );	//左右反転
							}
							matrixDIS.Scale( spot.m_scaleX / 1000f, spot.m_scaleY / 1000f );	//グループスケール補正
							matrixDIS.Translate( -baseSpot.m_width / 2f, (baseHeight) / 2f  );
							matrixDIS.Translate( spot.m_x - baseSpot.m_x, -(spot.m_y - baseSpot.m_y) );	//＊グループ属性ではないので「GROUPX、GROUPY」による座標補正はローカル変数で行う＊

							//サイズ補正
							matrixDIS.Scale(
								(float)saveWidth/nowImageWidth,
								(float)saveHeight/nowImageHeight
								);
							break;
						}
					}
				}
			}


			// m_range_x and m_range_y crop the chip, keeping the left part horizontally and the
			// bottom part vertically. Example: height 100 with range 0.4 draws source rows 60 to
			// 100, shifted down by 60 so the kept part stays where it was.
			float sw = nowImageWidth * spot.m_pChip.m_range_x;
			float sh = nowImageHeight * spot.m_pChip.m_range_y;
			float orix = nowImageWidth - sw;
			float oriy = nowImageHeight - sh;

			float sx = spot.m_pChip.m_x;
			float sy = spot.m_pChip.m_y+oriy;

			if	(!useControl)
			{
				SetColor( 255, 255, 255, (int)(spot.m_alpha * 255f / 1000f) );


				//位置補正
				matrixDIS.Translate( m_x + spot.m_x + spot.m_width / 2, -(m_y + spot.m_y + spot.m_height / 2 + oriy) );
				// m_rotation is in tenths of the unit Rotate takes; this path divides as integers,
				// so 455 becomes 45, while the group path keeps 45.5.
				matrixDIS.Rotate( -(spot.m_rotation/10) );

				//アニメーション属性による反転
				if	( ( (spot.m_animationAttribute & 2)!=0 ) )
				{
					SetFlip( Flip.Horizontal );
				}

				//スケール補正
				matrixDIS.Scale( spot.m_scaleX / 1000f, spot.m_scaleY / 1000f );


				//左上に動かす
				matrixDIS.Translate( -spot.m_width / 2, spot.m_height / 2 );

				//サイズ補正
				matrixDIS.Scale(
					(float)saveWidth/nowImageWidth,
					(float)saveHeight/nowImageHeight
					);
			}
			// Chip ids index images, which needs an entry for every id the layout uses.
			DrawImage( spot.m_name, images[spot.m_pChip.m_id], matrixDIS, sx, sy, sw, sh );
			if	( ( (spot.m_animationAttribute & 2)!=0 ) )
			{
				SetFlip( Flip.None );
			}
		}

		/// <summary>
		/// Draws a sample texture in place of a dummy spot, skipped while no texture was found. The
		/// spot's colour tints it, and colour is reset to white afterwards.
		/// </summary>
		private void DrawDummySpot( UIOSpot spot )
		{
			if( spot.m_pChip.m_pImage==null )
			{
				return;
			}

			SetColor( spot.m_red, spot.m_green, spot.m_blue, (int)(spot.m_alpha * 255f / 1000f) );

			matrixDDS = origin;

			//表示オフセット反映
			matrixDDS.Translate( m_offsetX, -m_offsetY );
			//表示スケール反映
			matrixDDS.Scale( m_scale, m_scale );


			matrixDDS.Translate( m_x + spot.m_x + spot.m_width / 2, -(m_y + spot.m_y + spot.m_height / 2) );
			matrixDDS.Rotate( spot.m_rotation / 10 );
			if	( ( (spot.m_animationAttribute & 2)!=0 ) )
			{
				SetFlip( Flip.Horizontal );
			}
			matrixDDS.Scale( spot.m_scaleX / 1000f, spot.m_scaleY / 1000f );

			matrixDDS.Translate( -spot.m_width / 2, spot.m_height / 2 );
			//サイズ補正
			matrixDDS.Scale(
				(float)(spot.m_width)/spot.m_pChip.m_width,
				(float)(spot.m_height)/spot.m_pChip.m_height
				);

			// When the sample texture size differs from the chip box, a further scale fits the
			// whole texture into it: a 256 by 256 texture in a 128 by 128 chip is drawn at half
			// scale with the full 256 source rect.
			if( spot.m_pChip.m_pImage.width!=spot.m_pChip.m_width || spot.m_pChip.m_pImage.height!=spot.m_pChip.m_height )
			{
				//サイズ補正
				matrixDDS.Scale(
					(float)spot.m_pChip.m_width/spot.m_pChip.m_pImage.width,
					(float)spot.m_pChip.m_height/spot.m_pChip.m_pImage.height
					);
				DrawImage( spot.m_name, spot.m_pChip.m_pImage, matrixDDS, spot.m_pChip.m_x, spot.m_pChip.m_y, spot.m_pChip.m_pImage.width, spot.m_pChip.m_pImage.height );
			}
			else
			{
				DrawImage( spot.m_name, spot.m_pChip.m_pImage, matrixDDS, spot.m_pChip.m_x, spot.m_pChip.m_y, spot.m_pChip.m_width, spot.m_pChip.m_height );
			}

			SetColor( 255, 255, 255, 255 );
			if	( ( (spot.m_animationAttribute & 2)!=0 ) )
			{
				SetFlip( Flip.None );
			}
		}

		/// <summary>
		/// Draws a text spot as one or more rich-text runs, revealing it over time. Each tick where
		/// m_speed has passed m_maxSpeed moves the cursor m_textOffset one step; the walk then
		/// emits characters until that many have been counted, markup pairs included, starting a
		/// new run at each colour change or line break. Runs are positioned in layout units, then
		/// flipped and scaled into canvas space for DrawString.
		/// </summary>
		private void DrawTextSpot( UIOSpot spot )
		{
			int fontSize = spot.m_fontSize;


			//指定されたアラインタイプに応じてドロー位置を補正する
			int tx = m_x + spot.m_x;

			// Alignment 1 centres the measured text width in the spot and 2 right-aligns it; any
			// other value starts at the left.
			if( spot.m_textAlign==1 )
				tx += (spot.m_width-spot.m_textWidth)/2;
			if( spot.m_textAlign==2 )
				tx += spot.m_width-spot.m_textWidth;

			float ty = m_y + spot.m_y;
			spot.m_textX = tx;
			spot.m_textY = ty;


			int saveFine = 0;
			int charCount = 0;
			int textCount2 = 0;

			bool useBold = false;

			// Every run opens with a colour tag: the first in the spot's own colour, later ones in
			// the palette colour chosen by the last @ digit.
			string strx = U.ColorExpression( spot.m_red, spot.m_green, spot.m_blue );
			sb.Length = 0;
			sb.Append("<color=").Append(strx).Append(">");

			// Typing step: a markup pair under the cursor is skipped whole, and the counter only
			// restarts after it when the pair is @w, so other markup costs no waiting tick. A
			// plain character advances the cursor by one and restarts the counter.
			if( spot.m_speed>spot.m_maxSpeed && !spot.m_isTextEnd )
			{
				if( spot.m_textOffset<spot.m_text.Length &&
					( spot.m_text[spot.m_textOffset]=='@' || spot.m_text[spot.m_textOffset]=='#' ) )
				{
					spot.m_textOffset++;
					if( spot.m_text[spot.m_textOffset]=='w' )
					{
						spot.m_speed = 0;
					}
					spot.m_textOffset++;
				}
				else
				{
					spot.m_textOffset++;
					spot.m_speed = 0;
				}
			}

			// Nothing is drawn until at least one step has been revealed.
			if( spot.m_textOffset>0 )
			{
				while(true)
				{
					// Reaching the end of the string marks the text finished, which stops further
					// typing steps and tag shifts.
					if( spot.m_text.Length<=charCount )
					{
						spot.m_isTextEnd = true;
						break;
					}

					if( spot.m_text[charCount]=='#' )
					{
						textCount2++;
						charCount++;
						if(
							spot.m_text[charCount]>='0' && spot.m_text[charCount]<='7'
							)
						{
							// m_textEnter packs three values: bits 0 to 14 the line height, bits
							// 16 to 30 the index in m_spot of a control, and bit 31 enabling tag
							// shifts. Example: 0x80030018 gives line height 24 and lets #2 switch
							// m_spot[3] to tag 2 while typing.
							int ch = spot.m_text[charCount]-0x30;
							// スポットタグ番号の取得
							// タグシフト属性を調べる
							if(
								((spot.m_textEnter&0x80000000) != 0) &&
								!spot.m_isTextEnd
								)
							{
								// タグシフトのスポットID番号を取得
								int hash = (spot.m_textEnter>>16)&0x00007FFF;
								m_spot[hash].ChangeSpotTag( ch );	// スポットタグチェンジ
							}
						}
						textCount2++;
						charCount++;
						continue;
					}
					// After @, a palette digit draws the current run if it holds characters, moves
					// the pen right by its measured width and opens a run in that palette colour;
					// n ends the line; r and b close and open bold.
					if( spot.m_text[charCount]=='@' )
					{
						textCount2++;
						charCount++;
						if(
							spot.m_text[charCount]>='0' && spot.m_text[charCount]<='7'
							)
						{
							if( saveFine!=0 )
							{
								if( useBold )
								{
									sb.Append("</b>");
								}
								sb.Append("</color>");

								string strCOLOR = sb.ToString();
								DrawString( spot, strCOLOR, originVec.x+spot.m_textX*m_scale+m_offsetX, originVec.y-(spot.m_textY*m_scale+m_offsetY), fontSize, m_scale );

								float[] size = MeasureString( strCOLOR, fontSize );
								spot.m_textX+=size[0];
								saveFine = 0;
							}

							int id2 = spot.m_text[charCount]-0x30;
							strx = U.ColorExpression( m_color[id2].m_red, m_color[id2].m_green, m_color[id2].m_blue );
							sb.Length = 0;
							sb.Append("<color=").Append(strx).Append(">");
							if( useBold )
							{
								sb.Append("<b>");
							}
						}

						if( spot.m_text[charCount]=='n' )
						{
							if( saveFine!=0 )
							{
								if( useBold )
								{
									sb.Append("</b>");
								}
								sb.Append("</color>");

								string strCOLOR = sb.ToString();
								DrawString( spot, strCOLOR, originVec.x+spot.m_textX*m_scale+m_offsetX, originVec.y-(spot.m_textY*m_scale+m_offsetY), fontSize, m_scale );

								saveFine = 0;
							}
							sb.Length = 0;
							sb.Append("<color=").Append(strx).Append(">");
							if( useBold )
							{
								sb.Append("<b>");
							}

							// A line break returns to the aligned start x and moves down by the
							// line height from m_textEnter.
							spot.m_textX = tx;
							int textEnter = spot.m_textEnter;
							spot.m_textY+=textEnter&0x00007FFF;	// TEXT改行サイズを入れる
						}

						// Bold
						if( spot.m_text[charCount]=='r' )
						{
							if( useBold )
							{
								useBold = false;
								sb.Append("</b>");
							}
						}
						if( spot.m_text[charCount]=='b' )
						{
							if( !useBold )
							{
								useBold = true;
								sb.Append("<b>");
							}
						}

						textCount2++;
						charCount++;
						continue;
					}



					// Plain characters count toward the cursor; the walk stops once the count
					// reaches it, so only revealed text is built.
					sb.Append(spot.m_text[charCount]);
					++saveFine;
					textCount2+=1;
					charCount+=1;
					if( textCount2>=spot.m_textOffset )
					{
						break;
					}
				}

				if( useBold ) sb.Append("</b>");
				sb.Append("</color>");


				string str = sb.ToString();
				// The last run is drawn only if it holds at least one character.
				if( saveFine!=0 )
				{
					DrawString( spot, str, originVec.x+spot.m_textX*m_scale+m_offsetX, originVec.y-(spot.m_textY*m_scale+m_offsetY), fontSize, m_scale );
				}
			}
		}

		/// <summary>
		/// Draws a three-slice bar: chip 0 as background and chip 1 as fill, each split into a
		/// fixed left cap of hPatch[0], a stretched middle and a fixed right cap of hPatch[1].
		/// Slices with no source width are skipped. Fill slices are cut at the current value, each
		/// cut slice drawing a proportional share of its source. Example: width 200, caps 10, value
		/// 50: the left cap draws whole, the middle draws 40 of its 180 pixels, and the right cap
		/// is skipped because its width becomes -140.
		/// </summary>
		private void DrawPatchBarSpot( UIOSpot spot )
		{
			matrixBarDPBS = origin;
			//色の反映
			SetColor( 255, 255, 255, (int)(spot.m_alpha * 255f / 1000f) );

			//表示オフセット反映
			matrixBarDPBS.Translate( m_offsetX, -m_offsetY );
			//表示スケール反映
			matrixBarDPBS.Scale( m_scale, m_scale );

			//Xオフセット
			matrixBarDPBS.Translate( m_x + spot.m_x + spot.m_width / 2, -(m_y + spot.m_y + spot.m_height / 2) );
			//角度
			matrixBarDPBS.Rotate( -spot.m_rotation / 10 );
			//スケール
			matrixBarDPBS.Scale( spot.m_scaleX / 1000f, spot.m_scaleY / 1000f );

			//サイズ固定の為、スポットを左上に移動
			matrixBarDPBS.Translate( -spot.m_width / 2, spot.m_height / 2 );




			//必要な値を先に算出しておく
			float n = spot.m_barCurrentValue;
			UIOChip chip0		= spot.m_chipBar[0];

			Texture image0		= images[chip0.m_id];
			float sx0			= chip0.m_x;
			float sx0_2			= chip0.m_x+spot.m_hPatch[0];
			float sx0_3			= chip0.m_x+chip0.m_width-spot.m_hPatch[1];
			float sx0_4			= chip0.m_x+chip0.m_width;

			float syw0			= sx0_2-sx0;
			float syw0_2		= sx0_3-sx0_2;
			float syw0_3		= sx0_4-sx0_3;

			float dx0			= 0.0f;
			float dx0_2			= spot.m_hPatch[0];
			float dx0_3			= spot.m_width-spot.m_hPatch[1];
			float dx0_4			= spot.m_width;

			float dw0			= dx0_2-dx0;
			float dw0_2			= dx0_3-dx0_2;
			float dw0_3			= dx0_4-dx0_3;

			//背景
			if( syw0>0 )
			{
				matrixDPBS = matrixBarDPBS;
				matrixDPBS.Translate( dx0, 0 );
				matrixDPBS.Scale( dw0/syw0, 1 );
				DrawImage( spot.m_name, image0, matrixDPBS, sx0, chip0.m_y, syw0, chip0.m_height );
			}
			if( syw0_2>0 )
			{
				matrixDPBS = matrixBarDPBS;
				matrixDPBS.Translate( dx0_2, 0 );
				matrixDPBS.Scale( dw0_2/syw0_2, 1 );
				DrawImage( spot.m_name, image0, matrixDPBS, sx0_2, chip0.m_y, syw0_2, chip0.m_height );
			}
			if( syw0_3>0 )
			{
				matrixDPBS = matrixBarDPBS;
				matrixDPBS.Translate( dx0_3, 0 );
				matrixDPBS.Scale( dw0_3/syw0_3, 1 );
				DrawImage( spot.m_name, image0, matrixDPBS, sx0_3, chip0.m_y, syw0_3, chip0.m_height );
			}


			UIOChip chip1		= spot.m_chipBar[1];

			Texture image1		= images[chip1.m_id];
			float sx1			= chip1.m_x;
			float sx1_2			= chip1.m_x+spot.m_hPatch[0];
			float sx1_3			= chip1.m_x+chip1.m_width-spot.m_hPatch[1];
			float sx1_4			= chip1.m_x+chip1.m_width;

			float sw1			= sx1_2-sx1;
			float sw1_2			= sx1_3-sx1_2;
			float sw1_3			= sx1_4-sx1_3;

			float dx1			= 0.0f;
			float dx1_2			= spot.m_hPatch[0];
			float dx1_3			= spot.m_width-spot.m_hPatch[1];
			float dx1_4			= spot.m_width;

			float dw1			= dx1_2-dx1;
			float dw1_2			= dx1_3-dx1_2;
			float dw1_3			= dx1_4-dx1_3;

			//現在値で各パーツを切り詰める
			if( dw1>0 && n<dx1_2 )
			{
				float w = n-dx1;
				sw1				= sw1*w/dw1;
				dw1				= w;
			}
			if( dw1_2>0 && n<dx1_3 )
			{
				float w = n-dx1_2;
				sw1_2			= sw1_2*w/dw1_2;
				dw1_2			= w;
			}
			if( dw1_3>0 && n<dx1_4 )
			{
				float w = n-dx1_3;
				sw1_3			= sw1_3*w/dw1_3;
				dw1_3			= w;
			}

			//最終合成
			if( dw1>0 && sw1>0 )
			{
				matrixDPBS = matrixBarDPBS;
				matrixDPBS.Translate( dx1, 0 );
				matrixDPBS.Scale( dw1/sw1, 1 );
				DrawImage( spot.m_name, image1, matrixDPBS, sx1, chip1.m_y,  sw1, chip1.m_height );
			}
			if( dw1_2>0 && sw1_2>0 )
			{
				matrixDPBS = matrixBarDPBS;
				matrixDPBS.Translate( dx1_2, 0 );
				matrixDPBS.Scale( dw1_2/sw1_2, 1 );
				DrawImage( spot.m_name, image1, matrixDPBS, sx1_2, chip1.m_y, sw1_2, chip1.m_height );
			}
			if( dw1_3>0 && sw1_3>0 )
			{
				matrixDPBS = matrixBarDPBS;
				matrixDPBS.Translate( dx1_3, 0 );
				matrixDPBS.Scale( dw1_3/sw1_3, 1 );
				DrawImage( spot.m_name, image1, matrixDPBS, sx1_3, chip1.m_y, sw1_3, chip1.m_height );
			}
		}

		/// <summary>
		/// Fills the spot rectangle with its colour through an untextured RawImage; alpha is
		/// converted with integer maths, 500 giving 127.
		/// </summary>
		private void DrawBoxSpot( UIOSpot spot )
		{
			SetColor( spot.m_red, spot.m_green, spot.m_blue, spot.m_alpha * 255 / 1000 );
			DrawRect( spot.m_name,
				originVec.x+(m_x+spot.m_x)*m_scale+m_offsetX,
				originVec.y-((m_y+spot.m_y)*m_scale+m_offsetY),
				spot.m_width*m_scale,
				spot.m_height*m_scale
				);
		}

		/// <summary>
		/// Draws a non-negative integer with digit chips. Digits are taken from position
		/// m_numberDigit - 1 down, leading zeros dropped unless attribute bit 1 is set, and a
		/// separator put before the hundreds, hundred-thousands and hundred-millions digits when an
		/// eleventh chip exists and a non-zero digit came earlier: 1234567 over 7 digits becomes
		/// 1,234,567. The total width of chips and spacing sets the alignment offset before drawing
		/// left to right.
		/// </summary>
		private void DrawNumberSpot( UIOSpot spot )
		{
			int number = spot.m_number;
			if( number<0 ) number = 0;
			int tonumber = 0;

			int xx = 0;
			bool zeroPadding = false;
			if( (spot.m_numberAttribute&0x00000001)!=0 ) 
			{
				// ゼロ埋め
				zeroPadding = true;
			}
			bool useComma = false;
			if(spot.m_maxAnimationCount == 11)
			{
				useComma = true;
			}
			bool hasFigure = false;
			int num_len = 0;

			for( int i=spot.m_numberDigit-1; i>=0 ; --i )
			{
				tonumber = number/Digit[i];
				// A quotient above 9 means the number has more digits than the spot; that position
				// is skipped without reducing the number. Example: 12345 with three digits skips
				// all three, leaving nothing, and the fallback below shows 0.
				if( tonumber<=9 )
				{
					number-=tonumber*Digit[i];

					if( tonumber!=0 ) zeroPadding = true;
					if( zeroPadding )
					{
						// 桁区切り
						if( useComma && hasFigure )
						{
							if(
								i==2 ||
								i==5 ||
								i==8
								)
							{
								// カンマ（ '）
								numberID[num_len] = 10;
								num_len++;
								xx+=spot.m_numberSpace+spot.m_chipNumber[10].m_width;
							}
						}

						numberID[num_len] = tonumber;
						num_len++;
						xx+=spot.m_numberSpace+spot.m_chipNumber[tonumber&0x0000000F].m_width;
					}
					if( tonumber!=0 ) hasFigure = true;
				}
			}
			// Zero, or a number that fit no position, draws a single 0 chip.
			if(num_len==0)
			{
				numberID[num_len] = 0;
				xx+=spot.m_numberSpace+spot.m_chipNumber[0].m_width;
				num_len++;
			}
			// The loop added spacing after every chip; the last one is taken back off.
			xx-=spot.m_numberSpace;

			int ww = spot.m_width;
			int screenX = m_x+spot.m_x;
			int screenY = m_y+spot.m_y;
			// Alignment 1 centres the digits in the spot width and 2 right-aligns them, using the
			// width summed above.
			if( spot.m_numberAlign==1 )
			{
				screenX+=(ww-xx)/2;
			}
			else	if( spot.m_numberAlign==2 )
			{
				screenX+=ww-xx;
			}

			matrixDNS = origin;
			//表示オフセット反映
			matrixDNS.Translate( m_offsetX, -m_offsetY );
			//表示スケール反映
			matrixDNS.Scale( m_scale, m_scale );

			//Xオフセット
			matrixDNS.Translate( screenX+spot.m_width/2, -(screenY+spot.m_height/2) );
			//角度
			matrixDNS.Rotate( -(spot.m_rotation/10) );
			//スケール
			matrixDNS.Scale( spot.m_scaleX / 1000f, spot.m_scaleY / 1000f );

			//サイズ固定の為、スポットを左上に移動
			matrixDNS.Translate( -spot.m_width / 2, spot.m_height / 2 );

			// Each glyph is drawn at a running x from the shared transform, then x moves on by
			// chip width plus spacing.
			int xxx = 0;
			for( int i=0; i<num_len; ++i )
			{
				if( numberID[i]==10 )
				{
					UIOChip numerical	= spot.m_chipNumber[10];
					int thisWidth		= spot.m_numberSpace+numerical.m_width;
	
					matrix2DNS = matrixDNS;
					matrix2DNS.Translate( xxx, 0 );
	
					SetColor( 255, 255, 255, spot.m_alpha * 255 / 1000 );
					DrawImage( spot.m_name, images[numerical.m_id], matrix2DNS, numerical.m_x, numerical.m_y, numerical.m_width, numerical.m_height );
					xxx+=thisWidth;
				}
				else
				{
					int digit = numberID[i];
					UIOChip numerical	= spot.m_chipNumber[digit];
					int thisWidth		= spot.m_numberSpace+numerical.m_width;
	
					matrix2DNS = matrixDNS;
					matrix2DNS.Translate( xxx, 0 );
	
					SetColor( 255, 255, 255, spot.m_alpha * 255 / 1000 );
					DrawImage( spot.m_name, images[numerical.m_id], matrix2DNS, numerical.m_x, numerical.m_y, numerical.m_width, numerical.m_height );
					xxx+=thisWidth;
				}
			}
		}

		/// <summary>
		/// Draws a nine-slice frame from m_chipWindow. Top row: chip 0, chip 1 stretched across,
		/// chip 2. Middle row: chip 3 stretched down, chip 8 stretched both ways when there are
		/// exactly nine chips, chip 4 stretched down. Bottom row: chip 5, chip 6 stretched across,
		/// chip 7. Stretch factors divide the room between corners by the chip size: width 200 with
		/// 16-wide corners and an 8-wide chip 1 gives 21. Rotation and scale pivot on the centre of
		/// m_right by m_bottom, while slices fill m_width by m_height.
		/// </summary>
		private void DrawWindowSpot( UIOSpot spot )
		{
			int spotWidth			= spot.m_width;

			int noeChipWindowWidth	= spot.m_chipWindow[0].m_width;
			int noeChipWindowHeight	= spot.m_chipWindow[0].m_height;
			int nombreChipWindowWidth	= spot.m_chipWindow[1].m_width;
			int nombreChipWindowHeight	= spot.m_chipWindow[1].m_height;
			int soultorite				= spot.m_chipWindow[2].m_width;
			int monotheisme				= spot.m_chipWindow[3].m_width;
			int monotheisme2			= spot.m_chipWindow[3].m_height;
			int quanti					= spot.m_chipWindow[4].m_width;
			int quanti2					= spot.m_chipWindow[4].m_height;
			int hoax					= spot.m_chipWindow[5].m_width;
			int hoax2					= spot.m_chipWindow[5].m_height;
			int faux					= spot.m_chipWindow[6].m_width;
			int faux2					= spot.m_chipWindow[6].m_height;
			int flanque					= spot.m_chipWindow[7].m_width;
			int spotHeight				= spot.m_height;

			matrixWindowDWS = origin;

			//表示オフセット反映
			float thisScreenX			= m_x+spot.m_x;
			float thisScreenY			= m_y+spot.m_y;

			matrixWindowDWS.Translate( m_offsetX, -m_offsetY );
			//表示スケール反映
			matrixWindowDWS.Scale( m_scale, m_scale );

			//Xオフセット
			matrixWindowDWS.Translate( thisScreenX, -thisScreenY );
			//中央へ移動
			matrixWindowDWS.Translate( spot.m_right/2.0f, -spot.m_bottom/2.0f );
			//角度
			matrixWindowDWS.Rotate( -spot.m_rotation/10.0f );
			//スケール
			matrixWindowDWS.Scale( spot.m_scaleX/1000.0f, spot.m_scaleY/1000.0f );

			//サイズ固定の為、スポットを左上に移動
			matrixWindowDWS.Translate( -spot.m_right/2.0f, spot.m_bottom/2.0f );


			float rs_cx = 0.0f;
			float rs_cy = 0.0f;
			matrixDWS = matrixWindowDWS;
			matrixDWS.Translate( rs_cx, -rs_cy );
			SetColor( 255, 255, 255, (int)(spot.m_alpha * 255f / 1000f) );
			DrawImage( spot.m_name, images[ spot.m_chipWindow[0].m_id ], matrixDWS, spot.m_chipWindow[0].m_x, spot.m_chipWindow[0].m_y, spot.m_chipWindow[0].m_width, spot.m_chipWindow[0].m_height );

			rs_cx+=noeChipWindowWidth;

			float rspReliquat = (float)(spotWidth-noeChipWindowWidth-soultorite)/nombreChipWindowWidth;
			
			matrixDWS = matrixWindowDWS;
			matrixDWS.Translate( rs_cx, -rs_cy );
			matrixDWS.Scale( rspReliquat, 1.0f );
			SetColor( 255, 255, 255, (int)(spot.m_alpha * 255f / 1000f) );
			DrawImage( spot.m_name, images[ spot.m_chipWindow[1].m_id ], matrixDWS, spot.m_chipWindow[1].m_x, spot.m_chipWindow[1].m_y, spot.m_chipWindow[1].m_width, spot.m_chipWindow[1].m_height );

			rs_cx+=spotWidth-noeChipWindowWidth-soultorite;

			matrixDWS = matrixWindowDWS;
			matrixDWS.Translate( rs_cx, -rs_cy );
			SetColor( 255, 255, 255, (int)(spot.m_alpha * 255f / 1000f) );
			DrawImage( spot.m_name, images[ spot.m_chipWindow[2].m_id ], matrixDWS, spot.m_chipWindow[2].m_x, spot.m_chipWindow[2].m_y, spot.m_chipWindow[2].m_width, spot.m_chipWindow[2].m_height );

			rs_cx = 0.0f;
			rs_cy+=noeChipWindowHeight;

			// The middle row starts below chip 0's height, and the left edge is stretched over the
			// room between the chip 0 and chip 5 heights.
			float something				= (float)(spotHeight - noeChipWindowHeight - hoax2)/monotheisme2;

			matrixDWS = matrixWindowDWS;
			matrixDWS.Translate( rs_cx, -rs_cy );
			matrixDWS.Scale( 1.0f, something );
			SetColor( 255, 255, 255, (int)(spot.m_alpha * 255f / 1000f) );
			DrawImage( spot.m_name, images[ spot.m_chipWindow[3].m_id ], matrixDWS, spot.m_chipWindow[3].m_x, spot.m_chipWindow[3].m_y, spot.m_chipWindow[3].m_width, spot.m_chipWindow[3].m_height );

			rs_cx+=monotheisme;

			if	(spot.m_maxAnimationCount==9)
			{
				int huge				= spot.m_chipWindow[8].m_width;
				int huge2				= spot.m_chipWindow[8].m_height;

				rspReliquat				= (float)(spotWidth-monotheisme-quanti)/huge;
				something				= (float)(spotHeight-nombreChipWindowHeight-faux2)/huge2;
				matrixDWS				= matrixWindowDWS;
				matrixDWS.Translate( rs_cx, -rs_cy );
				matrixDWS.Scale( rspReliquat, something );
				SetColor( 255, 255, 255, (int)(spot.m_alpha * 255f / 1000f) );
				DrawImage( spot.m_name, images[ spot.m_chipWindow[8].m_id ], matrixDWS, spot.m_chipWindow[8].m_x, spot.m_chipWindow[8].m_y, spot.m_chipWindow[8].m_width, spot.m_chipWindow[8].m_height );
			}


			rs_cx+=spotWidth-monotheisme-quanti;

			something							= (float)(spotHeight-nombreChipWindowHeight-faux2)/quanti2;

			matrixDWS							= matrixWindowDWS;
			matrixDWS.Translate( rs_cx, -rs_cy );
			matrixDWS.Scale( 1.0f, something );
			SetColor( 255, 255, 255, (int)(spot.m_alpha * 255f / 1000f) );
			DrawImage( spot.m_name, images[ spot.m_chipWindow[4].m_id ], matrixDWS, spot.m_chipWindow[4].m_x, spot.m_chipWindow[4].m_y, spot.m_chipWindow[4].m_width, spot.m_chipWindow[4].m_height );

			rs_cx = 0.0f;
			rs_cy+=spotHeight-nombreChipWindowHeight-faux2;

			matrixDWS = matrixWindowDWS;
			matrixDWS.Translate( rs_cx, -rs_cy );
			SetColor( 255, 255, 255, (int)(spot.m_alpha * 255f / 1000f) );
			DrawImage( spot.m_name, images[ spot.m_chipWindow[5].m_id ], matrixDWS, spot.m_chipWindow[5].m_x, spot.m_chipWindow[5].m_y, spot.m_chipWindow[5].m_width, spot.m_chipWindow[5].m_height );

			rs_cx+=hoax;

			rspReliquat = (float)(spotWidth-hoax-flanque)/faux;

			matrixDWS = matrixWindowDWS;
			matrixDWS.Translate( rs_cx, -rs_cy );
			matrixDWS.Scale( rspReliquat, 1.0f );
			SetColor( 255, 255, 255, (int)(spot.m_alpha * 255f / 1000f) );
			DrawImage( spot.m_name, images[ spot.m_chipWindow[6].m_id ], matrixDWS, spot.m_chipWindow[6].m_x, spot.m_chipWindow[6].m_y, spot.m_chipWindow[6].m_width, spot.m_chipWindow[6].m_height );

			rs_cx+=spotWidth-hoax-flanque;

			matrixDWS = matrixWindowDWS;
			matrixDWS.Translate( rs_cx, -rs_cy );
			SetColor( 255, 255, 255, (int)(spot.m_alpha * 255f / 1000f) );
			DrawImage( spot.m_name, images[ spot.m_chipWindow[7].m_id ], matrixDWS, spot.m_chipWindow[7].m_x, spot.m_chipWindow[7].m_y, spot.m_chipWindow[7].m_width, spot.m_chipWindow[7].m_height );
		}

		/// <summary>
		/// Draws a bar from the chip 0 background, optional transition layers and the chip 1 fill,
		/// each scaled to a length along x and to the spot height. When the current value is above
		/// the target the two are swapped: chip 2 shows the old length and the fill the new,
		/// smaller one. Otherwise, with four chips, chip 3 shows the target ahead of the growing
		/// fill. Attribute bit 8 anchors lengths to the right edge. Example: width 200, current
		/// 150, target 100: chip 2 spans 150 and the fill 100.
		/// </summary>
		private void DrawBarSpot( UIOSpot spot )
		{
			matrixBarDBS = origin;
			//色の反映
			SetColor( 255, 255, 255, (int)(spot.m_alpha * 255f / 1000f) );

			//表示オフセット反映
			matrixBarDBS.Translate( m_offsetX, -m_offsetY );
			//表示スケール反映
			matrixBarDBS.Scale( m_scale, m_scale );

			//Xオフセット
			matrixBarDBS.Translate( m_x + spot.m_x + spot.m_width / 2, -(m_y + spot.m_y + spot.m_height / 2) );
			//角度
			matrixBarDBS.Rotate( -spot.m_rotation / 10 );
			//アニメーション属性による反転
			if	( ( (spot.m_animationAttribute & 2)!=0 ) )
			{
				SetFlip( Flip.Horizontal );	//左右反転
			}

			//スケール
			matrixBarDBS.Scale( spot.m_scaleX / 1000f, spot.m_scaleY / 1000f );

			//サイズ固定の為、スポットを左上に移動
			matrixBarDBS.Translate( -spot.m_width / 2, spot.m_height / 2 );


			float n = spot.m_barCurrentValue;
			float nn = spot.m_barNextValue;


			//背景
			DrawImage( spot.m_name, images[spot.m_chipBar[0].m_id], matrixBarDBS, spot.m_chipBar[0].m_x, spot.m_chipBar[0].m_y, spot.m_chipBar[0].m_width, spot.m_chipBar[0].m_height );

			//推移アニメーション
			if	( spot.m_maxAnimationCount>2 )
			{
				if	( n > nn )
				{
					//数値を入れ替えて奥の画像を左に固定する
					float tt = n;
					n = nn;
					nn = tt;

					if((spot.m_attribute & 8) == 0)
					{
						matrixDBS = matrixBarDBS;
						matrixDBS.Scale( nn/spot.m_chipBar[2].m_width, (float)spot.m_height/spot.m_chipBar[2].m_height );
						DrawImage( spot.m_name, images[spot.m_chipBar[2].m_id], matrixDBS, spot.m_chipBar[2].m_x, spot.m_chipBar[2].m_y, spot.m_chipBar[2].m_width, spot.m_chipBar[2].m_height );
					}
					else
					{
						matrixDBS = matrixBarDBS;
						matrixDBS.Translate( spot.m_width-nn, 0 );
						matrixDBS.Scale( nn/spot.m_chipBar[2].m_width, (float)spot.m_height/spot.m_chipBar[2].m_height );
						DrawImage( spot.m_name, images[spot.m_chipBar[2].m_id], matrixDBS, spot.m_chipBar[2].m_x, spot.m_chipBar[2].m_y, spot.m_chipBar[2].m_width, spot.m_chipBar[2].m_height );
					}
				}

				else if( spot.m_maxAnimationCount>3 )
				{
					if((spot.m_attribute & 8) == 0)
					{
						matrixDBS = matrixBarDBS;
						matrixDBS.Scale( nn/spot.m_chipBar[3].m_width, (float)spot.m_height/spot.m_chipBar[3].m_height );
						DrawImage( spot.m_name, images[spot.m_chipBar[3].m_id], matrixDBS, spot.m_chipBar[3].m_x, spot.m_chipBar[3].m_y, spot.m_chipBar[3].m_width, spot.m_chipBar[3].m_height );
					}

					else
					{
						matrixDBS = matrixBarDBS;
						matrixDBS.Translate( spot.m_width - nn, 0 );
						matrixDBS.Scale( nn/spot.m_chipBar[3].m_width, (float)spot.m_height/spot.m_chipBar[3].m_height );
						DrawImage( spot.m_name, images[spot.m_chipBar[3].m_id], matrixDBS, spot.m_chipBar[3].m_x, spot.m_chipBar[3].m_y, spot.m_chipBar[3].m_width, spot.m_chipBar[3].m_height );
					}
				}
			}

			//最終合成
			if((spot.m_attribute & 8) == 0)
			{
				matrixDBS = matrixBarDBS;
				matrixDBS.Scale( n/spot.m_chipBar[1].m_width, (float)spot.m_height/spot.m_chipBar[1].m_height );
				DrawImage( spot.m_name, images[spot.m_chipBar[1].m_id], matrixDBS, spot.m_chipBar[1].m_x, spot.m_chipBar[1].m_y, spot.m_chipBar[1].m_width, spot.m_chipBar[1].m_height );
			}

			else
			{
				matrixDBS = matrixBarDBS;
				matrixDBS.Translate( spot.m_width - n, 0 );
				matrixDBS.Scale( n / spot.m_chipBar[1].m_width, (float)spot.m_height / spot.m_chipBar[1].m_height );
				DrawImage( spot.m_name, images[spot.m_chipBar[1].m_id], matrixDBS, spot.m_chipBar[1].m_x, spot.m_chipBar[1].m_y, spot.m_chipBar[1].m_width, spot.m_chipBar[1].m_height );
			}

			if	( ((spot.m_animationAttribute & 2) != 0) )
			{
				SetFlip( Flip.None ); //左右反転
			}
		}

		/// <summary>
		/// Rebuilds the UI objects for one tick. Pool counters, sibling order and the open mask are
		/// reset first, so a mask left open by the previous tick does not take in this tick's
		/// objects. Each visible spot is drawn in m_spot order, then every pooled object beyond
		/// what this tick used is deactivated.
		/// </summary>
		public void DeploySpots()
		{
			if( images == null ) return;	// 画像がなければ何もしない

			order = 0;
			textCount = 0;
			rawImageCount = 0;
			maskCount = 0;
			nowMask = null;
			maskOrder = 0;

			for( int i=0; i<m_spotCount; i++ )
			{
				UIOSpot pSpot = m_spot[i];
				if( pSpot.m_isEnable && (pSpot.m_animationAttribute&0x00000001)==0 )
				{
					DrawSpot( pSpot );
				}
			}

			if( rawImageCount<rawImage.Count )
			{
				for( int i=rawImage.Count-1; i>=rawImageCount; --i )
				{
					rawImage[i].gameObject.SetActive( false );
				}
			}

			if( textCount<text.Count )
			{
				for( int i=text.Count-1; i>=textCount; --i )
				{
					text[i].gameObject.SetActive( false );
				}
			}

			if( maskCount<mask.Count )
			{
				for( int i=mask.Count-1; i>=maskCount; --i )
				{
					mask[i].gameObject.SetActive( false );
				}
			}
		}

		/// <summary>
		/// Hands out the next pooled RawImage, creating one when the pool is used up. Reparenting
		/// to this RectTransform every time also takes it out of any mask it sat under last tick;
		/// DrawImage and DrawRect move it into the open mask again when needed.
		/// </summary>
		private RawImage PullRawImage()
		{
			RawImage dsp = null;
			if( rawImageCount>=rawImage.Count )
			{
				dsp = Instantiate( rawImagePrefab ).GetComponent<RawImage>();
				rawImage.Add( dsp );
				rawImageCount ++;
			}
			else
			{
				dsp = rawImage[rawImageCount++];
			}
			dsp.transform.SetParent( rectTransform, false );
			if( !dsp.gameObject.activeSelf ) dsp.gameObject.SetActive( true );
			return dsp;
		}

		/// <summary>
		/// Same pooling as PullRawImage, for Text objects.
		/// </summary>
		private Text PullText()
		{
			Text dsp = null;
			if( textCount>=text.Count )
			{
				dsp = Instantiate( textPrefab ).GetComponent<Text>();
				text.Add( dsp );
				textCount ++;
			}
			else
			{
				dsp = text[textCount++];
			}
			dsp.transform.SetParent( rectTransform, false );
			if( !dsp.gameObject.activeSelf ) dsp.gameObject.SetActive( true );
			return dsp;
		}

		/// <summary>
		/// Destroys every pooled Text and empties the list; DeploySpots resets textCount, and
		/// PullText creates new ones as needed.
		/// </summary>
		public void DestroyText()
		{
			for( int i=0; i<text.Count; i++ )
			{
				Destroy( text[i].gameObject );
			}
			text.Clear();
		}

		/// <summary>
		/// Same pooling as PullRawImage, for mask objects.
		/// </summary>
		private RectTransform PullMask()
		{
			RectTransform dsp = null;
			if( maskCount>=mask.Count )
			{
				dsp = Instantiate( maskPrefab ).GetComponent<RectTransform>();
				mask.Add( dsp );
				maskCount ++;
			}
			else
			{
				dsp = mask[maskCount++];
			}
			dsp.transform.SetParent( rectTransform, false );
			if( !dsp.gameObject.activeSelf ) dsp.gameObject.SetActive( true );
			return dsp;
		}

		private void SetFlip( Flip flipmode )
		{
			flip = flipmode;
		}

		private void SetBlend( Blend blendmode )
		{
			blend = blendmode;
		}

		private Material GetBlendMaterial()
		{
			return materials[(int)blend];
		}

		/// <summary>
		/// Converts 0 to 255 channels to the 0 to 1 Color range; callers map spot alpha from its 0
		/// to 1000 scale first, so alpha 500 becomes 127 and then about 0.498.
		/// </summary>
		private void SetColor( int r, int g, int b, int a )
		{
			color.r = r/255f;
			color.g = g/255f;
			color.b = b/255f;
			color.a = a/255f;
		}

		/// <summary>
		/// Opens a mask over a layout rectangle. Only one is open at a time: a second Mask before
		/// MaskOff is ignored. The mask is sized in canvas units, placed at the rectangle's
		/// bottom-left corner with y flipped, takes the next top-level sibling index and restarts
		/// the inner sibling order. Objects drawn after it go inside it until ClearMask.
		/// </summary>
		private void SetMask( float x, float y, float w, float h )
		{
			// Maskは入れ子に出来ない。上層しか効かない。
			if( nowMask!=null ) return;

			nowMask = PullMask();

			// child領域の初期化
			maskOrder = 0;

			sizeDeltaSM.Set( w*m_scale, h*m_scale );
			if( nowMask.sizeDelta!=sizeDeltaSM ) nowMask.sizeDelta = sizeDeltaSM;

			posSM.Set( originVec.x+x*m_scale+m_offsetX, originVec.y-((y+h)*m_scale+m_offsetY), 0 );
			nowMask.transform.localPosition = posSM;

			nowMask.transform.localRotation = U.QuaternionIdentity;
			nowMask.transform.localScale = U.Vector3One;

			nowMask.transform.SetSiblingIndex( order++ );

			// 今のMaskの位置を記録しておく。オブジェクトが前後するとlocalPositionが取れないので。
			nowMaskMatrix = U.Matrix2x3Identity;
			nowMaskMatrix.Translate( nowMask.transform.localPosition.x, nowMask.transform.localPosition.y );
			nowMaskInverseMatrix = U.Matrix2x3Identity;
			nowMaskInverseMatrix.Translate( -nowMask.transform.localPosition.x, -nowMask.transform.localPosition.y );
		}

		/// <summary>
		/// Only forgets the open mask; its object stays in place holding what was drawn into it.
		/// </summary>
		private void ClearMask()
		{
			if( nowMask==null ) return;

			nowMask = null;
		}


		// アドバンス計算
		private float[] MeasureString( string str, float fontSize )
		{
			// Measures a string's preferred width and height at the given size on the hidden
			// Measure text. For fonts that are not dynamic the result is rescaled by requested
			// size over the font's own size: size 16 on a 32-point font halves both values.
			// Returns a new two-element array, width first.
			measureText.text = str;
			measureText.fontSize = (int)(fontSize);
			TextGenerationSettings tgs = measureText.GetGenerationSettings( Vector2.zero );
			TextGenerator gen = measureText.cachedTextGenerator;
			float[] lb =
			{
				measureText.preferredWidth,
				measureText.preferredHeight
			};

			if( !measureText.font.dynamic )
			{
				lb[0] = lb[0]*measureText.fontSize/measureText.font.fontSize;
				lb[1] = lb[1]*measureText.fontSize/measureText.font.fontSize;
			}

			return lb;
		}



		// スプライトの描画依頼
		private void DrawImage( string objname, Texture texture, Matrix2x3 matrix, float sx, float sy, float sw, float sh )
		{
			// Places one textured RawImage. The matrix starts from the mask inverse when a mask is
			// open, so the result is local to it. The uvRect turns the source rect in pixels,
			// counted from the top, into UV space counted from the bottom, inset half a pixel each
			// side: x 0, width 64 in a 256 texture gives u from about 0.002 with width 63/256.
			// Horizontal flip starts at the right edge with a negative width. Position and
			// rotation come from the matrix; its scale goes into sizeDelta and localScale stays 1.
			if( nowMask!=null )
			{
				matrixDI = nowMaskInverseMatrix;
			}
			else
			{
				matrixDI = U.Matrix2x3Identity;
			}
			matrixDI.Mul( matrix );

			// Parenting into the open mask happens after the pull, since the pull always reparents
			// to this RectTransform.
			RawImage dsp = PullRawImage();

			if( nowMask!=null )
			{
				dsp.transform.SetParent( nowMask );
				dsp.transform.SetSiblingIndex( maskOrder++ );
			}
			else
			{
				dsp.transform.SetSiblingIndex( order++ );
			}

			dsp.texture = texture;

			if( flip == Flip.None )
			{
				rectDI.Set( (sx+0.5f)/texture.width, 1f-(sy+sh-0.5f)/texture.height, (sw-1f)/texture.width, (sh-1f)/texture.height );
				dsp.uvRect = rectDI;
			}
			else if( flip==Flip.Horizontal )
			{
				rectDI.Set( (sx+sw-0.5f)/texture.width, 1f-(sy+sh-0.5f)/texture.height, -(sw-1f)/texture.width, (sh-1f)/texture.height );
				dsp.uvRect = rectDI;
			}

			dsp.color = color;
			dsp.material = GetBlendMaterial();

			U.ExtractTRS( ref posDI, ref rotDI, ref sclDI, matrixDI );
			dsp.transform.localPosition = posDI;
			dsp.transform.localRotation = rotDI;
			dsp.transform.localScale = U.Vector3One;

			sizeDeltaDI.Set( sw*sclDI.x, sh*sclDI.y );
			if( dsp.rectTransform.sizeDelta != sizeDeltaDI ) dsp.rectTransform.sizeDelta = sizeDeltaDI;
		}

		/// <summary>
		/// Places one pooled Text at a canvas position, moved into the open mask's local space when
		/// there is one. The Outline component is added or removed to match the spot every time,
		/// because pooled objects are reused by different spots in later ticks.
		/// </summary>
		private void DrawString( UIOSpot spot, string str, float x, float y, float fontsize, float scale )
		{
			Text dsp = PullText();

			if( nowMask!=null )
			{
				dsp.transform.SetParent( nowMask );
				dsp.transform.SetSiblingIndex( maskOrder++ );
			}
			else
			{
				dsp.transform.SetSiblingIndex( order++ );
			}

			dsp.text = str;
			dsp.fontSize = (int)fontsize;

			if( nowMask!=null )
			{
				// マスクの初期位置を引く
				x-=nowMask.transform.localPosition.x;
				y-=nowMask.transform.localPosition.y;
			}

			posDS.Set( x, y, 0 );
			dsp.transform.localPosition = posDS;
			dsp.transform.localRotation = U.QuaternionIdentity;
			dsp.transform.localScale = U.Vector3One;

			// アウトライン効果の設定
			if( spot.m_useOutline )
			{
				Outline shadow = dsp.gameObject.GetComponent<Outline>();
				if( null==shadow )
				{
					shadow = dsp.gameObject.AddComponent<Outline>();
				}
				effectDistanceDS.Set( spot.m_outluneDistX, spot.m_outluneDistY );
				shadow.effectColor = spot.m_outlineColor;
				shadow.effectDistance = effectDistanceDS;
			}
			else
			{
				Outline shadow = dsp.gameObject.GetComponent<Outline>();
				if( null!=shadow )
				{
					Destroy( shadow );
				}
			}
		}

		/// <summary>
		/// Places a plain coloured rectangle: no texture and an empty uvRect, with size and
		/// position given directly in canvas units.
		/// </summary>
		private void DrawRect( string objname, float x, float y, float w, float h )
		{
			RawImage dsp = PullRawImage();

			if( nowMask!=null )
			{
				dsp.transform.SetParent( nowMask );
				dsp.transform.SetSiblingIndex( maskOrder++ );
			}
			else
			{
				dsp.transform.SetSiblingIndex( order++ );
			}

			sizeDeltaDR.Set( w, h );
			if	( dsp.rectTransform.sizeDelta != sizeDeltaDR ) dsp.rectTransform.sizeDelta = sizeDeltaDR;
			dsp.uvRect = U.RectZero;
			dsp.texture = null;
			dsp.color = color;
			dsp.material = GetBlendMaterial();

			if( nowMask!=null )
			{
				x-=nowMask.transform.localPosition.x;
				y-=nowMask.transform.localPosition.y;
			}

			posDR.Set( x, y, 0 );
			dsp.transform.localPosition = posDR;
			dsp.transform.localRotation = U.QuaternionIdentity;
			dsp.transform.localScale = U.Vector3One;
		}


		/// <summary>
		/// Resets the scene. Each spot is cleared, then the spot, name and sample lists and
		/// m_spotDic are emptied, so a later Load starts from nothing. Backup spots are cleared in place.
		/// </summary>
		void Clear()
		{
			m_version = 0;		// バージョン
			m_x = 0;			// 表示座標
			m_y = 0;			// 表示座標
			m_width = 0;		// サイズ
			m_height = 0;		// サイズ
			m_spotCount = 0;	// スポット数
			for( int i=0 ; i<m_color.Length ; ++i )
			{
				m_color[i].Clear();	// 色
			}

			for( int i=0 ; i<m_spot.Count ; ++i )
			{
				m_spot[i].Clear();
			}
			for( int i=0 ; i<m_spotBackup.Count ; ++i )
			{
				m_spotBackup[i].Clear();
			}

			m_materialCount = 0;
			for( int i=0 ; i<m_materialName.Count ; ++i )
			{
				m_materialName[i] = string.Empty;
			}

			m_sampleCount = 0;
			for( int i=0 ; i<m_sampleName.Count ; ++i )
			{
				m_sampleName[i] = string.Empty;
			}

			for( int i=0 ; i<m_sampleImages.Count ; ++i )
			{
				m_sampleImages[i] = null;
			}

			m_spot.Clear();
			m_spotDic.Clear();
			m_materialName.Clear();
			m_sampleName.Clear();
			m_sampleImages.Clear();

			m_offsetX = 0f;
			m_offsetY = 0f;
			m_scale = 1f;

			// Clearing isRunning stops Update from ticking until the next Load.
			isRunning = false;
			nextUpdateTime = 0f;
		}

		/// <summary>
		/// Copies a spot's current chip into a RawImage outside the pool, using the same half-pixel
		/// uvRect as DrawImage and the current colour, flip and blend state. images must already
		/// hold the chip's texture.
		/// </summary>
		public void CopyRawImage( UIOSpot srcSpot, RawImage dstImage )
		{
			if( srcSpot==null || null==dstImage ) return;

			Texture texture = images[srcSpot.m_pChip.m_id];
			float sx = srcSpot.m_pChip.m_x;
			float sy = srcSpot.m_pChip.m_y;
			float sw = srcSpot.m_pChip.m_width;
			float sh = srcSpot.m_pChip.m_height;
			dstImage.texture = texture;
			if( flip == Flip.None )
			{
				rectCRI.Set( (sx+0.5f)/texture.width, 1f-(sy+sh-0.5f)/texture.height, (sw-1f)/texture.width, (sh-1f)/texture.height );
				dstImage.uvRect = rectCRI;
			}
			else if( flip==Flip.Horizontal )
			{
				rectCRI.Set( (sx+sw-0.5f)/texture.width, 1f-(sy+sh-0.5f)/texture.height, -(sw-1f)/texture.width, (sh-1f)/texture.height );
				dstImage.uvRect = rectCRI;
			}
			dstImage.color = color;
			dstImage.material = GetBlendMaterial();
		}

		#region GC最適化のためのpool
		#region static
		/// <summary>
		/// Static scratch values shared by every UIOScene instance; the methods that use them
		/// overwrite them on each call rather than allocating new ones.
		/// </summary>
		private static Vector2 sizeDeltaI;
		private static Vector2 vecI;

		private static Matrix2x3 matrixDIS;
		private static Matrix2x3 matrixDDS;
		private static Matrix2x3 matrixBarDPBS;
		private static Matrix2x3 matrixDPBS;
		private static Matrix2x3 matrixDNS;
		private static Matrix2x3 matrix2DNS;
		private static Matrix2x3 matrixWindowDWS;
		private static Matrix2x3 matrixDWS;
		private static Matrix2x3 matrixBarDBS;
		private static Matrix2x3 matrixDBS;

		private static Vector3 posSM;
		private static Vector2 sizeDeltaSM;
		private static Vector3 posDI;
		private static Quaternion rotDI;
		private static Vector3 sclDI;
		private static Vector2 sizeDeltaDI;
		private static Matrix2x3 matrixDI;
		private static Rect rectDI;
		private static Vector3 posDS;
		private static Vector2 effectDistanceDS;
		private static Vector2 sizeDeltaDR;
		private static Vector3 posDR;
		private static Rect rectCRI;
		#endregion
		#endregion
	}
}
