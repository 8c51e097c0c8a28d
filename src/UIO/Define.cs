using UnityEngine;

namespace UIO
{
	/// <summary>
	/// Each chunk tag below is four ASCII bytes. Names shorter than four letters end in a space
	/// (0x20), which is part of the tag.
	/// </summary>
	internal static class D
	{
		/// <summary>
		/// スコアの単位
		/// </summary>
		public const int One = 1000;
		/// <summary>
		/// Fixed-point unit: scale and alpha fields start at One, so 1000 stands for 1.0. OneF is
		/// the same unit as a float, so 1500 / OneF is 1.5.
		/// </summary>
		public const float OneF = 1000.0f;
		/// <summary>
		/// 名前が無い時の定数
		/// </summary>
		public const string Nameless = "NONE_NAME";
		/// <summary>
		/// スプリットの分割数
		/// </summary>
		public const int MaxSplit = 3;
		/// <summary>
		/// 各種シンボルの表示数
		/// </summary>
		public const int MaxNumber = 10;
		/// <summary>
		/// バーの分割数
		/// </summary>
		public const int MaxBar = 2;

		//初期化ファンクション
		/// <summary>
		/// バイナリモード
		/// </summary>
		public static readonly byte[] BinaryMode = { 0x55, 0x49, 0x4f, 0x20 };//"UIO ";
		/// <summary>
		/// バージョン情報
		/// </summary>
		public static readonly byte[] Version = { 0x56, 0x45, 0x52, 0x20 };	//"VER ";
		/// <summary>
		/// 環境設定
		/// </summary>
		public static readonly byte[] Environment = { 0x45, 0x4e, 0x56, 0x20 };//"ENV ";
		/// <summary>
		/// スポットタグ
		/// </summary>
		public static readonly byte[] Sopt = { 0x53, 0x50, 0x4f, 0x54 };//"SPOT";

		//スポットチェック
		/// <summary>
		/// 画像スポット
		/// </summary>
		public static readonly byte[] Image = { 0x49, 0x4d, 0x47, 0x20 };//"IMG ";
		/// <summary>
		/// ダミースポット
		/// </summary>
		public static readonly byte[] Dummy = { 0x44, 0x4d, 0x4d, 0x59 };//"DMMY";
		/// <summary>
		/// テキストスポット
		/// </summary>
		public static readonly byte[] Text = { 0x54, 0x45, 0x58, 0x54 };//"TEXT";
		/// <summary>
		/// バウンディングボックス
		/// </summary>
		public static readonly byte[] Box = { 0x42, 0x4f, 0x58, 0x20 };//"BOX ";
		/// <summary>
		/// マスク
		/// </summary>
		public static readonly byte[] Mask = { 0x4D, 0x41, 0x53, 0x4B };//"MASK";
		/// <summary>
		/// マスクの終了を示す
		/// </summary>
		public static readonly byte[] MaskOff = { 0x4D, 0x4F, 0x46, 0x46 };//"MOFF"
		/// <summary>
		/// スポットのコントロール
		/// </summary>
		public static readonly byte[] Control = { 0x43, 0x54, 0x52, 0x4c };//"CTRL"
		/// <summary>
		/// ナンバー
		/// </summary>
		public static readonly byte[] Number = { 0x4e, 0x4d, 0x42, 0x52 };//"NMBR"
		/// <summary>
		/// ウインドウ
		/// </summary>
		public static readonly byte[] Window = { 0x57, 0x4E, 0x44, 0x20 };//"WND "
		/// <summary>
		/// スロットバー
		/// </summary>
		public static readonly byte[] PatchBar = { 0x42, 0x41, 0x52, 0x39 };//"BAR9"
		/// <summary>
		/// バー
		/// </summary>
		public static readonly byte[] Bar = { 0x42, 0x41, 0x52, 0x20 };//"BAR "
		/// <summary>
		/// サンプル
		/// </summary>
		public static readonly byte[] Sample = { 0x53, 0x4d, 0x50, 0x4C };//"SMPL"

	} //class D

	/// <summary>
	/// UIOで使われる各種パラメーター
	/// </summary>
	public class UIOKeyFrame
	{
		/// <summary>
		/// 属性
		/// </summary>
		public int m_attribute;
		/// <summary>
		/// フレーム
		/// </summary>
		public int m_frame;
		/// <summary>
		/// X座標
		/// </summary>
		public int m_x;
		/// <summary>
		/// Y座標
		/// </summary>
		public int m_y;
		/// <summary>
		/// スケールX
		/// </summary>
		public int m_scaleX = D.One;
		/// <summary>
		/// スケールY
		/// </summary>
		public int m_scaleY = D.One;
		/// <summary>
		/// 回転
		/// </summary>
		public int m_rotation;
		/// <summary>
		/// 加速
		/// </summary>
		public int m_acceleration;
		/// <summary>
		/// 透過値
		/// </summary>
		public int m_alpha;
		/// <summary>
		/// アニメーション属性
		/// </summary>
		public int m_animationAttribute;
		/// <summary>
		/// 幅レート
		/// </summary>
		public int m_widthRate;
		/// <summary>
		/// 高さレート
		/// </summary>
		public int m_heightRate;

		public UIOKeyFrame()
		{
		}

		/// <summary>
		/// パラメータのクリア
		/// </summary>
		public void Clear()
		{
			// Matches the field initializers, so a cleared keyframe equals a new one. Alpha is 0
			// here, while UIOSpot's alpha starts at One.
			m_attribute = 0;
			m_frame = 0;
			m_x = 0;
			m_y = 0;
			m_scaleX = D.One;
			m_scaleY = D.One;
			m_rotation = 0;
			m_alpha = 0;
			m_acceleration = 0;
			m_animationAttribute = 0;
			m_widthRate = 0;
			m_heightRate = 0;
		}
	} // class UIOKeyFrame

	/// <summary>
	/// UIOで扱われる画像データ
	/// </summary>
	public class UIOChip
	{
		/// <summary>
		/// 画像
		/// </summary>
		public Texture m_pImage;
		/// <summary>
		/// 識別ID
		/// </summary>
		public int m_id;
		/// <summary>
		/// X座標
		/// </summary>
		public int m_x;
		/// <summary>
		/// Y座標
		/// </summary>
		public int m_y;
		/// <summary>
		/// 幅
		/// </summary>
		public int m_width;
		/// <summary>
		/// 高さ
		/// </summary>
		public int m_height;
		/// <summary>
		/// (0-1)のuv座標へ変換するための係数：0除算を避けるため0は不可
		/// </summary>
		public float m_range_x = 1.0f;
		/// <summary>
		/// (0-1)のuv座標へ変換するための係数：0除算を避けるため0は不可
		/// </summary>
		public float m_range_y = 1.0f;

		public UIOChip()
		{

		}

		/// <summary>
		/// パラメータのクリア
		/// </summary>
		public void Clear()
		{
			m_pImage = null;
			m_id = 0;
			m_x = 0;
			m_y = 0;
			m_width = 0;
			m_height = 0;
			// Reset to 1 rather than 0 so the range factors stay nonzero after a clear.
			m_range_x = 1.0f;
			m_range_y = 1.0f;
		}
	} // class UIOChip

	/// <summary>
	/// UIOを制御する為のスポットタグ
	/// </summary>
	public class UIOSpotTag
	{
		/// <summary>
		/// 属性
		/// </summary>
		public int m_attribute;
		/// <summary>
		/// スポットタグの名称
		/// </summary>
		public string m_name = string.Empty;
		/// <summary>
		/// スポットタグのID
		/// </summary>
		public int m_id;
		/// <summary>
		/// 再生フレーム数
		/// </summary>
		public int m_padding;
		/// <summary>
		/// 開始フレーム
		/// </summary>
		public int m_first;
		/// <summary>
		/// 終了フレーム
		/// </summary>
		public int m_last;
		/// <summary>
		/// 次スポット表示操作コントローラーの手動スワップ情報です。
		/// </summary>
		public int m_isNextControl;
		/// <summary>
		/// 次スポット表示操作コントローラーの手動スワップ情報の表示階層の順番の位置情報です。
		/// </summary>
		public int m_nextControlID = 0;//0が通常スワップ
		/// <summary>
		/// スポット
		/// </summary>
		public UIOSpot m_pSpot;


		public UIOSpotTag()
		{

		}

		/// <summary>
		/// パラメータのクリア
		/// </summary>
		public void Clear()
		{
			m_name = string.Empty;
			m_attribute = 0;
			m_id = 0;
			m_padding = 0;
			m_first = 0;
			m_last = 0;
			m_isNextControl = 0;
			m_nextControlID = 0;//0が通常スワップ
			// UIOSpot reads m_pSpot of each counted tag without a null check, so a cleared tag
			// must be linked to a spot again before its owner walks its tags.
			m_pSpot = null;
		}
	} // class UIOSpotTag

	/// <summary>
	/// UIOを制御する為のスポット
	/// </summary>
	public class UIOSpot
	{
		/// <summary>
		/// 描画しているか
		/// </summary>
		public bool m_isEnable;
		/// <summary>
		/// 属性
		/// </summary>
		public int m_attribute;
		/// <summary>
		/// アニメーション属性
		/// </summary>
		public int m_animationAttribute;
		/// <summary>
		/// スポットのグループ属性
		/// </summary>
		public int m_groupAttribute;
		/// <summary>
		/// スポットが制御するタイプ
		/// </summary>
		public int m_type;
		/// <summary>
		/// 現在のフレーム数
		/// </summary>
		public int m_frame;
		/// <summary>
		/// スケールX
		/// </summary>
		public int m_scaleX = D.One;
		/// <summary>
		/// スケールY
		/// </summary>
		public int m_scaleY = D.One;
		/// <summary>
		/// 回転
		/// </summary>
		public int m_rotation;
		/// <summary>
		/// 加速
		/// </summary>
		public int m_acceleration = 500;
		/// <summary>
		/// 透過値
		/// </summary>
		public int m_alpha = D.One;
		/// <summary>
		/// 幅レート
		/// </summary>
		public int m_widthRate;
		/// <summary>
		/// 高さレート
		/// </summary>
		public int m_heightRate;
		/// <summary>
		/// スポットタイプが数値の場合の属性
		/// </summary>
		public int m_numberAttribute;
		/// <summary>
		/// 表示桁数
		/// </summary>
		public int m_numberDigit;
		/// <summary>
		/// 文字間隔
		/// </summary>
		public int m_numberSpace;
		/// <summary>
		/// 整列
		/// </summary>
		public int m_numberAlign;
		/// <summary>
		/// 数値
		/// </summary>
		public int m_number;
		/// <summary>
		/// 数値用のチップ
		/// </summary>
		public System.Collections.Generic.List<UIOChip> m_chipNumber = new System.Collections.Generic.List<UIOChip>();
		/// <summary>
		/// 各アニメーションパートのグループ名称
		/// </summary>
		public string m_groupName = string.Empty;
		/// <summary>
		/// 各アニメーションパートの親の名称
		/// </summary>
		public string m_parentName = string.Empty;
		/// <summary>
		/// ダミースポットにつける名称
		/// </summary>
		public string m_dummyName = string.Empty;
		/// <summary>
		/// 各種スポット名称
		/// </summary>
		public string m_name = string.Empty;
		/// <summary>
		/// ダミーアニメーションの名称
		/// </summary>
		public System.Collections.Generic.List<string> m_dummyAnimationName = new System.Collections.Generic.List<string>();
		/// <summary>
		/// グループ番号
		/// </summary>
		public int m_group;
		/// <summary>
		/// 表示枠のX座標
		/// </summary>
		public int m_x;
		/// <summary>
		/// 表示枠のY座標
		/// </summary>
		public int m_y;
		public int m_init_x;//初期位置
		public int m_init_y;//初期位置
		/// <summary>
		/// 表示枠の幅
		/// </summary>
		public int m_width;
		/// <summary>
		/// 表示枠の高さ
		/// </summary>
		public int m_height;
		/// <summary>
		/// 表示枠の右
		/// </summary>
		public int m_right;
		/// <summary>
		/// 表示枠の下
		/// </summary>
		public int m_bottom;
		/// <summary>
		/// 結合スポット
		/// </summary>
		public string m_binderSpot = string.Empty;
		/// <summary>
		/// 表示枠の上マージン
		/// </summary>
		public int m_topMargin;
		/// <summary>
		/// 表示枠の下マージン
		/// </summary>
		public int m_bottomMargin;
		/// <summary>
		/// 表示枠の左マージン
		/// </summary>
		public int m_leftMargin;
		/// <summary>
		/// 表示枠の右マージン
		/// </summary>
		public int m_rightMargin;
		/// <summary>
		/// スプリットを分割するチップ
		/// </summary>
		public UIOChip m_chip = new UIOChip();
		/// <summary>
		/// ランダムスポットに適用するチップ
		/// </summary>
		public UIOChip m_pChip;
		/// <summary>
		/// バーを表示する量:floatに直してから描画する。複数本召喚するポイントをバーを使って理解できるようにする。
		/// </summary>
		public int m_barAmount;
		/// <summary>
		/// バーの現在レート：予測するために使える。
		/// </summary>
		public int m_barCurrentRate;
		/// <summary>
		/// バーの現在類：予測するために使える。
		/// </summary>
		public int m_barCurrentValue;
		/// <summary>
		/// バーの次レート：予測するために使える。
		/// </summary>
		public int m_barNextRate;
		/// <summary>
		/// バーの次類：予測するために使える。
		/// </summary>
		public int m_barNextValue;
		/// <summary>
		/// ポイントバーに適用するチップ
		/// </summary>
		public System.Collections.Generic.List<UIOChip> m_chipBar = new System.Collections.Generic.List<UIOChip>();
		/// <summary>
		/// バーに適用する補間
		/// </summary>
		public int[] m_hPatch = new int[D.MaxBar];
		/// <summary>
		/// アニメーションのスピード
		/// </summary>
		public int m_maxSpeed;
		/// <summary>
		/// 現在のスピード
		/// </summary>
		public int m_speed;
		/// <summary>
		/// アニメーションフレームの数
		/// </summary>
		public int m_maxAnimationCount;
		/// <summary>
		/// 現在のアニメーションフレーム
		/// </summary>
		public int m_animationCount;
		/// <summary>
		/// ウインドウアニメーションチップデータ配列
		/// </summary>
		public System.Collections.Generic.List<UIOChip> m_chipAnimation = new System.Collections.Generic.List<UIOChip>();
		/// <summary>
		///ウインドウパーツデータ配列
		/// </summary>
		public System.Collections.Generic.List<UIOChip> m_chipWindow = new System.Collections.Generic.List<UIOChip>();
		/// <summary>
		/// ループの有無
		/// </summary>
		public int m_isLoop;
		/// <summary>
		/// ループの始め
		/// </summary>
		public int m_first;
		/// <summary>
		/// ループの終わり
		/// </summary>
		public int m_last;
		/// <summary>
		/// 再生フレーム数
		/// </summary>
		public int m_padding;
		/// <summary>
		/// キーフレームの数
		/// </summary>
		public int m_keyFrameCount;
		/// <summary>
		/// キーフレーム配列
		/// </summary>
		public System.Collections.Generic.List<UIOKeyFrame> m_keyFrame = new System.Collections.Generic.List<UIOKeyFrame>();

		/// <summary>
		/// フォントサイズ
		/// </summary>
		public int m_fontSize;
		/// <summary>
		/// テキス部の赤
		/// </summary>
		public int m_red = 0xFF;
		/// <summary>
		/// テキス部の緑
		/// </summary>
		public int m_green = 0xFF;
		/// <summary>
		/// テキス部の青
		/// </summary>
		public int m_blue = 0xFF;
		/// <summary>
		/// テキストリミット横
		/// </summary>
		public int m_textWidth;
		/// <summary>
		/// テキストリミット縦
		/// </summary>
		public float m_textX;
		/// <summary>
		/// テキストリミット縦
		/// </summary>
		public float m_textY;
		/// <summary>
		/// テキスト改行
		/// </summary>
		public int m_textEnter;
		/// <summary>
		/// 次の読み込みポイント
		/// </summary>
		public int m_textOffset;
		/// <summary>
		/// 次の行へ折り返し中
		/// </summary>
		public bool m_isTextEnd;
		/// <summary>
		/// メタ文字の使用を抑止する。<>等を文字列として扱える。
		/// </summary>
		public bool m_isDisableMetacharacter;
		/// <summary>
		/// テキスト本文
		/// </summary>
		public string m_text = string.Empty;
		/// <summary>
		/// テキスト整列
		/// </summary>
		public int m_textAlign;
		/// <summary>
		/// スポットが持つスポットタグの数
		/// </summary>
		public int m_spotTagCount;
		/// <summary>
		/// スポットが現在持っているスポットタグのID
		/// </summary>
		public int m_spotTagID;
		/// <summary>
		/// スポットが最後にもったスポットタグのＩＤ
		/// </summary>
		public int m_spotTagLastID;
		/// <summary>
		/// スポットタグ配列
		/// </summary>
		public System.Collections.Generic.List<UIOSpotTag> m_spotTag = new System.Collections.Generic.List<UIOSpotTag>();

		/// <summary>
		/// For a spot enabled through a tag, EnableChild overwrites this with its isAnimation
		/// argument.
		/// </summary>
		public bool m_isAnimation = true;//自分がアニメーションするか
		public bool m_isNotify = false;//書き換えて良いか
		public int m_displayX;
		public int m_displayY;
		public int m_displayW;
		public int m_displayH;

		public int m_centerX;
		public int m_centerY;

		public UIOSpotTag m_pSpotTag;
		public int m_backupX;
		public int m_backupY;
		public UIOSpot m_pSpotParent;
		public UIOSpot m_pSpotChild;
		public UIOSpot m_pSpotSiblings;
		public UIOSpot m_pSpotGroupX;
		public UIOSpot m_pSpotGroupY;
		public UIOSpot m_pSpotGroupScaleX;
		public UIOSpot m_pSpotGroupScaleY;
		public UIOSpot m_pSpotGroupRotation;
		public UIOSpot m_pSpotGroupTransparency;
		public int m_layoutAlign;
		public bool m_useOutline;
		public float m_outluneDistX;
		public float m_outluneDistY;
		public UnityEngine.Color m_outlineColor = Color.white;

		public UIOSpot()
		{
		}

		/// <summary>
		/// Restores the starting values the fields had, such as acceleration 500, alpha One, text
		/// color 0xFF and m_isAnimation true, while dropping every link to other spots and tags.
		/// </summary>
		public void Clear()
		{
			m_isEnable = false;
			m_attribute = 0;
			m_animationAttribute = 0;
			m_groupAttribute = 0;
			m_type = 0;
			m_frame = 0;
			m_scaleX = D.One;
			m_scaleY = D.One;
			m_rotation = 0;
			m_acceleration = 500;
			m_alpha = D.One;
			m_widthRate = 0;
			m_heightRate = 0;
			m_numberAttribute = 0;
			m_numberDigit = 0;
			m_numberSpace = 0;
			m_numberAlign = 0;
			m_number = 0;
			// Lists are emptied in place rather than replaced, so references held elsewhere see
			// the empty list.
			m_chipNumber.Clear();
			m_groupName = string.Empty;
			m_parentName = string.Empty;
			m_dummyName = string.Empty;
			m_name = string.Empty;
			m_dummyAnimationName.Clear();
			m_group = 0;
			m_x = 0;
			m_y = 0;
			m_init_x = 0;
			m_init_y = 0;
			m_width = 0;
			m_height = 0;
			m_right = 0;
			m_bottom = 0;
			m_binderSpot = string.Empty;
			m_topMargin = 0;
			m_bottomMargin = 0;
			m_leftMargin = 0;
			m_rightMargin = 0;
			m_chip.Clear();
			m_pChip = null;
			m_barAmount = 0;
			m_barCurrentRate = 0;
			m_barCurrentValue = 0;
			m_barNextRate = 0;
			m_barNextValue = 0;
			m_chipBar.Clear();
			// Only indexes 0 and 1 are reset, which matches D.MaxBar = 2. A larger MaxBar needs
			// the extra entries reset here.
			m_hPatch[0] = 0;
			m_hPatch[1] = 0;
			m_maxSpeed = 0;
			m_speed = 0;
			m_maxAnimationCount = 0;
			m_animationCount = 0;
			m_chipAnimation.Clear();
			m_chipWindow.Clear();
			m_isLoop = 0;
			m_first = 0;
			m_last = 0;
			m_padding = 0;
			m_keyFrameCount = 0;
			m_keyFrame.Clear();
			m_fontSize = 0;
			m_textAlign = 0;
			m_textWidth = 0;
			m_red = 0xFF;
			m_green = 0xFF;
			m_blue = 0xFF;
			m_textX = 0.0f;
			m_textY = 0.0f;
			m_textEnter = 0;
			m_textOffset = 0;
			m_isTextEnd = false;
			m_isDisableMetacharacter = false;
			m_text = string.Empty;
			m_spotTagCount = 0;
			m_spotTagID = 0;
			m_spotTagLastID = 0;
			m_spotTag.Clear();
			m_isNotify = false;
			m_displayX = 0;
			m_displayY = 0;
			m_displayW = 0;
			m_displayH = 0;
			m_centerX = 0;
			m_centerY = 0;
			m_pSpotTag = null;
			m_backupX = 0;
			m_backupY = 0;
			m_pSpotParent = null;
			m_pSpotChild = null;
			m_pSpotSiblings = null;
			m_pSpotGroupX = null;
			m_pSpotGroupY = null;
			m_pSpotGroupScaleX = null;
			m_pSpotGroupScaleY = null;
			m_pSpotGroupRotation = null;
			m_pSpotGroupTransparency = null;
			m_layoutAlign = 0;
			m_useOutline = false;
			m_outluneDistX = 0.0f;
			m_outluneDistY = 0.0f;
			m_outlineColor = Color.white;
			m_isAnimation = true;
		}

		/// <summary>
		/// Disables the spot of every tag, not only the current one, then descends into children
		/// whose m_type is 7, both under each tagged spot and under this spot. This spot's own
		/// m_isEnable is left untouched. m_spotTagCount must not exceed m_spotTag.Count, and each
		/// counted tag needs a non-null m_pSpot.
		/// </summary>
		public void DisableChild()
		{
			for (int i = 0; i < m_spotTagCount; i++)
			{
				UIOSpotTag pUIOSpotTag = m_spotTag[i];
				UIOSpot pUIOSpot = pUIOSpotTag.m_pSpot;
				pUIOSpot.m_isEnable = false;
				// Children form a singly linked list: m_pSpotChild is the first, m_pSpotSiblings
				// the next, and null ends it.
				for (UIOSpot pChild = pUIOSpot.m_pSpotChild; pChild != null; pChild = pChild.m_pSpotSiblings)
				{
					//UIOで初めて再帰する
					if (pChild.m_type == 7)
					{
						pChild.DisableChild();
					}
				}
			}
			UIOSpot pUIOSpotChild = m_pSpotChild;
			while (pUIOSpotChild != null)
			{
				//UIOで初めて再帰する
				if (pUIOSpotChild.m_type == 7)
				{
					pUIOSpotChild.DisableChild();
				}
				pUIOSpotChild = pUIOSpotChild.m_pSpotSiblings;
			}

		}

		public void EnableChild()
		{
			EnableChild(0, true);
		}

		/// <summary>
		/// Enables only the spots of tags whose m_id equals m_spotTagID. Several tags with the same
		/// id are all enabled, and an id with no tag enables none.
		/// </summary>
		public void EnableChild(int frame, bool isAnimation)
		{
			// A disabled spot enables nothing below it, so recursion also stops at any type-7
			// child that is itself disabled.
			if (!m_isEnable)
			{
				return;
			}
			for (int i = 0; i < m_spotTagCount; i++)
			{
				UIOSpotTag pUIOSpotTag = m_spotTag[i];
				if (m_spotTagID == pUIOSpotTag.m_id)
				{
					UIOSpot pSpot = pUIOSpotTag.m_pSpot;
					pSpot.m_isEnable = true;
					// frame is an offset from the tag's first frame: m_first 30 with frame 5
					// starts the spot at 35. The tag's first and last become the spot's range,
					// which IsFinishedAnimation reads.
					pSpot.m_frame = pUIOSpotTag.m_first + frame;
					pSpot.m_first = pUIOSpotTag.m_first;
					pSpot.m_last = pUIOSpotTag.m_last;
					pSpot.m_isAnimation = isAnimation;
					for (UIOSpot pChild = pSpot.m_pSpotChild; pChild != null; pChild = pChild.m_pSpotSiblings)
					{					//UIOで初めて再帰する
						if (pChild.m_type == 7)
						{
							pChild.EnableChild(frame, isAnimation);
						}
					}
				}
			}
			// Direct type-7 children are walked as well, even when no tag points at them, so their
			// own current tags get enabled.
			for (UIOSpot pUIOSpotChild = m_pSpotChild; pUIOSpotChild != null; pUIOSpotChild = pUIOSpotChild.m_pSpotSiblings)
			{
				if (pUIOSpotChild.m_type == 7)
				{
					pUIOSpotChild.EnableChild(frame, isAnimation);
				}
			}
		}

		/// <summary>
		/// Starts the new tag at its first frame with animation on.
		/// </summary>
		public void ChangeSpotTag(int tagID)
		{
			ChangeSpotTag(tagID, 0, true);
		}

		public void ChangeSpotTag(int tagID, int frame, bool isAnimation)
		{
			// Order matters. Everything is disabled first so spots of the old tag go dark even if
			// the new id matches no tag. m_isEnable must then be true again, or EnableChild
			// returns at once. This spot is always left enabled, whatever its state before.
			m_spotTagID = tagID;
			m_isEnable = false;
			DisableChild();
			m_isEnable = true;
			EnableChild(frame, isAnimation);
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("m_name=").Append(m_name).Append(",")
			  .Append("m_x=").Append(this.m_x).Append(",")
			  .Append("m_y=").Append(this.m_y).Append(",")
			  .Append("m_width=").Append(this.m_width).Append(",")
			  .Append("m_height=").Append(this.m_height);
			return sb.ToString();
		}

		/// <summary>
		/// True when every spot of the current tag has reached its last frame; frame 59 with last
		/// 60 is unfinished. Also true when no tag has the current id.
		/// </summary>
		public bool IsFinishedAnimation()
		{
			bool isFinished = true;
			for (int i = 0; i < m_spotTagCount; i++)
			{
				UIOSpotTag pUIOSpotTag = m_spotTag[i];
				if (m_spotTagID == pUIOSpotTag.m_id)
				{
					UIOSpot pSpot = pUIOSpotTag.m_pSpot;
					if (pSpot.m_frame < pSpot.m_last)
					{

						return false;
					}
				}
			}
			return isFinished;
		}


		/// <summary>
		/// Returns the frame of the first matching tag's spot, which includes the tag's m_first
		/// offset. 0 comes back both when no tag matches and when that frame is 0.
		/// </summary>
		public int FrameCount()
		{
			for (int i = 0; i < m_spotTagCount; i++)
			{
				UIOSpotTag pUIOSpotTag = m_spotTag[i];
				if (m_spotTagID == pUIOSpotTag.m_id)
				{
					return pUIOSpotTag.m_pSpot.m_frame;
				}
			}
			return 0;
		}
	} // class UIOSpot

	// UIOで使われるカラーパラメーター
	public class UIOColor
	{
		/// <summary>
		/// テキス部の赤
		/// </summary>
		public int m_red;
		/// <summary>
		/// テキス部の緑
		/// </summary>
		public int m_green;
		/// <summary>
		/// テキス部の青
		/// </summary>
		public int m_blue;
		public UIOColor()
		{
		}

		public void Clear()
		{
			// UIOColor starts and clears to 0 on every channel, unlike UIOSpot's text color, which
			// starts at 0xFF.
			m_red = 0;
			m_green = 0;
			m_blue = 0;
		}
	} // class UIOColor
}
