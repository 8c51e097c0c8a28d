/*
 * Keeps one shared cache of game assets and hands them out by numeric id, counting how many users
 * hold each one. Image getters look up a per-kind dictionary, load the file through Util on a
 * miss, and add one user per call. The matching Release subtracts users and destroys the asset
 * once the count reaches zero. Bundle-backed models and dance animations must first be loaded by a
 * coroutine, which parks a null entry while the load is pending; after that, Get calls add users
 * and Release calls unload the bundle. A few controllers and prefabs are held singly without
 * counts, and a separate map records which story material ids have already been requested.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace VelteRo
{
    /// <summary>
    /// Other code reaches it through the static Get() once Awake has run; all tables are instance
    /// fields, so the cache lasts as long as this component does.
    /// </summary>
    public class MaterialData : MonoBehaviour
    {
        /// <summary>
        /// Each member names one cache so ReleaseTypeValue can turn a (Type, id) pair back into the
        /// matching Release call. Only Dummy has an explicit value; every later member is numbered
        /// by position (FoodIcon is 1, FoodBeforeIcon 2, and so on), so inserting or reordering
        /// members changes the number of every member after that point.
        /// </summary>
        public  enum Type
        {
            /// <summary>
            /// ReleaseTypeValue skips this member, so a slot holding Dummy releases nothing.
            /// </summary>
            Dummy                   = 0,    // ダミー

            /* foodbefore連携 */
            FoodIcon                ,   //!< 料理のアイコン
            FoodBeforeIcon          ,   //!< 料理の前のアイコン
            FoodAfterIcon           ,   //!< 料理の後のアイコン
            FoodGroupOnIcon         ,   //!< 料理のグループアイコン(選択時)
            FoodGroupOffIcon        ,   //!< 料理のグループアイコン(非選択時)
                                   
            /* interiorbefore連携 */
            InteriorIcon            ,
            /// <summary>
            /// The plain group icon and the selected and unselected variants map to three different
            /// tables.
            /// </summary>
            InteriorGroupIcon       ,   //!< インテリアのグループアイコン
            InteriorGroupOnIcon     ,   //!< インテリアのグループアイコン(選択時)
            InteriorGroupOffIcon    ,   //!< インテリアのグループアイコン(非選択時)

            /* avatarbefore連携 */
            AvatarIcon              ,   //!< アバターアイコン
            AvatarGroupIconOn       ,   //!< アバターのグループアイコン(選択時)
            AvatarGroupIconOff      ,   //!< アバターのグループアイコン(非選択時)

            /// <summary>
            /// CharaCommonAnim and CharaFaceAnim name single shared controllers, not per-id tables;
            /// releasing either by type drops the whole controller, whatever id is paired with it.
            /// </summary>
            CharaCommonAnim         ,   //!< キャラクター共通再生のアニメーションデータ
            CharaFaceAnim           ,   //!< キャラクター表情のアニメーションデータ
            /// <summary>
            /// The dance animation and the model members below are bundle-backed; once loaded they
            /// start at zero users, and their Get calls add users.
            /// </summary>
            CharaDanceAnim          ,   //!< キャラクタダンス再生のアニメーションデータ
            CharaBodyModel          ,   //!< キャラクターの体
            CharaHairModel          ,   //!< キャラクターの髪
            CharaFaceModel          ,   //!< キャラクターの顔
            AvatarModel             ,   //!< アバター
            CutleryModel            ,   //!< 食事機能の小物

            InteriorModel           ,   //!< インテリア

            ShopBg                  ,   //!< ショップの背景

            CharaImgSmall           ,   //!< 立ち絵小

            CharaStillThumbnail     ,   //!< スチルサムネイル

            /* Cardbefore連携 */
            CardImgSmall            ,   //!< カードの小さい画像
            CardImgSmallAfter       ,   //!< カードの小さい覚醒後の画像
            CardImgLarge            ,   //!< カードの大きい画像
            CardImgLargeAfter       ,   //!< カードの大きい覚醒後の画像
            CardIcon                ,   //!< カードのアイコン画像
            CardIconAfter           ,   //!< カードのアイコン覚醒後の画像
            CardCutin               ,   //!< カードのカットイン画像
            CardCutinAfter          ,   //!< カードのカットイン覚醒後の画像

            ItemIcon                ,   //!< アイテムアイコン
            ShopItemIcon            ,
            KitchenIcon             ,

            /* 倉庫 */
            StorageGroupIcon        ,   //!< 倉庫グループアイコン

            FriendTabIcon           ,   //!< フレンドタグアイコン

            /* ミッション */
            MissionIcon             ,   //!< ミッションアイコン

            /* 共通アイコン */
            CommonIcon              ,   //!< 共通アイコン

            /* ガチャ */
            GachaBg                 ,   //< ガチャ背景
            /// <summary>
            /// The three gacha character members are separate tables keyed by the same gacha id, so
            /// each is acquired and released on its own.
            /// </summary>
            GachaChara1             ,   //< ガチャキャラ
            GachaChara2             ,   //< ガチャキャラ
            GachaChara3             ,   //< ガチャキャラ
            GachaEffect             ,   //< ガチャエフェクト
            GachaLogo               ,   //< ガチャロゴ
            GachaSR                 ,   //< ガチャSR
            GachaText               ,   //< ガチャテキスト

            /* 配膳 */
            ClientWaitIcon          ,   //< 待ち状態アイコン

            /* ログインボーナスイベント */
            LoginBonusEvent         ,   //< ログインボーナスイベント
            EventTop                ,   //< イベントトップ
            EventIcon               ,   //< イベントアイコン
            EventStory              ,   //< イベントストーリー
            EventBanner             ,   //< イベントバナー
            EventDrop               ,   //< イベントドロップ画面
            EventStoryIcon          ,   //< イベントストーリーアイコン

            /* ロード中画像 */
            LoadingImage            ,   //< ロード中画像
        };
        //! 読み込んだマテリアル
        public enum StoryMaterial
        {
            /// <summary>
            /// Members key requestedMaterials_; MainStory is 0 and the rest follow in order. Each
            /// member owns its own id list, so the same id under two members is recorded twice.
            /// </summary>
            MainStory = 0,
            CardStory,
            Tutorial,
            ShortStory,
            EventStory,
            Emote,
            CharaImage,
            BgImage,
            ItemIage,
            Bgm,
            Se,
            Voice,
        };

        /// <summary>
        /// Set in Awake and returned by Get(); it is null until an instance has woken and is
        /// replaced if another MaterialData wakes later.
        /// </summary>
        private static MaterialData instance_ = null;
        private MasterData masterData_;                                             //!< マスターデータ
        private UserData userData_;                                                 //!< ユーザーデータ
        /// <summary>
        /// RequestedMaterial keeps each list free of duplicates, and StoryRequestReset and
        /// AllRelease empty the whole map.
        /// </summary>
        Dictionary<StoryMaterial, List<string>> requestedMaterials_ = new Dictionary<StoryMaterial, List<string>>(); // 前回からのアクセスのあったマテリアル記憶用
        /// <summary>
        /// Filled in the inspector; GetTextBalloon indexes it directly.
        /// </summary>
        [SerializeField] GameObject[] textBalloon;                                  //!< ふきだし画像
        /// <summary>
        /// Read through GetTextFont, which returns null for an index outside the array.
        /// </summary>
        [SerializeField] Font[] textFont;                                           //< ふきだしに使用するフォント
        /// <summary>
        /// These inspector references are returned as they are by their getters; no method in this
        /// class loads, counts or destroys them.
        /// </summary>
        [SerializeField] GameObject uioPrefab;                                      //!< UIOのプレハブ
        /// <summary>
        /// The four reward effects are handed out by GetExpEffect, GetMoneyEffect, GetJewelEffect
        /// and GetHeartEffect without any user counting.
        /// </summary>
        [SerializeField] GameObject getExpEffect;                                   //< 獲得EXPエフェクト
        [SerializeField] GameObject getMoneyEffect;                                 //< 獲得マネーエフェクト
        [SerializeField] GameObject getJewelEffect;                                 //< 獲得ジュエルエフェクト
        [SerializeField] GameObject getHeartEffect;                                 //< 獲得ハートエフェクト

        /// <summary>
        /// Each of these three prefabs is loaded from Resources on first use by its getter and then
        /// kept; none of the Release methods touch them.
        /// </summary>
        GameObject                          charaShadowBase_;                       //< キャラの円形の影
        GameObject                          selectTileBase_;                        //< 選択タイルのベース
        GameObject                          tileBase_;   
        /// <summary>
        /// Each image table maps an id to a CountData holding the asset and its user count. A
        /// GetTexture2D hit adds one, a miss that loads successfully creates the entry at one, and
        /// ReleaseAssetTexture subtracts and destroys the texture at zero or below.
        /// </summary>
        Dictionary<int, CountData<Texture2D>> foodIcon_                   = new Dictionary<int, CountData<Texture2D>>();               //!< 料理アイコンテーブル
        Dictionary<int, CountData<Texture2D>> foodBeforeIcon_             = new Dictionary<int, CountData<Texture2D>>();               //!< 料理前アイコンテーブル
        /// <summary>
        /// Holds Sprites rather than textures, so it goes through GetSprite, ReleaseAssetSprite and
        /// Util.DestroySprite instead of the texture helpers.
        /// </summary>
        Dictionary<int, CountData<Sprite>> foodAfterIcon_                 = new Dictionary<int, CountData<Sprite>>();                  //!< 料理後アイコンテーブル

        Dictionary<int, CountData<Texture2D>> foodGroupOnIcon_            = new Dictionary<int, CountData<Texture2D>>();               //!< 料理グループの選択時アイコンテーブル
        Dictionary<int, CountData<Texture2D>> foodGroupOffIcon_           = new Dictionary<int, CountData<Texture2D>>();               //!< 料理グループの非選択時アイコンテーブル

        /// <summary>
        /// Keyed by interior id but separate from interiorModel_, so an icon and a model with the
        /// same id are counted independently.
        /// </summary>
        Dictionary<int, CountData<Texture2D>> interiorIcon_               = new Dictionary<int, CountData<Texture2D>>();               //!< インテリアアイコンテーブル

        /// <summary>
        /// This table and the two below keep separate counts, so one group_id used in all three
        /// holds one user in each table.
        /// </summary>
        Dictionary<int, CountData<Texture2D>> interiorGroupIcon_          = new Dictionary<int, CountData<Texture2D>>();               //!< インテリアグループアイコンテーブル
        Dictionary<int, CountData<Texture2D>> interiorGroupOnIcon_        = new Dictionary<int, CountData<Texture2D>>();               //!< インテリアグループアイコン(選択時)テーブル
        Dictionary<int, CountData<Texture2D>> interiorGroupOffIcon_       = new Dictionary<int, CountData<Texture2D>>();               //!< インテリアグループアイコン(非選択時)テーブル

        /// <summary>
        /// Avatar icons are counted apart from avatarModel_; releasing a model never touches the
        /// icon with the same id.
        /// </summary>
        Dictionary<int, CountData<Texture2D>> avatarIcon_                 = new Dictionary<int, CountData<Texture2D>>();               //!< アバターアイコンテーブル
        Dictionary<int, CountData<Texture2D>> avatarGroupIconOn_          = new Dictionary<int, CountData<Texture2D>>();               //!< アバターグループアイコン(選択時)テーブル
        Dictionary<int, CountData<Texture2D>> avatarGroupIconOff_         = new Dictionary<int, CountData<Texture2D>>();               //!< アバターグループアイコン(非選択時)テーブル

        /// <summary>
        /// A single controller shared by every character and not counted. LoadCharaCommonAnimCtrl
        /// fills it once, GetCharaCommonAnimCtrl reads it without changing anything, and
        /// ReleaseCharaCommonAnimCtrl unloads it for every user at once.
        /// </summary>
        AssetData<RuntimeAnimatorController>    charaCommonAnim_           = null;                                                      //!< キャラクター共通のアニメーションコントローラー
        /// <summary>
        /// Has the same single, uncounted lifetime as charaCommonAnim_, handled by the
        /// CharaFaceAnim methods.
        /// </summary>
        AssetData<RuntimeAnimatorController>    charaFaceAnim_             = null;                                                      //!< キャラクター表情のアニメーションコントローラー

        /// <summary>
        /// A null value means a LoadCharaDanceAnimCtrl for that dance id is still running. A loaded
        /// entry starts at zero users, and each GetCharaDanceAnimCtrl call adds one.
        /// </summary>
        Dictionary<int, CountData<AssetData<RuntimeAnimatorController>>> charaDanceAnim_    = new Dictionary<int, CountData<AssetData<RuntimeAnimatorController>>>();

        /// <summary>
        /// The model tables share LoadModel, GetModel and ReleaseAssetData. A null value marks a
        /// pending load, a loaded entry starts at count 0, and each GetModel call adds one user.
        /// </summary>
        Dictionary<int, CountData<AssetData<GameObject>>> charaBodyModel_ = new Dictionary<int, CountData<AssetData<GameObject>>>(); //!< キャラクターモデルの体テーブル
        Dictionary<int, CountData<AssetData<GameObject>>> charaHairModel_ = new Dictionary<int, CountData<AssetData<GameObject>>>(); //!< キャラクターモデルの髪テーブル
        Dictionary<int, CountData<AssetData<GameObject>>> charaFaceModel_ = new Dictionary<int, CountData<AssetData<GameObject>>>(); //!< キャラクターモデルの顔テーブル
        Dictionary<int, CountData<AssetData<GameObject>>> avatarModel_    = new Dictionary<int, CountData<AssetData<GameObject>>>(); //!< アバターモデルテーブル

        Dictionary<int, CountData<AssetData<GameObject>>> cutleryModel_   = new Dictionary<int, CountData<AssetData<GameObject>>>(); //!< 食器モデルテーブル
        /// <summary>
        /// A single uncounted model, filled by LoadCookingDish and cleared by ReleaseCookDish.
        /// </summary>
        AssetData<GameObject>                   cookingDish_               = null;                                              //!< 調理のお皿

        /// <summary>
        /// Interior models can also gain users through UseInterior, which adds to the count without
        /// returning the model.
        /// </summary>
        Dictionary<int, CountData<AssetData<GameObject>>> interiorModel_  = new Dictionary<int, CountData<AssetData<GameObject>>>(); //!< インテリアモデルテーブル

        /// <summary>
        /// A single uncounted model, handled by LoadClosetField, GetClosetField and
        /// ReleaseClosetField.
        /// </summary>
        AssetData<GameObject> closetField_                                = null;                                              //!< 着替えフィールド

        /// <summary>
        /// GetShopBgImage switches these sprites' textures to repeat wrapping; the table is keyed
        /// by the interior id passed to it.
        /// </summary>
        Dictionary<int, CountData<Sprite>> shopBgImage_                   = new Dictionary<int, CountData<Sprite>>();                  //!< ショップ背景画像

        Dictionary<int, CountData<Texture2D>> charaImgSmall_              = new Dictionary<int, CountData<Texture2D>>();               //!< 立ち絵小

        Dictionary<int, CountData<Texture2D>> charaStillThumbnail_        = new Dictionary<int, CountData<Texture2D>>();               //!< スチルサムネイル

        /* CardBeforeから連携 */
        Dictionary<int, CountData<Texture2D>> cardImgSmall_               = new Dictionary<int, CountData<Texture2D>>();               //!< カードの小さい画像
        /// <summary>
        /// Each card picture has a plain and an after variant in separate tables, so a card shown
        /// in both states holds one user in each.
        /// </summary>
        Dictionary<int, CountData<Texture2D>> cardImgSmallAfter_          = new Dictionary<int, CountData<Texture2D>>();               //!< カードの小さい覚醒後の画像
        Dictionary<int, CountData<Texture2D>> cardImgLarge_               = new Dictionary<int, CountData<Texture2D>>();               //!< カードの大きい画像
        Dictionary<int, CountData<Texture2D>> cardImgLargeAfter_          = new Dictionary<int, CountData<Texture2D>>();               //!< カードの大きい覚醒後の画像
        Dictionary<int, CountData<Texture2D>> cardIcon_                   = new Dictionary<int, CountData<Texture2D>>();               //!< カードのアイコン画像
        Dictionary<int, CountData<Texture2D>> cardIconAfter_              = new Dictionary<int, CountData<Texture2D>>();               //!< カードのアイコン覚醒後の画像
        Dictionary<int, CountData<Texture2D>> cardCutin_                  = new Dictionary<int, CountData<Texture2D>>();               //!< カードのカットイン画像
        Dictionary<int, CountData<Texture2D>> cardCutinAfter_             = new Dictionary<int, CountData<Texture2D>>();               //!< カードのカットイン覚醒後の画像

        Dictionary<int, CountData<Texture2D>> itemIcon_                   = new Dictionary<int, CountData<Texture2D>>();               //!< アイテムのアイコン画像
        Dictionary<int, CountData<Texture2D>> shopItemIcon_               = new Dictionary<int, CountData<Texture2D>>();               //!< ショップアイテムのアイコン画像

        Dictionary<int, CountData<Texture2D>> kitchenIcon_                = new Dictionary<int, CountData<Texture2D>>();               //!< お手伝いアイコン画像

        Dictionary<int, CountData<Texture2D>> storageGroupIcon_           = new Dictionary<int, CountData<Texture2D>>();               //!< 倉庫グループアイコン

        Dictionary<int, CountData<Texture2D>> friendTabIcon_              = new Dictionary<int, CountData<Texture2D>>();               //!< フレンドタグアイコン
        Dictionary<int, CountData<Texture2D>> missionIcon_                = new Dictionary<int, CountData<Texture2D>>();               //!< ミッションアイコン
        Dictionary<int, CountData<Texture2D>> commonIcon_                 = new Dictionary<int, CountData<Texture2D>>();               //!< 共通アイコン

        /// <summary>
        /// All eight gacha tables are keyed by the id given to their getter and are counted
        /// independently of one another.
        /// </summary>
        Dictionary<int, CountData<Texture2D>> gachaBg_                    = new Dictionary<int, CountData<Texture2D>>();               //!< ガチャ背景
        Dictionary<int, CountData<Texture2D>> gachaChara1_                = new Dictionary<int, CountData<Texture2D>>();               //!< ガチャキャラ
        Dictionary<int, CountData<Texture2D>> gachaChara2_                = new Dictionary<int, CountData<Texture2D>>();               //!< ガチャキャラ
        Dictionary<int, CountData<Texture2D>> gachaChara3_                = new Dictionary<int, CountData<Texture2D>>();               //!< ガチャキャラ
        Dictionary<int, CountData<Texture2D>> gachaEffect_                = new Dictionary<int, CountData<Texture2D>>();               //!< ガチャエフェクト
        Dictionary<int, CountData<Texture2D>> gachaLogo_                  = new Dictionary<int, CountData<Texture2D>>();               //!< ガチャロゴ
        Dictionary<int, CountData<Texture2D>> gachaSR_                    = new Dictionary<int, CountData<Texture2D>>();               //!< ガチャSR
        Dictionary<int, CountData<Texture2D>> gachaText_                  = new Dictionary<int, CountData<Texture2D>>();               //!< ガチャテキスト

        Dictionary<int, CountData<Texture2D>> clientWaitIcon_             = new Dictionary<int, CountData<Texture2D>>();               //!< 待ち状態アイコン

        /// <summary>
        /// The login bonus and event tables follow the same texture counting rules as the other
        /// image tables.
        /// </summary>
        Dictionary<int, CountData<Texture2D>> loginBonusEvent_            = new Dictionary<int, CountData<Texture2D>>();               //!< ログインボーナスイベント
        Dictionary<int, CountData<Texture2D>> eventTop_                   = new Dictionary<int, CountData<Texture2D>>();               //!< イベントトップ
        Dictionary<int, CountData<Texture2D>> eventIcon_                  = new Dictionary<int, CountData<Texture2D>>();               //!< イベントアイコン
        Dictionary<int, CountData<Texture2D>> eventStory_                 = new Dictionary<int, CountData<Texture2D>>();               //!< イベントストーリー
        Dictionary<int, CountData<Texture2D>> eventBanner_                = new Dictionary<int, CountData<Texture2D>>();               //!< イベントバナー
        Dictionary<int, CountData<Texture2D>> eventDrop_                  = new Dictionary<int, CountData<Texture2D>>();               //!< イベントドロップ
        Dictionary<int, CountData<Texture2D>> eventStoryIcon_             = new Dictionary<int, CountData<Texture2D>>();               //!< イベントストーリーアイコン

        Dictionary<int, CountData<Texture2D>> loadingImage_               = new Dictionary<int, CountData<Texture2D>>();               //!< ロード中画像

        /// <summary>
        /// インスタンスを取得
        /// </summary>
        /// <returns>インスタンス</returns>
        public static MaterialData Get()
        {
            // Returns null when called before any MaterialData has run Awake, so startup code
            // cannot assume a value here.
            return instance_;
        }

        /// <summary>
        /// 起動時に呼ばれる
        /// </summary>
        private void Awake()
        {
            // GetComponent on its own transform finds the first MaterialData on this object, which
            // then becomes the shared instance.
            instance_   = transform.GetComponent<MaterialData>();
            masterData_ = MasterData.Get();
            userData_   = UserData.Get();
        }

        /// <summary>
        /// Undoes a batch of acquisitions recorded as (Type, id) pairs by releasing one user per
        /// pair, so a caller that logged one pair per Get call gives back every use it took. For
        /// example, the pairs (FoodIcon, 7), (FoodIcon, 7) and (CardIcon, 3) lower food icon 7 by
        /// two and card icon 3 by one. Every Type member has a branch, and the two shared animation
        /// controllers ignore the id and are unloaded outright.
        /// </summary>
        public void ReleaseTypeValue(List<KeyValuePair<Type, int>> list)
        {
            foreach( var item in list )
            {
                Type        t = item.Key;
                int     id = item.Value;

                // Dummy entries release nothing; every other branch calls its own table's Release
                // with a count of one, which has no effect for ids not in that table.
                if( Type.Dummy == t ) { continue; }
                else if( Type.FoodIcon          == t ) { ReleaseFoodIcon            ( id, 1 ); }
                else if( Type.FoodBeforeIcon    == t ) { ReleaseFoodBeforeIcon      ( id, 1 ); }
                else if( Type.FoodAfterIcon     == t ) { ReleaseFoodAfterIcon       ( id, 1 ); }
                else if( Type.FoodGroupOnIcon   == t ) { ReleaseFoodGroupOnIcon     ( id, 1 ); }
                else if( Type.FoodGroupOffIcon  == t ) { ReleaseFoodGroupOffIcon    ( id, 1 ); }
                else if( Type.InteriorIcon      == t ) { ReleaseInteriorIcon        ( id, 1 ); }
                else if( Type.InteriorGroupIcon == t ) { ReleaseInteriorGroupIcon   ( id, 1 ); }
                else if( Type.InteriorGroupOnIcon == t ) { ReleaseInteriorGroupOnIcon(  id, 1 ); }
                else if( Type.InteriorGroupOffIcon == t ) { ReleaseInteriorGroupOffIcon (  id, 1 ); }
                else if( Type.AvatarIcon        == t ) { ReleaseAvatarIcon          ( id, 1 ); }
                else if( Type.AvatarGroupIconOn == t ) { ReleaseAvatarGroupIconOn   ( id, 1 ); }
                else if( Type.AvatarGroupIconOff == t ) { ReleaseAvatarGroupIconOff (  id, 1 ); }
                else if( Type.CharaCommonAnim   == t ) { ReleaseCharaCommonAnimCtrl (); }
                else if( Type.CharaFaceAnim     == t ) { ReleaseCharaFaceAnimCtrl   (); }
                else if( Type.CharaDanceAnim    == t ) { ReleaseCharaDanceAnimCtrl  ( id, 1 ); }
                else if( Type.CharaBodyModel    == t ) { ReleaseCharaBody           ( id, 1 ); }
                else if( Type.CharaHairModel    == t ) { ReleaseCharaHair           ( id, 1 ); }
                else if( Type.CharaFaceModel    == t ) { ReleaseCharaFace           ( id, 1 ); }
                else if( Type.AvatarModel       == t ) { ReleaseAvatar              ( id, 1 ); }
                else if( Type.CutleryModel      == t ) { ReleaseCutlery             ( id, 1 ); }
                else if( Type.InteriorModel     == t ) { ReleaseInterior            ( id, 1 ); }
                else if( Type.ShopBg            == t ) { ReleaseShopBgImage         ( id, 1 ); }
                else if( Type.CharaImgSmall     == t ) { ReleaseCharaImageSmall     ( id, 1 ); }
                else if( Type.CharaStillThumbnail == t ) { ReleaseCharaStillThumbnail ( id, 1 ); }
                else if( Type.CardImgSmall      == t ) { ReleaseCardImageSmall      ( id, 1 ); }
                else if( Type.CardImgSmallAfter == t ) { ReleaseCardImageSmallAfter ( id, 1 ); }
                else if( Type.CardImgLarge      == t ) { ReleaseCardImageLarge      ( id, 1 ); }
                else if( Type.CardImgLargeAfter == t ) { ReleaseCardImageLargeAfter ( id, 1 ); }
                else if( Type.CardIcon          == t ) { ReleaseCardIcon            ( id, 1 ); }
                else if( Type.CardIconAfter     == t ) { ReleaseCardIconAfter       ( id, 1 ); }
                else if( Type.CardCutin         == t ) { ReleaseCardCutin           ( id, 1 ); }
                else if( Type.CardCutinAfter      == t ) { ReleaseCardCutinAfter    ( id, 1 ); }
                else if( Type.ItemIcon          == t ) { ReleaseItemIcon            ( id, 1 ); }
                else if( Type.ShopItemIcon      == t ) { ReleaseShopItemIcon        ( id, 1 ); }
                else if( Type.KitchenIcon       == t ) { ReleaseKitchenIcon         ( id, 1 ); }
                else if( Type.StorageGroupIcon  == t ) { ReleaseStorageGroupIcon    ( id, 1 ); }
                else if( Type.FriendTabIcon     == t ) { ReleaseFriendTabIcon       ( id, 1 ); }
                else if( Type.MissionIcon       == t ) { ReleaseMissionIcon         ( id, 1 ); }
                else if( Type.CommonIcon        == t ) { ReleaseCommonIcon          ( id, 1 ); }
                else if( Type.GachaBg           == t ) { ReleaseGachaBg             ( id, 1 ); }
                else if( Type.GachaChara1       == t ) { ReleaseGachaChara1         ( id, 1 ); }
                else if( Type.GachaChara2       == t ) { ReleaseGachaChara2         ( id, 1 ); }
                else if( Type.GachaChara3       == t ) { ReleaseGachaChara3         ( id, 1 ); }
                else if( Type.GachaEffect       == t ) { ReleaseGachaEffect         ( id, 1 ); }
                else if( Type.GachaLogo         == t ) { ReleaseGachaLogo           ( id, 1 ); }
                else if( Type.GachaSR           == t ) { ReleaseGachaSR             ( id, 1 ); }
                else if( Type.GachaText         == t ) { ReleaseGachaText           ( id, 1 ); }
                else if( Type.ClientWaitIcon    == t ) { ReleaseClientWaitIcon      ( id, 1 ); }
                else if( Type.LoginBonusEvent   == t ) { ReleaseLoginBonusEvent     ( id, 1 ); }
                else if( Type.EventTop          == t ) { ReleaseEventTop            ( id, 1 ); }
                else if( Type.EventIcon         == t ) { ReleaseEventIcon           ( id, 1 ); }
                else if( Type.EventStory        == t ) { ReleaseEventStory          ( id, 1 ); }
                else if( Type.EventBanner       == t ) { ReleaseEventBanner         ( id, 1 ); }
                else if( Type.EventDrop         == t ) { ReleaseEventDrop           ( id, 1 ); }
                else if( Type.EventStoryIcon    == t ) { ReleaseEventStoryIcon      ( id, 1 ); }
                else if( Type.LoadingImage      == t ) { ReleaseLoadingImage        ( id, 1 ); }
            }
            // Emptying the caller's list after the loop means a second call with the same list
            // releases nothing, rather than releasing the same uses twice.
            list.Clear();
        }

        /// <summary>
        /// 全解放（開発用）
        /// </summary>
        public void AllRelease()
        {
            // Ignores user counts: every entry in the tables listed here is destroyed and the
            // table emptied. A caller still holding one of these assets now holds a destroyed
            // object, and its later Release finds no entry and does nothing.
            ReleaseAllAssetTexture( foodIcon_ );
            ReleaseAllAssetTexture( foodBeforeIcon_ );
            // This table holds Sprites, so it takes the sprite helper instead of the texture one.
            ReleaseAllAssetSprite ( foodAfterIcon_ );
            ReleaseAllAssetTexture( foodGroupOnIcon_ );
            ReleaseAllAssetTexture( foodGroupOffIcon_ );

            ReleaseAllAssetTexture( interiorIcon_ );
            ReleaseAllAssetTexture( interiorGroupIcon_ );
            ReleaseAllAssetTexture( interiorGroupOnIcon_ );
            ReleaseAllAssetTexture( interiorGroupOffIcon_ );

            ReleaseAllAssetTexture( avatarIcon_ );
            ReleaseAllAssetTexture( avatarGroupIconOn_ );
            ReleaseAllAssetTexture( avatarGroupIconOff_ );
            
            // The shared controllers are unloaded entirely, then every loaded dance controller;
            // pending dance entries have nothing to release and are only cleared.
            ReleaseCharaCommonAnimCtrl();
            ReleaseCharaFaceAnimCtrl();
            ReleaseAllCharaDanceAnimCtrl();
            // The model tables unload each entry's AssetData before the table is cleared, so the
            // next load for any id opens its bundle again.
            ReleaseAllAssetData( charaBodyModel_ );
            ReleaseAllAssetData( charaHairModel_ );
            ReleaseAllAssetData( charaFaceModel_ );
            ReleaseAllAssetData( avatarModel_ );

            ReleaseAllAssetData( cutleryModel_ );
            ReleaseAllAssetData( interiorModel_ );

            // The shop backgrounds are Sprites as well and are destroyed through the sprite
            // helper.
            ReleaseAllAssetSprite ( shopBgImage_ );

            ReleaseAllAssetTexture( charaImgSmall_ );
            ReleaseAllAssetTexture( cardImgSmall_ );
            ReleaseAllAssetTexture( cardImgSmallAfter_ );
            ReleaseAllAssetTexture( cardImgLarge_ );
            ReleaseAllAssetTexture( cardImgLargeAfter_ );

            ReleaseAllAssetTexture( cardIcon_ );
            ReleaseAllAssetTexture( cardIconAfter_ );
            ReleaseAllAssetTexture( cardCutin_ );
            ReleaseAllAssetTexture( cardCutinAfter_ );

            ReleaseAllAssetTexture( itemIcon_ );
            ReleaseAllAssetTexture( shopItemIcon_ );
            ReleaseAllAssetTexture( kitchenIcon_ );

            ReleaseAllAssetTexture( storageGroupIcon_ );

            ReleaseAllAssetTexture( friendTabIcon_ );
            ReleaseAllAssetTexture( commonIcon_ );
            ReleaseAllAssetTexture( missionIcon_ );

            ReleaseAllAssetTexture( gachaBg_ );
            ReleaseAllAssetTexture( gachaChara1_ );
            ReleaseAllAssetTexture( gachaChara2_ );
            ReleaseAllAssetTexture( gachaChara3_ );
            ReleaseAllAssetTexture( gachaEffect_ );
            ReleaseAllAssetTexture( gachaLogo_ );
            ReleaseAllAssetTexture( gachaSR_ );
            ReleaseAllAssetTexture( gachaText_ );

            ReleaseAllAssetTexture( clientWaitIcon_ );

            ReleaseAllAssetTexture( loginBonusEvent_ );
            ReleaseAllAssetTexture( eventTop_ );
            ReleaseAllAssetTexture( eventIcon_ );
            ReleaseAllAssetTexture( eventStory_ );
            ReleaseAllAssetTexture( eventBanner_ );
            ReleaseAllAssetTexture( eventDrop_ );
            ReleaseAllAssetTexture( eventStoryIcon_ );

            ReleaseAllAssetTexture( loadingImage_ );

            // Also forgets every story material request, so IsRequestedMaterial reports false for
            // all ids afterwards.
            requestedMaterials_.Clear();
        }

        /// <summary>
        /// 素材がリクエストされているかどうか
        /// </summary>
        /// <param name="type">取得対象の素材タイプ</param>
        /// <param name="material_id">識別ID</param>
        /// <param name="request">同時にリクエストを出しておく</param>
        /// <returns>true:リクエスト済み</returns>
        public bool IsRequestedMaterial( StoryMaterial type, string material_id, bool request = true )
        {
            // Returns true only when the id is already in the list for this category. Otherwise
            // the id is recorded by default, so for a new id the first call returns false and
            // every later call returns true until a reset. Passing request = false turns it into a
            // check that records nothing.
            if( true == requestedMaterials_.ContainsKey( type ) &&
                true == requestedMaterials_[type].Contains( material_id ) )
            {
                return true;
            }
            if( true == request )
            {
                RequestedMaterial( type, material_id );
            }
            return false;
        }

        /// <summary>
        /// リクエスト素材を登録
        /// </summary>
        /// <param name="type">取得対象の素材タイプ</param>
        /// <param name="material_id">識別ID</param>
        public void RequestedMaterial( StoryMaterial type, string material_id )
        {
            // Appends material_id to the category's list, creating the list on first use. A
            // duplicate id returns early, so each list holds each id at most once: recording "a"
            // twice under CharaImage leaves the list as [a].
            if( true == requestedMaterials_.ContainsKey( type ) )
            {
                if( true == requestedMaterials_[type].Contains( material_id ) )
                {
                    return;
                }
            }
            else
            {
                requestedMaterials_[type] = new List<string>();
            }
            requestedMaterials_[type].Add( material_id );
        }

        /// <summary>
        /// ストーリーリクエストのリセット
        /// </summary>
        public void StoryRequestReset()
        {
            // Drops every category at once; this changes only the request records and releases no
            // cached asset.
            requestedMaterials_.Clear();
        }

        /// <summary>
        /// アセットの素材を一気に解放
        /// </summary>
        /// <param name="dict">テーブル</param>
        void ReleaseAllAssetSprite( Dictionary<int, CountData<Sprite>> dict )
        {
            // Destroys every sprite in the table whatever its count. The table is cleared only
            // after the loop because a Dictionary cannot be changed while it is being enumerated.
            foreach( var i in dict )
            {
                Util.DestroySprite( i.Value.data );
            }
            dict.Clear();
        }

        /// <summary>
        /// アセットの素材を一気に解放
        /// </summary>
        /// <param name="dict">テーブル</param>
        void ReleaseAllAssetTexture( Dictionary<int, CountData<Texture2D>> dict )
        {
            // Works like the sprite version but destroys each texture through Util.DestroyAny.
            foreach(  var i in dict )
            {
                Util.DestroyAny( i.Value.data );
            }
            dict.Clear();
        }

        /// <summary>
        /// アセットの素材を一気に解放
        /// </summary>
        /// <param name="dict">テーブル</param>
        void ReleaseAllAssetData( Dictionary<int, CountData<AssetData<GameObject>>> dict )
        {
            // Calls Release on each entry's AssetData, which holds both the bundle and the model,
            // then empties the table.
            foreach( var i in dict )
            {
                i.Value.data.Release();
            }
            dict.Clear();
        }

        /// <summary>
        /// アセットの素材を解放
        /// </summary>
        /// <param name="dict">テーブル</param>
        /// <param name="key">アセットID</param>
        /// <param name="count">解放数</param>
        void ReleaseAssetSprite( Dictionary<int, CountData<Sprite>> dict, int key, int count )
        {
            // Subtracts count users from the entry for key. Once the count is zero or below, it
            // destroys the sprite and removes the entry, so the next GetSprite reloads from the
            // file. For example, count 2 minus 1 leaves 1, and a second release gives 0 and
            // destroys. Releasing too many also destroys (2 minus 5 is -3), and an unknown key is
            // ignored.
            if( true == dict.ContainsKey( key ) )
            {
                var v = dict[key];
                // CountData is a reference type (LoadModel stores null entries in a CountData
                // table), so subtracting through v updates the stored entry.
                v.count -= count;
                if( v.count <= 0 )
                {
                    Util.DestroySprite( v.data );
                    dict.Remove( key );
                }
            }
        }

        /// <summary>
        /// アセットの素材を解放
        /// </summary>
        /// <param name="dict">テーブル</param>
        /// <param name="key">アセットID</param>
        /// <param name="count">解放数</param>
        void ReleaseAssetTexture( Dictionary<int, CountData<Texture2D>> dict, int key, int count )
        {
            // Follows the same counting rule as ReleaseAssetSprite but destroys through
            // Util.DestroyAny. A key missing from the table, such as one whose load failed, does
            // nothing.
            if( true == dict.ContainsKey( key ) )
            {
                var v = dict[key];
                v.count -= count;
                if( v.count <= 0 )
                {
                    Util.DestroyAny( v.data );
                    dict.Remove( key );
                }
            }
        }

        /// <summary>
        /// アセットの素材を解放
        /// </summary>
        /// <param name="dict">テーブル</param>
        /// <param name="key">アセットID</param>
        /// <param name="count">解放数</param>
        void ReleaseAssetData( Dictionary<int, CountData<AssetData<GameObject>>> dict, int key, int count )
        {
            // Same rule for bundle-backed models. An entry whose load is still pending is null
            // here and is left as is.
            if( true == dict.ContainsKey( key ) && null != dict[key] )
            {
                // Loaded models start at count 0, so a model that was loaded but never fetched
                // through GetModel is unloaded by a single release (0 minus 1 is -1).
                var v = dict[key];
                v.count -= count;
                if( v.count <= 0 )
                {
                    // The entry is removed after the AssetData is released, so the next LoadModel
                    // for this id finds no key and loads the bundle again.
                    v.data.Release();
                    dict.Remove( key );
                }
            }
        }

        // 画像取得
        public Sprite GetSprite( Dictionary<int, CountData<Sprite>> dict, int id, string filename )
        {
            // A hit returns the cached sprite and adds one user, so each call must be matched by
            // one release of count 1.
            if( true == dict.ContainsKey( id ) )
            {
                var data    = dict[id];
                data.count += 1;
                return data.data;
            } 
            else
            {
                // On a miss the sprite is created from filename with bilinear filtering and cached
                // at count 1, which covers this caller. A null result is not cached, so the next
                // call for the same id tries the file again.
                Sprite spr = Util.CreateSpriteCache( filename, FilterMode.Bilinear );
                if( null != spr )
                {
                    dict[id] = new CountData<Sprite>( spr, 1 );
                }
                return spr;
            }
        }

        /// <summary>
        /// 画像取得
        /// </summary>
        /// <param name="dict">格納するテーブル</param>
        /// <param name="id">識別ID</param>
        /// <param name="filename">取得先ファイル名</param>
        /// <returns>取得した画像(取得失敗はnull)</returns>
        public Texture2D GetTexture2D( Dictionary<int, CountData<Texture2D>> dict, int id, string filename )
        {
            // Works like GetSprite for textures: a hit adds one user and returns the cached
            // texture without touching the file.
            if( true == dict.ContainsKey( id ) )
            {
                var data    = dict[id];
                data.count += 1;
                return data.data;
            } 
            else
            {
                // A failed load returns null and leaves no entry behind, so releasing this id
                // afterwards does nothing.
                Texture2D tex = Util.CreateTexture2DCache( filename, FilterMode.Bilinear );
                if( null != tex )
                {
                    dict[id] = new CountData<Texture2D>( tex, 1 );
                }
                return tex;
            }
        }

        /// <summary>
        /// Coroutine that loads one model from an asset bundle into dict under id. A null value
        /// under id marks the load as in progress, so a later call for the same id sees the key and
        /// waits. On success the entry holds the bundle and model at count 0, and callers take
        /// users through GetModel. On any failure the key is removed so that a later call can
        /// retry.
        /// </summary>
        public IEnumerator LoadModel( Dictionary<int, CountData<AssetData<GameObject>>> dict, int id, string fileName, string contentName  )
        {
            // 読み込み処理中
            if( true == dict.ContainsKey( id ) )
            {
                // Waits one frame per pass until the first load either stores its result (a
                // non-null entry) or gives up (the key is removed). If the id is already loaded,
                // the entry is non-null and the loop exits at once.
                while( true )
                {
                    // 読み込み成功か失敗するまで待つ
                    if( false == dict.ContainsKey( id ) ) {
                        break;
                    }
                    if( null != dict[id] ) {
                        break;
                    }
                    yield return null;
                }
                // A waiting caller never loads anything itself; afterwards GetModel returns the
                // model, or null if the first load failed.
                yield break;
            }
            // The marker is stored before the first yield, so any other LoadModel call for this id
            // that starts while the bundle is opening finds the key and waits instead of loading a
            // second copy.
            dict[id] = null;

            AssetBundleCreateRequest    ab  = AssetBundle.LoadFromFileAsync( fileName );
            yield return ab;
            // A bundle that cannot be opened leaves assetBundle null; removing the marker ends any
            // waiting callers and allows a retry.
            if( null == ab.assetBundle ) {
                dict.Remove( id );
                yield break;
            }

            // contentName names the asset inside the bundle and is separate from the file path in
            // fileName.
            AssetBundleRequest          req = ab.assetBundle.LoadAssetAsync( contentName );
            yield return req;

            // リクエストが正しく処理されたか確認
            GameObject obj = req.asset as GameObject;
            // The asset is cast with as, so a missing asset or one of another type becomes null
            // and counts as failure.
            if( null != obj )
            {
                // Count 0 means loading takes no user; each GetModel call adds one.
                dict[id] = new CountData<AssetData<GameObject>>( new AssetData<GameObject>( ab.assetBundle, obj ), 0 );
            }
            // テーブルの削除の整理を入れる
            else
            {
                // Removing the marker on failure stops the waiting loops and makes GetModel return
                // null for this id.
                dict.Remove( id );
            }
        }

        /// <summary>
        /// For a loaded entry, adds one user and returns the model prefab. Returns null without
        /// counting when the id was never loaded, was already released, or is still pending.
        /// </summary>
        public GameObject GetModel( Dictionary<int, CountData<AssetData<GameObject>>> dict, int id )
        {
            // 存在しない
            if( false == dict.ContainsKey( id ) ) {
                return null;
            }
            var cnt = dict[id];
            // A null entry is the pending marker set by LoadModel.
            if( null == cnt ) {
                return null;
            }
            cnt.count++;
            // data.data reaches through CountData and then AssetData to the GameObject itself.
            return cnt.data.data;
        }

        /// <summary>
        /// Loads the prefab from Resources on the first call and keeps it; if that load returns
        /// null, the field stays null and the next call tries again.
        /// </summary>
        public GameObject GetCharaShadowBase() {
            if( null == charaShadowBase_ ) {
                charaShadowBase_ = Resources.Load<GameObject>( FileName.CharaShadowGameObject() );
            }
            return charaShadowBase_;
        }
        /// <summary>
        /// Uses the same lazy, uncounted load as GetCharaShadowBase.
        /// </summary>
        public GameObject GetSelectTileBase() {
            if( null == selectTileBase_ ) {
                selectTileBase_ = Resources.Load<GameObject>( FileName.SelectTileGameObject() );
            }
            return selectTileBase_;
        }
        /// <summary>
        /// Uses the same lazy, uncounted load as the two getters above.
        /// </summary>
        public GameObject GetTileBase() {
            if( null == tileBase_ ) {
                tileBase_ = Resources.Load<GameObject>( FileName.TileGameObject() );
            }
            return tileBase_;
        }

        /// <summary>
        /// 料理のアイコンの取得
        /// </summary>
        /// <param name="food_id">料理ID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetFoodIcon( int food_id )
        {
            // Each call adds one user to the entry for food_id, so every call needs one matching
            // ReleaseFoodIcon.
            return GetTexture2D( foodIcon_, food_id, FileName.FoodIcon( food_id ) );
        }

        /// <summary>
        /// Subtracts count users; when the total reaches zero the texture is destroyed and the next
        /// GetFoodIcon reloads it.
        /// </summary>
        public void ReleaseFoodIcon( int food_id, int count = 1 ) {
            ReleaseAssetTexture( foodIcon_, food_id, count );
        }

        /// <summary>
        /// 料理の前アイコンの取得
        /// </summary>
        /// <param name="food_material_id">料理素材ID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetFoodBeforeIcon( int food_material_id )
        {
            // Keyed by food_material_id in its own table, so it is counted apart from the food
            // icon with the same number.
            return GetTexture2D( foodBeforeIcon_, food_material_id, FileName.FoodBeforeIcon( food_material_id ) );
        }

        /// <summary>
        /// Gives back uses taken by GetFoodBeforeIcon; an id never fetched does nothing.
        /// </summary>
        public void ReleaseFoodBeforeIcon( int food_material_id, int count = 1 ) {
            ReleaseAssetTexture( foodBeforeIcon_, food_material_id, count );
        }

        /// <summary>
        /// 料理の後アイコンの取得
        /// </summary>
        /// <param name="food_material_id">料理素材ID</param>
        /// <returns>nullで取得失敗</returns>
        public Sprite GetFoodAfterIcon( int food_material_id )
        {
            // Returns a Sprite through the sprite cache; the same count-per-call rule applies.
            return GetSprite( foodAfterIcon_, food_material_id, FileName.FoodAfterIcon( food_material_id ) );
        }

        /// <summary>
        /// Destroys the sprite through Util.DestroySprite once its users drop to zero.
        /// </summary>
        public void ReleaseFoodAfterIcon( int food_material_id, int count = 1 ) {
            ReleaseAssetSprite( foodAfterIcon_, food_material_id, count );
        }

        /// <summary>
        /// 料理のグループの選択時アイコンの取得
        /// </summary>
        /// <param name="group_group_id">料理のグループＩＤ</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetFoodGroupOnIcon( int group_group_id )
        {
            // The parameter is named differently from the release method's group_id, but both key
            // the same table.
            return GetTexture2D( foodGroupOnIcon_, group_group_id, FileName.FoodGroupOnIcon( group_group_id ) );
        }

        /// <summary>
        /// Balances GetFoodGroupOnIcon one call per count.
        /// </summary>
        public void ReleaseFoodGroupOnIcon( int group_id, int count = 1 ) {
            ReleaseAssetTexture( foodGroupOnIcon_, group_id, count );
        }

        /// <summary>
        /// 料理のグループの非選択時アイコンの取得
        /// </summary>
        /// <param name="group_group_id">料理のグループＩＤ</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetFoodGroupOffIcon( int group_group_id )
        {
            // This table is separate from the selected variant, so switching a group between
            // states takes one user here and releases one there.
            return GetTexture2D( foodGroupOffIcon_, group_group_id, FileName.FoodGroupOffIcon( group_group_id ) );
        }

        /// <summary>
        /// Balances GetFoodGroupOffIcon one call per count.
        /// </summary>
        public void ReleaseFoodGroupOffIcon( int group_id, int count = 1 ) {
            ReleaseAssetTexture( foodGroupOffIcon_, group_id, count );
        }

        /// <summary>
        /// インテリアのアイコンの取得
        /// </summary>
        /// <param name="interior_id">インテリアID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetInteriorIcon( int interior_id )
        {
            // Adds one user per call in the interior icon table; pair with ReleaseInteriorIcon.
            return GetTexture2D( interiorIcon_, interior_id, FileName.InteriorIcon( interior_id ) );
        }
        public void ReleaseInteriorIcon( int interior_id, int count = 1 ) {
            ReleaseAssetTexture( interiorIcon_, interior_id, count );
        }

        /// <summary>
        /// インテリアのグループのアイコンの取得
        /// </summary>
        /// <param name="group_id">インテリアグループID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetInteriorGroupIcon( int group_id )
        {
            // Counts only the plain group icon; the on and off variants below have their own
            // entries.
            return GetTexture2D( interiorGroupIcon_, group_id, FileName.InteriorGroupIcon( group_id ) );
        }
        public void ReleaseInteriorGroupIcon( int group_id, int count = 1 ) {
            ReleaseAssetTexture( interiorGroupIcon_, group_id, count );
        }

        /// <summary>
        /// インテリアのグループの選択時アイコンの取得
        /// </summary>
        /// <param name="group_id">インテリアグループID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetInteriorGroupOnIcon( int group_id )
        {
            // Adds one user per call for the selected variant.
            return GetTexture2D( interiorGroupOnIcon_, group_id, FileName.InteriorGroupOnIcon( group_id ) );
        }
        public void ReleaseInteriorGroupOnIcon( int group_id, int count = 1 ) {
            ReleaseAssetTexture( interiorGroupOnIcon_, group_id, count );
        }

        /// <summary>
        /// インテリアのグループの非選択時アイコンの取得
        /// </summary>
        /// <param name="group_id">インテリアグループID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetInteriorGroupOffIcon( int group_id )
        {
            // Adds one user per call for the unselected variant.
            return GetTexture2D( interiorGroupOffIcon_, group_id, FileName.InteriorGroupOffIcon( group_id ) );
        }
        public void ReleaseInteriorGroupOffIcon( int group_id, int count = 1 ) {
            ReleaseAssetTexture( interiorGroupOffIcon_, group_id, count );
        }

        /// <summary>
        /// アバターアイコンの取得
        /// </summary>
        /// <param name="avatar_id">アバターID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetAvatarIcon( int avatar_id )
        {
            // Adds one user per call; the avatar model loaded through LoadAvatar is unaffected.
            return GetTexture2D( avatarIcon_, avatar_id, FileName.AvatarIcon( avatar_id ) );
        }
        public void ReleaseAvatarIcon( int avatar_id, int count = 1 ) {
            ReleaseAssetTexture( avatarIcon_, avatar_id, count );
        }

        /// <summary>
        /// アバターグループ選択時アイコンの取得
        /// </summary>
        /// <param name="group_id">アバターグループID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetAvatarGroupIconOn( int group_id )
        {
            // Adds one user per call to the selected avatar group icon.
            return GetTexture2D( avatarGroupIconOn_, group_id, FileName.AvatarGroupIconOn( group_id ) );
        }
        public void ReleaseAvatarGroupIconOn( int group_id, int count = 1 ) {
            ReleaseAssetTexture( avatarGroupIconOn_, group_id, count );
        }

        /// <summary>
        /// アバターグループ非選択時アイコンの取得
        /// </summary>
        /// <param name="group_id">アバターグループID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetAvatarGroupIconOff( int group_id )
        {
            // Adds one user per call to the unselected avatar group icon.
            return GetTexture2D( avatarGroupIconOff_, group_id, FileName.AvatarGroupIconOff( group_id ) );
        }
        public void ReleaseAvatarGroupIconOff( int group_id, int count = 1 ) {
            ReleaseAssetTexture( avatarGroupIconOff_, group_id, count );
        }

        /// <summary>
        /// アイテムアイコンの取得
        /// </summary>
        /// <param name="item_id">アイテムID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetItemIcon( int item_id )
        {
            // Adds one user per call; pair with ReleaseItemIcon.
            return GetTexture2D( itemIcon_, item_id, FileName.ItemIcon( item_id ) );
        }

        public void ReleaseItemIcon( int item_id, int count = 1 ) {
            ReleaseAssetTexture( itemIcon_, item_id, count );
        }

        /// <summary>
        /// ショップ商品アイコンの取得
        /// </summary>
        /// <param name="shop_item_id">ショップ商品ID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetShopItemIcon( int shop_item_id )
        {
            // Uses a table separate from item icons, so the same number used as an item id and as
            // a shop item id loads two textures.
            return GetTexture2D( shopItemIcon_, shop_item_id, FileName.ShopItemIcon( shop_item_id ) );
        }

        public void ReleaseShopItemIcon( int shop_item_id, int count = 1 ) { 
            ReleaseAssetTexture( shopItemIcon_, shop_item_id, count );
        }

        /// <summary>
        /// お手伝いアイコンの取得
        /// </summary>
        /// <param name="kitchen_id">お手伝いID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetKitchenIcon( int kitchen_id )
        {
            // Adds one user per call to the kitchen icon table.
            return GetTexture2D( kitchenIcon_, kitchen_id, FileName.KitchenIcon( kitchen_id ) );
        }

        public void ReleaseKitchenIcon( int kitchen_id, int count = 1 ) {
            ReleaseAssetTexture( kitchenIcon_, kitchen_id, count );
        }

        /// <summary>
        /// 倉庫グループアイコンの取得
        /// </summary>
        /// <param name="storage_group_id">倉庫グループID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetStorageGroupIcon( int storage_group_id )
        {
            // Adds one user per call; the file name comes from FileName.storageGroupIcon.
            return GetTexture2D( storageGroupIcon_, storage_group_id, FileName.storageGroupIcon( storage_group_id ) );
        }

        public void ReleaseStorageGroupIcon( int storage_group_id, int count = 1 ) {
            ReleaseAssetTexture( storageGroupIcon_, storage_group_id, count );
        }

        /// <summary>
        /// フレンドタグアイコンの取得
        /// </summary>
        /// <param name="friend_tab_id">フレンドタグID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetFriendTabIcon( int friend_tab_id )
        {
            // Adds one user per call; the file name comes from FileName.friendTabIcon.
            return GetTexture2D( friendTabIcon_, friend_tab_id, FileName.friendTabIcon( friend_tab_id ) );
        }

        public void ReleaseFriendTabIcon( int friend_tab_id, int count = 1 ) {
            ReleaseAssetTexture( friendTabIcon_, friend_tab_id, count );
        }

        /// <summary>
        /// ミッションアイコンの取得
        /// </summary>
        /// <param name="mission_icon_id">ミッションアイコンID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetMissionIcon( int mission_icon_id )
        {
            // Adds one user per call to the mission icon table.
            return GetTexture2D( missionIcon_, mission_icon_id, FileName.MissionIcon( mission_icon_id ) );
        }

        public void ReleaseMissionIcon( int mission_icon_id, int count = 1 ) {
            ReleaseAssetTexture( missionIcon_, mission_icon_id, count );
        }

        /// <summary>
        /// 共通アイコンの取得
        /// </summary>
        /// <param name="icon_id">共通アイコンID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetCommonIcon( int icon_id )
        {
            // Adds one user per call to the common icon table.
            return GetTexture2D( commonIcon_, icon_id, FileName.CommonIcon( icon_id ) );
        }

        public void ReleaseCommonIcon( int icon_id, int count = 1 ) {
            ReleaseAssetTexture( commonIcon_, icon_id, count );
        }

        /// <summary>
        /// ガチャ背景の取得
        /// </summary>
        /// <param name="gacha_id">ガチャID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetGachaBg( int gacha_id )
        {
            // Adds one user per call; each gacha id holds its own background entry.
            return GetTexture2D( gachaBg_, gacha_id, FileName.GachaBg( gacha_id ) );
        }

        public void ReleaseGachaBg( int gacha_id, int count = 1 ) {
            ReleaseAssetTexture( gachaBg_, gacha_id, count );
        }

        /// <summary>
        /// ガチャキャラの取得
        /// </summary>
        /// <param name="gacha_id">ガチャID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetGachaChara1( int gacha_id )
        {
            // The three gacha character getters use separate tables, so fetching 1, 2 and 3 for
            // one gacha takes one user in each.
            return GetTexture2D( gachaChara1_, gacha_id, FileName.GachaChara1( gacha_id ) );
        }

        public void ReleaseGachaChara1( int gacha_id, int count = 1 ) {
            ReleaseAssetTexture( gachaChara1_, gacha_id, count );
        }

        /// <summary>
        /// ガチャキャラの取得
        /// </summary>
        /// <param name="gacha_id">ガチャID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetGachaChara2( int gacha_id )
        {
            return GetTexture2D( gachaChara2_, gacha_id, FileName.GachaChara2( gacha_id ) );
        }

        public void ReleaseGachaChara2( int gacha_id, int count = 1 ) {
            ReleaseAssetTexture( gachaChara2_, gacha_id, count );
        }

        /// <summary>
        /// ガチャキャラの取得
        /// </summary>
        /// <param name="gacha_id">ガチャID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetGachaChara3( int gacha_id )
        {
            return GetTexture2D( gachaChara3_, gacha_id, FileName.GachaChara3( gacha_id ) );
        }

        public void ReleaseGachaChara3( int gacha_id, int count = 1 ) {
            ReleaseAssetTexture( gachaChara3_, gacha_id, count );
        }

        /// <summary>
        /// ガチャエフェクトの取得
        /// </summary>
        /// <param name="gacha_id">ガチャID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetGachaEffect( int gacha_id )
        {
            return GetTexture2D( gachaEffect_, gacha_id, FileName.GachaEffect( gacha_id ) );
        }

        public void ReleaseGachaEffect( int gacha_id, int count = 1 ) {
            ReleaseAssetTexture( gachaEffect_, gacha_id, count );
        }

        /// <summary>
        /// ガチャロゴの取得
        /// </summary>
        /// <param name="gacha_id">ガチャID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetGachaLogo( int gacha_id )
        {
            return GetTexture2D( gachaLogo_, gacha_id, FileName.GachaLogo( gacha_id ) );
        }

        public void ReleaseGachaLogo( int gacha_id, int count = 1 ) {
            ReleaseAssetTexture( gachaLogo_, gacha_id, count );
        }

        /// <summary>
        /// ガチャのSRの取得
        /// </summary>
        /// <param name="gacha_id">ガチャID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetGachaSR( int gacha_id )
        {
            return GetTexture2D( gachaSR_, gacha_id, FileName.GachaSR( gacha_id ) );
        }

        public void ReleaseGachaSR( int gacha_id, int count = 1 ) {
            ReleaseAssetTexture( gachaSR_, gacha_id, count );
        }

        /// <summary>
        /// ガチャテキストの取得
        /// </summary>
        /// <param name="card_id">ガチャID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetGachaText( int card_id )
        {
            // Keyed by the card_id it is given; pair with ReleaseGachaText.
            return GetTexture2D( gachaText_, card_id, FileName.GachaText( card_id ) );
        }

        public void ReleaseGachaText( int card_id, int count = 1 ) {
            ReleaseAssetTexture( gachaText_, card_id, count );
        }

        /// <summary>
        /// 待ち状態アイコンの取得
        /// </summary>
        /// <param name="client_id">待ち状態ID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetClientWaitIcon( int client_id )
        {
            // Adds one user per call to the client wait icon table.
            return GetTexture2D( clientWaitIcon_, client_id, FileName.ClientWaitIcon( client_id ) );
        }

        public void ReleaseClientWaitIcon( int client_id, int count = 1 ) {
            ReleaseAssetTexture( clientWaitIcon_, client_id, count );
        }

        /// <summary>
        /// ログインボーナスイベントの取得
        /// </summary>
        /// <param name="image_id">イベントイメージID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetLoginBonusEvent( int image_id )
        {
            // Adds one user per call to the login bonus table.
            return GetTexture2D( loginBonusEvent_, image_id, FileName.LoginBonusEvent( image_id ) );
        }
 
        public void ReleaseLoginBonusEvent( int image_id, int count = 1 ) {
           ReleaseAssetTexture( loginBonusEvent_, image_id, count );
        }

        /// <summary>
        /// イベントトップの取得
        /// </summary>
        /// <param name="event_id">イベントID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetEventTop( int event_id )
        {
            // Adds one user per call to the event top table.
            return GetTexture2D( eventTop_, event_id, FileName.EventTop( event_id ) );
        }

        public void ReleaseEventTop( int event_id, int count = 1 ) {
            ReleaseAssetTexture( eventTop_, event_id, count );
        }
        /// <summary>
        /// イベントアイコンの取得
        /// </summary>
        /// <param name="event_id">イベントID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetEvenIcon( int event_id )
        {
            // Pairs with ReleaseEventIcon; both use the event icon table.
            return GetTexture2D( eventIcon_, event_id, FileName.EventIcon( event_id ) );
        }

        public void ReleaseEventIcon( int event_id, int count = 1 ) {
            ReleaseAssetTexture( eventIcon_, event_id, count );
        }

        /// <summary>
        /// イベントストーリーの取得
        /// </summary>
        /// <param name="event_id">イベントID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetEventStory( int event_id )
        {
            // Loads its file through FileName.EventStoryImage but keeps it in eventStory_.
            return GetTexture2D( eventStory_, event_id, FileName.EventStoryImage( event_id ) );
        }

        public void ReleaseEventStory( int event_id, int count = 1 ) {
            ReleaseAssetTexture( eventStory_, event_id, count );
        }

        /// <summary>
        /// イベントバナーの取得
        /// </summary>
        /// <param name="event_id">イベントID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetEventBanner( int event_id )
        {
            // Adds one user per call to the event banner table.
            return GetTexture2D( eventBanner_, event_id, FileName.EventBanner( event_id ) );
        }

        public void ReleaseEventBanner( int event_id, int count = 1 ) {
            ReleaseAssetTexture( eventBanner_, event_id, count );
        }

        /// <summary>
        /// 開催中ドロップ画面の取得
        /// </summary>
        /// <param name="event_id">イベントID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetEventDrop( int event_id )
        {
            // Adds one user per call to the event drop table.
            return GetTexture2D( eventDrop_, event_id, FileName.EventDrop( event_id ) );
        }

        public void ReleaseEventDrop( int event_id, int count = 1 ) {
            ReleaseAssetTexture( eventDrop_, event_id, count );
        }

        /// <summary>
        /// イベントストーリーアイコンの取得
        /// </summary>
        /// <param name="event_story_id">イベントストーリーID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetEventStoryIcon( int event_story_id )
        {
            // Keyed by event story id in a table separate from eventStory_.
            return GetTexture2D( eventStoryIcon_, event_story_id, FileName.EventStoryIcon( event_story_id ) );
        }

        public void ReleaseEventStoryIcon( int event_story_id, int count = 1 ) {
            ReleaseAssetTexture( eventStoryIcon_, event_story_id, count );
        }

        /// <summary>
        /// ロード中画像の取得
        /// </summary>
        /// <param name="image_id">ロード中画像ID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetLoadingImage( int image_id )
        {
            // Adds one user per call to the loading image table.
            return GetTexture2D( loadingImage_, image_id, FileName.LoadingImage( image_id ) );
        }

        public void ReleaseLoadingImage( int image_id, int count = 1 ) {
            ReleaseAssetTexture( loadingImage_, image_id, count );
        }

        /// <summary>
        /// キャラ共通アニメーションファイルのロード処理
        /// </summary>
        /// <returns>コルーチンのパラメータ</returns>
        public IEnumerator	LoadCharaCommonAnimCtrl() {
            // Returns at once if the controller is already held. Otherwise it loads the bundle and
            // then the controller inside it, and each asynchronous step takes at least one frame.
            if( null != charaCommonAnim_ )
                yield break;

            AssetBundleCreateRequest ab = AssetBundle.LoadFromFileAsync(
                    FileName.CharaCommonAnimAssetCache() );
            yield return ab;

            // リクエストが正しく処理されたか確認
            AssetBundleRequest	request = ab.assetBundle.LoadAssetAsync( FileName.CharaCommonAnimAssetContent() );
            yield return request;
            RuntimeAnimatorController	anim = request.asset as RuntimeAnimatorController;
            // Only a controller of the right type is stored; otherwise the field stays null and
            // GetCharaCommonAnimCtrl returns null until a later load succeeds.
            if( null != anim ) {
                charaCommonAnim_ = new AssetData<RuntimeAnimatorController>( ab.assetBundle, anim );
            }
        }

        /// <summary>
        /// キャラ共通アニメーションファイルの取得
        /// </summary>
        /// <returns>取得したアニメーションファイル(取得失敗はnull)</returns>
        public RuntimeAnimatorController	GetCharaCommonAnimCtrl()
        {
            // Reads without counting, so callers do not release once per use.
            if( null != charaCommonAnim_ )
            {
                return charaCommonAnim_.data;
            }
            return null;
        }

        /// <summary>
        /// キャラ共通アニメーションファイルの解放
        /// </summary>
        public void	ReleaseCharaCommonAnimCtrl()
        {
            // Unloads the controller for every user at once and nulls the field, which lets a
            // later LoadCharaCommonAnimCtrl load it again.
            if( null != charaCommonAnim_ )
            {
                charaCommonAnim_.Release();
                charaCommonAnim_ = null;
            }
        }

        /// <summary>
        /// キャラ顔アニメーションファイルのロード処理
        /// </summary>
        /// <returns>コルーチンのパラメータ</returns>
        public IEnumerator	LoadCharaFaceAnimCtrl()
        {
            // Returns at once if the face controller is already held; otherwise it loads the
            // bundle, then the controller.
            if( null != charaFaceAnim_ )
                yield break;

            AssetBundleCreateRequest ab = AssetBundle.LoadFromFileAsync(
                    FileName.CharaFaceAnimAssetCache() );
            yield return ab;

            // リクエストが正しく処理されたか確認
            AssetBundleRequest	request = ab.assetBundle.LoadAssetAsync( FileName.CharaFaceAnimAssetContent() );
            yield return request;
            RuntimeAnimatorController	anim = request.asset as RuntimeAnimatorController;
            // A result of the wrong type leaves the field null, so GetCharaFaceAnimCtrl keeps
            // returning null.
            if( null != anim ) {
                charaFaceAnim_ = new AssetData<RuntimeAnimatorController>( ab.assetBundle, anim );
            }
        }

        /// <summary>
        /// キャラ顔アニメーションファイルの取得
        /// </summary>
        /// <returns>取得したアニメーションファイル(取得失敗はnull)</returns>
        public RuntimeAnimatorController	GetCharaFaceAnimCtrl()
        {
            // Reads without counting, like the common controller.
            if( null != charaFaceAnim_ )
            {
                return charaFaceAnim_.data;
            }
            return null;
        }

        /// <summary>
        /// キャラ顔アニメーションファイルの解放
        /// </summary>
        public void	ReleaseCharaFaceAnimCtrl()
        {
            // Nulling the field after the release allows LoadCharaFaceAnimCtrl to load it again.
            if( null != charaFaceAnim_ )
            {
                charaFaceAnim_.Release();
                charaFaceAnim_ = null;
            }
        }

        /// <summary>
        /// キャラダンスアニメーションのロード
        /// </summary>
        /// <param name="dance_id">ダンスID</param>
        /// <returns>コルーチンパラメータ</returns>
        public IEnumerator	LoadCharaDanceAnimCtrl( int dance_id )
        {
            // A finished load is skipped here; a load still running for this id is waited for.
            if( true == charaDanceAnim_.ContainsKey( dance_id ) ) {
                // Loops while the entry exists but is still null, and stops when the first load
                // stores a controller or removes the key after failing.
                while( true == charaDanceAnim_.ContainsKey( dance_id ) && null == charaDanceAnim_[dance_id] ) {
                    yield return null;
                }
                yield break;
            }
            // The pending marker is set before the first yield, so concurrent calls for this
            // dance_id wait in the loop above.
            charaDanceAnim_[dance_id] = null;

            AssetBundleCreateRequest ab = AssetBundle.LoadFromFileAsync(
                    FileName.DanceAnimAssetCache( dance_id ) );
            yield return ab;
            // A bundle that cannot be opened removes the marker so the id can be loaded again.
            if( null == ab.assetBundle ) {
                charaDanceAnim_.Remove( dance_id );
                yield break;
            }

            // リクエストが正しく処理されたか確認
            AssetBundleRequest	request = ab.assetBundle.LoadAssetAsync( FileName.DanceAnimAssetContent( dance_id ) );
            yield return request;
            // Anything other than a RuntimeAnimatorController counts as failure, and the marker is
            // removed below.
            RuntimeAnimatorController	anim = request.asset as RuntimeAnimatorController;
            if( null != anim ) {
                // Same rule as models: the dance entry starts at count 0 and GetCharaDanceAnimCtrl
                // adds the uses. As in LoadModel, a null entry marks a pending load, so a second
                // load for the same id waits instead of loading the bundle again.
                charaDanceAnim_[dance_id] = new CountData<AssetData<RuntimeAnimatorController>>( new AssetData<RuntimeAnimatorController>( ab.assetBundle, anim ), 0 );
            }
            else {
                charaDanceAnim_.Remove( dance_id );
            }
        }

        /// <summary>
        /// キャラダンスアニメーションの取得
        /// </summary>
        /// <param name="dance_id">ダンスID</param>
        /// <returns>nullで取得失敗</returns>
        public RuntimeAnimatorController	GetCharaDanceAnimCtrl( int dance_id )
        {
            // Adds one user per call for a loaded entry and returns null without counting while
            // the entry is pending or absent. For example, a load followed by two gets leaves the
            // count at 2, and two releases unload the controller.
            if( true == charaDanceAnim_.ContainsKey( dance_id ) && null != charaDanceAnim_[dance_id] ) {
                var data    = charaDanceAnim_[dance_id];
                data.count += 1;
                return data.data.data;
            }
            return null;
        }

        /// <summary>
        /// キャラダンスアニメーションの解放
        /// </summary>
        /// <param name="dance_id">ダンスID</param>
        /// <param name="count">解放個数</param>
        public void	ReleaseCharaDanceAnimCtrl( int dance_id, int count = 1 )
        {
            // Pending (null) entries and unknown ids are ignored. Otherwise the count drops by
            // count, and at zero or below the bundle is released and the entry removed.
            if( true == charaDanceAnim_.ContainsKey( dance_id ) && null != charaDanceAnim_[dance_id] ) {
                var data    = charaDanceAnim_[dance_id];
                data.count -= count;
                if( data.count <= 0 ) {
                    data.data.Release();
                    charaDanceAnim_.Remove( dance_id );
                }
            }
        }
        /// <summary>
        /// キャラダンスアニメーションの全リリース
        /// </summary>
        public void	ReleaseAllCharaDanceAnimCtrl()
        {
            // Unloads every loaded controller whatever its count; null values are pending loads
            // with nothing to release yet, and the Clear below drops their markers too.
            foreach( var i in charaDanceAnim_ ) {
                if( null != i.Value ) {
                    i.Value.data.Release();
                }
            }
            charaDanceAnim_.Clear();
        }

        /// <summary>
        /// キャラの体のロード
        /// </summary>
        /// <param name="body_id">体ID</param>
        /// <returns>コルーチンパラメータ</returns>
        public IEnumerator LoadCharaBody( int body_id ) {
            // Runs LoadModel as a separate coroutine and waits for it to finish; afterwards
            // GetCharaBody returns the model, or null if loading failed.
            yield return StartCoroutine( LoadModel( charaBodyModel_,
                    body_id,
                    FileName.CharaBodyAssetCache( body_id ),
                    FileName.CharaBodyAssetContent( body_id ) ) );
        }

        /// <summary>
        /// キャラの体の取得
        /// </summary>
        /// <param name="body_id">体ID</param>
        /// <returns>取得したモデル(取得失敗はnull)</returns>
        public GameObject GetCharaBody( int body_id ) {
            // Adds one user per call; pair with ReleaseCharaBody.
            return GetModel( charaBodyModel_, body_id );
        }

        /// <summary>
        /// キャラの体の解放
        /// </summary>
        /// <param name="body_id">体ID</param>
        /// <param name="count">使用解除数</param>
        public void ReleaseCharaBody( int body_id, int count = 1 ) {
            // A body that was loaded but never fetched sits at count 0, so one release unloads it.
            ReleaseAssetData( charaBodyModel_, body_id, count );
        }

        /// <summary>
        /// キャラの髪ロード
        /// </summary>
        /// <param name="hair_id">髪ID</param>
        /// <returns>コルーチンパラメータ</returns>
        public IEnumerator LoadCharaHair( int hair_id ) {
            // Waits for LoadModel on the hair table, with the same marker and failure rules.
            yield return StartCoroutine( LoadModel( charaHairModel_,
                    hair_id,
                    FileName.CharaHairAssetCache( hair_id ),
                    FileName.CharaHairAssetContent( hair_id ) ) );
        }

        /// <summary>
        /// キャラの髪の取得
        /// </summary>
        /// <param name="hair_id">髪ID</param>
        /// <returns>取得したモデル(取得失敗はnull)</returns>
        public GameObject GetCharaHair( int hair_id ) {
            // Adds one user per call, or returns null while the load is pending.
            return GetModel( charaHairModel_, hair_id );
        }

        /// <summary>
        /// キャラの髪の解放
        /// </summary>
        /// <param name="hair_id">髪ID</param>
        /// <param name="count">解放数</param>
        public void ReleaseCharaHair( int hair_id, int count = 1 ) {
            // Releases through ReleaseAssetData, which ignores pending entries.
            ReleaseAssetData( charaHairModel_, hair_id, count );
        }

        /// <summary>
        /// キャラの顔のロード
        /// </summary>
        /// <param name="face_id">顔ID</param>
        /// <returns>読み込み結果</returns>
        public IEnumerator LoadCharaFace( int face_id ) {
            // Waits for LoadModel on the face model table, which is separate from the face
            // animation controller.
            yield return StartCoroutine( LoadModel( charaFaceModel_,
                    face_id,
                    FileName.CharaFaceAssetCache( face_id ),
                    FileName.CharaFaceAssetContent( face_id ) ) );
        }

        /// <summary>
        /// キャラの顔の取得
        /// </summary>
        /// <param name="face_id">顔ID</param>
        /// <returns>取得したモデル(取得失敗はnull)</returns>
        public GameObject GetCharaFace( int face_id ) {
            // Adds one user per call to the face model entry.
            return GetModel( charaFaceModel_, face_id );
        }

        /// <summary>
        /// キャラの顔の解放
        /// </summary>
        /// <param name="face_id">顔ID</param>
        /// <param name="count">解放数</param>
        public void ReleaseCharaFace( int face_id, int count = 1 ) {
            // Unloads the face bundle once the user count reaches zero.
            ReleaseAssetData( charaFaceModel_, face_id, count );
        }

        /// <summary>
        /// アバターのロード
        /// </summary>
        /// <param name="avatar_id">アバターID</param>
        /// <returns>読み込み結果</returns>
        public IEnumerator LoadAvatar( int avatar_id ) {
            // Waits for LoadModel on the avatar model table; the avatar icon table is not touched.
            yield return StartCoroutine( LoadModel( avatarModel_,
                    avatar_id,
                    FileName.AvaterAssetCache( avatar_id ),
                    FileName.AvaterAssetContent( avatar_id ) ) );
        }

        /// <summary>
        /// アバターの取得
        /// </summary>
        /// <param name="avatar_id">アバターID</param>
        /// <returns>取得したモデル(取得失敗はnull)</returns>
        public GameObject GetAvatar( int avatar_id ) {
            // Adds one user per call to the avatar model entry.
            return GetModel( avatarModel_, avatar_id );
        }

        /// <summary>
        /// アバターの解放
        /// </summary>
        /// <param name="avatar_id">アバターID</param>
        /// <param name="count">解放数</param>
        public void ReleaseAvatar( int avatar_id, int count = 1 ) {
            // Unloads the avatar bundle once the user count reaches zero.
            ReleaseAssetData( avatarModel_, avatar_id, count );
        }

        /// <summary>
        /// カトラリーのロード
        /// </summary>
        /// <param name="cutlery_id">カトラリーID</param>
        /// <returns>コルーチンパラメータ</returns>
        public IEnumerator LoadCutlery( int cutlery_id ) {
            // Waits for LoadModel on the cutlery table.
            yield return StartCoroutine( LoadModel( cutleryModel_, 
                    cutlery_id,
                    FileName.CutleryAssetCache( cutlery_id ),
                    FileName.CutleryAssetContent( cutlery_id ) ) );
        }

        /// <summary>
        /// カトラリーの取得
        /// </summary>
        /// <param name="cutlery_id">カトラリーID</param>
        /// <returns>取得したモデル(取得失敗はnull)</returns>
        public GameObject GetCutlery( int cutlery_id )
        {
            // Adds one user per call to the cutlery entry.
            return GetModel( cutleryModel_, cutlery_id );
        }

        /// <summary>
        /// カトラリーの解放
        /// </summary>
        /// <param name="cutlery_id">カトラリーID</param>
        /// <param name="count">解放数</param>
        public void ReleaseCutlery( int cutlery_id, int count = 1 ) {
            // Unloads the cutlery bundle once the user count reaches zero.
            ReleaseAssetData( cutleryModel_, cutlery_id, count );
        }

        /// <summary>
        /// 調理の皿のロード
        /// </summary>
        /// <returns>ロードイテレーター</returns>
        public IEnumerator LoadCookingDish()
        {
            // Returns immediately if the dish is already held; otherwise it loads the bundle, then
            // the GameObject inside it.
            if( null != cookingDish_ ) {
                yield break;
            }

            AssetBundleCreateRequest ab = AssetBundle.LoadFromFileAsync( FileName.CookingDishAssetCache() );
            yield return ab;

            AssetBundleRequest request = ab.assetBundle.LoadAssetAsync( FileName.CookingDishAssetContent() );
            yield return request;

            GameObject  obj = request.asset as GameObject;
            // Only a GameObject result is kept; otherwise the field stays null and GetCookingDish
            // returns null.
            if( null != obj )
            {
                cookingDish_ = new AssetData<GameObject>( ab.assetBundle, obj );
            }
        }

        /// <summary>
        /// 調理の皿の取得
        /// </summary>
        /// <returns>nullで失敗</returns>
        public GameObject GetCookingDish()
        {
            // Uncounted: every caller gets the same prefab, and one ReleaseCookDish unloads it for
            // all of them.
            if( null == cookingDish_ )
            {
                return null;
            }
            return cookingDish_.data;
        }
        public void ReleaseCookDish()
        {
            // Nulling the field after the release lets LoadCookingDish load the dish again.
            if( null != cookingDish_ )
            {
                cookingDish_.Release();
                cookingDish_ = null;
            }
        }

        /// <summary>
        /// インテリアのロード
        /// </summary>
        /// <param name="model_id">インテリアモデルID</param>
        /// <returns>コルーチンパラメータ</returns>
        public IEnumerator LoadInterior( int model_id ) {
            // Yields the LoadModel enumerator itself rather than wrapping it in StartCoroutine as
            // the other model loaders do; the table rules are the same.
            yield return LoadModel( interiorModel_, 
                    model_id,
                    FileName.InteriorAssetCache( model_id ),
                    FileName.InteriorAssetContent( model_id ) );
        }

        /// <summary>
        /// インテリアの取得
        /// </summary>
        /// <param name="model_id">インテリアモデルID</param>
        /// <returns>取得したモデル(取得失敗はnull)</returns>
        public GameObject GetInterior( int model_id ) {
            // Adds one user per call to the interior model entry.
            return GetModel( interiorModel_, model_id );
        }

        /// <summary>
        /// インテリアの解放
        /// </summary>
        /// <param name="model_id">インテリアモデルID</param>
        /// <param name="count">解放数</param>
        public void ReleaseInterior( int model_id, int count = 1 ) {
            // Unloads the interior bundle once the user count reaches zero.
            ReleaseAssetData( interiorModel_, model_id, count );
        }

        /// <summary>
        /// インテリアの使用
        /// </summary>
        /// <param name="model_id">インテリアモデルID</param>
        /// <param name="count">使用数</param>
        public void UseInterior( int model_id, int count = 1 ) {
            // Adds count users to an interior that is already loaded, without returning the model,
            // so several uses can be taken at once. For example, UseInterior(4, 3) on an entry at
            // 1 gives 4, and four ReleaseInterior(4) calls unload it. Pending or absent ids are
            // ignored.
            if( true == interiorModel_.ContainsKey( model_id ) && null != interiorModel_[model_id] ) {
                var v   = interiorModel_[model_id];
                v.count += count;
            }
        }


        /// <summary>
        /// ショップ背景画像の取得
        /// </summary>
        /// <param name="interior_id">インテリアID</param>
        /// <returns>nullで取得失敗</returns>
        public Sprite GetShopBgImage( int interior_id )
        {
            // Goes through the shared sprite cache, so a hit also adds one user.
            var spr = GetSprite( shopBgImage_, interior_id, FileName.ShopBgImage( interior_id ) );
            if( null != spr ) {
                // Set on every successful call, including cache hits. The texture is shared, so
                // repeat wrapping applies to every user of this background.
                spr.texture.wrapMode = TextureWrapMode.Repeat;
            }
            return spr;
        }

        /// <summary>
        /// ショップ背景画像の解放
        /// </summary>
        /// <param name="interior_id">インテリアID</param>
        public void ReleaseShopBgImage( int interior_id, int count = 1 ) {
            // Releases through the sprite helper; the texture is destroyed when the last user
            // goes.
            ReleaseAssetSprite( shopBgImage_ , interior_id, count );
        }

        /// <summary>
        /// 着替えフィールドのロード
        /// </summary>
        /// <returns>ロードイテレーター</returns>
        public IEnumerator LoadClosetField()
        {
            // Returns immediately if the field is already held; otherwise it loads the bundle,
            // then the GameObject inside it.
            if( null != closetField_ ) {
                yield break;
            }

            AssetBundleCreateRequest ab = AssetBundle.LoadFromFileAsync( FileName.ClosetFieldAssetCache() );
            yield return ab;

            AssetBundleRequest request = ab.assetBundle.LoadAssetAsync( FileName.ClosetFieldAssetContent() );
            yield return request;

            GameObject  obj = request.asset as GameObject;
            // Only a GameObject result is stored; any other result leaves the field null.
            if( null != obj )
            {
                closetField_ = new AssetData<GameObject>( ab.assetBundle, obj );
            }
        }

        /// <summary>
        /// 着替えフィールドの取得
        /// </summary>
        /// <returns>nullで失敗</returns>
        public GameObject GetClosetField()
        {
            // Uncounted: every caller shares the same prefab.
            if( null == closetField_ )
            {
                return null;
            }
            return closetField_.data;
        }

        /// <summary>
        /// 着替えフィールドの解放
        /// </summary>
        public void ReleaseClosetField()
        {
            // Unloads for every caller and nulls the field so LoadClosetField can load it again.
            if( null != closetField_ )
            {
                closetField_.Release();
                closetField_ = null;
            }
        }

        public GameObject GetTextBalloon( int bolloon_no = 0 )
        {
            // bolloon_no indexes the inspector array directly; the default 0 selects the first
            // balloon.
            return textBalloon[bolloon_no];
        }

        /// <summary>
        /// キャラ立ち絵小の取得
        /// </summary>
        /// <param name="chara_id">キャラID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetCharaImageSmall( int chara_id )
        {
            // Adds one user per call to the small standing image table.
            return GetTexture2D( charaImgSmall_, chara_id, FileName.CharaSmall( chara_id ) );
        }

        /// <summary>
        /// キャラ立ち絵小の解放
        /// </summary>
        /// <param name="chara_id">キャラID</param>
        /// <param name="count">解放数</param>
        public void ReleaseCharaImageSmall( int chara_id, int count = 1 ) {
            // Destroys the texture when the last user of this chara_id releases it.
            ReleaseAssetTexture( charaImgSmall_, chara_id, count );
        }

        /// <summary>
        /// スチル画像サムネイルの取得
        /// </summary>
        /// <param name="still_id">スチルID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetCharaStillThumbnail( int still_id )
        {
            // Adds one user per call to the still thumbnail table.
            return GetTexture2D( charaStillThumbnail_, still_id, FileName.CharaStillThumbnail( still_id ) );
        }

        /// <summary>
        /// スチル画像サムネイルの解放
        /// </summary>
        /// <param name="still_id">スチルID</param>
        /// <param name="count">解放数</param>
        public void	ReleaseCharaStillThumbnail( int still_id, int count = 1 )
        {
            // Destroys the thumbnail when its users reach zero.
            ReleaseAssetTexture( charaStillThumbnail_, still_id, count );
        }


        /// <summary>
        /// カード画像小の取得
        /// </summary>
        /// <param name="card_id">カードID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetCardImageSmall( int card_id )
        {
            // Adds one user per call for the small card image.
            return GetTexture2D( cardImgSmall_, card_id, FileName.CardSmall( card_id ) );
        }

        /// <summary>
        /// カード画像小の解放
        /// </summary>
        /// <param name="card_id">カードID</param>
        /// <param name="count">解放する数</param>
        public void ReleaseCardImageSmall( int card_id, int count = 1 ) {
            // Gives back uses of the small card image only; the after variant is counted
            // separately.
            ReleaseAssetTexture( cardImgSmall_, card_id, count );
        }

        /// <summary>
        /// カード画像小覚醒後の取得
        /// </summary>
        /// <param name="card_id">カードID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetCardImageSmallAfter( int card_id )
        {
            // Adds one user per call for the small after image, kept apart from the plain one.
            return GetTexture2D( cardImgSmallAfter_, card_id, FileName.CardSmallAfter( card_id ) );
        }

        /// <summary>
        /// カード画像小覚醒後の解放
        /// </summary>
        /// <param name="card_id">カードID</param>
        /// <param name="count">解放する数</param>
        public void ReleaseCardImageSmallAfter( int card_id, int count = 1 ) {
            // Balances GetCardImageSmallAfter one call per count.
            ReleaseAssetTexture( cardImgSmallAfter_, card_id, count );
        }

        /// <summary>
        /// カード画像大の取得
        /// </summary>
        /// <param name="card_id">カードID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetCardImageLarge( int card_id )
        {
            // Adds one user per call for the large card image.
            return GetTexture2D( cardImgLarge_, card_id, FileName.CardLarge( card_id ) );
        }

        /// <summary>
        /// カード画像大の解放
        /// </summary>
        /// <param name="card_id">カードID</param>
        /// <param name="count">解放する数</param>
        public void ReleaseCardImageLarge( int card_id, int count = 1 ) {
            // Destroys the large image when its users reach zero.
            ReleaseAssetTexture( cardImgLarge_, card_id, count );
        }

        /// <summary>
        /// カード画像大覚醒後の取得
        /// </summary>
        /// <param name="card_id">カードID</param>
        /// <returns>nullで取得失敗</returns>
        public Texture2D GetCardImageLargeAfter( int card_id )
        {
            // Adds one user per call for the large after image.
            return GetTexture2D( cardImgLargeAfter_, card_id, FileName.CardLargeAfter( card_id ) );
        }

        /// <summary>
        /// カード画像大覚醒後の解放
        /// </summary>
        /// <param name="card_id">カードID</param>
        /// <param name="count">解放する数</param>
        public void ReleaseCardImageLargeAfter( int card_id, int count = 1 ) {
            // Balances GetCardImageLargeAfter one call per count.
            ReleaseAssetTexture( cardImgLargeAfter_, card_id, count );
        }

        /// <summary>
        /// カードアイコン画像の取得
        /// </summary>
        /// <param name="card_id">カードID</param>
        /// <returns>取得に失敗したらnullが返ります</returns>
        public Texture2D GetCardIcon( int card_id )
        {
            // Adds one user per call for the card icon.
            return GetTexture2D( cardIcon_, card_id, FileName.CardIcon( card_id ) );
        }

        /// <summary>
        /// カードアイコン画像の解放
        /// </summary>
        /// <param name="card_id">カードID</param>
        /// <param name="count">解放する数</param>
        public void ReleaseCardIcon( int card_id, int count = 1 ) {
            // Destroys the card icon when its users reach zero.
            ReleaseAssetTexture( cardIcon_, card_id, count );
        }

        /// <summary>
        /// カードアイコン画像覚醒後の取得
        /// </summary>
        /// <param name="card_id">カードID</param>
        /// <returns>取得に失敗したらnullが返ります</returns>
        public Texture2D GetCardIconAfter( int card_id )
        {
            // Adds one user per call for the after icon, kept apart from the plain one.
            return GetTexture2D( cardIconAfter_, card_id, FileName.CardIconAfter( card_id ) );
        }

        /// <summary>
        /// カードアイコン画像覚醒後の解放
        /// </summary>
        /// <param name="card_id">カードID</param>
        /// <param name="count">解放する数</param>
        public void ReleaseCardIconAfter( int card_id, int count = 1 ) {
            // Balances GetCardIconAfter one call per count.
            ReleaseAssetTexture( cardIconAfter_, card_id, count );
        }

        /// <summary>
        /// カードカットイン画像の取得
        /// </summary>
        /// <param name="card_id">カードID</param>
        /// <returns>取得に失敗したらnullが返ります</returns>
        public Texture2D GetCardCutin( int card_id )
        {
            // Adds one user per call for the cut-in image.
            return GetTexture2D( cardCutin_, card_id, FileName.CardCutin( card_id ) );
        }

        /// <summary>
        /// カードカットイン画像の解放
        /// </summary>
        /// <param name="card_id">カードID</param>
        /// <param name="count">解放する数</param>
        public void ReleaseCardCutin( int card_id, int count = 1 ) {
            // Destroys the cut-in texture when its users reach zero.
            ReleaseAssetTexture( cardCutin_, card_id, count );
        }

        /// <summary>
        /// カードカットイン画像覚醒後の取得
        /// </summary>
        /// <param name="card_id">カードID</param>
        /// <returns>取得に失敗したらnullが返ります</returns>
        public Texture2D GetCardCutinAfter( int card_id )
        {
            // Adds one user per call for the after cut-in.
            return GetTexture2D( cardCutinAfter_, card_id, FileName.CardCutinAfter( card_id ) );
        }

        /// <summary>
        /// カードカットイン画像覚醒後の解放
        /// </summary>
        /// <param name="card_id">カードID</param>
        /// <param name="count">解放する数</param>
        public void ReleaseCardCutinAfter( int card_id, int count = 1 ) {
            // Balances GetCardCutinAfter one call per count.
            ReleaseAssetTexture( cardCutinAfter_, card_id, count );
        }

        /// <summary>
        /// テキストフォント取得
        /// </summary>
        /// <param name="index">取得フォント番号</param>
        public Font GetTextFont( int index )
        {
            // A negative index or one at or past the end returns null: with two fonts, indexes 0
            // and 1 return fonts and 2 returns null.
            if( index < 0 || textFont.Length <= index ) {
                return null;
            }
            return textFont[index];
        }

        /// <summary>
        /// UIOのプレハブの取得
        /// </summary>
        public GameObject GetUIOPrefab()
        {
            // Returns the inspector-assigned prefab itself; nothing here counts or instantiates
            // it.
            return uioPrefab;
        }

        /// <summary>
        /// 獲得経験値ステータスアップエフェクトの取得
        /// </summary>
        public GameObject GetExpEffect()
        {
            // Returns the serialized reference unchanged, without counting.
            return getExpEffect;
        }

        /// <summary>
        /// 獲得金額ステータスアップエフェクトの取得
        /// </summary>
        public GameObject GetMoneyEffect()
        {
            // Returns the serialized reference unchanged, without counting.
            return getMoneyEffect;
        }

        /// <summary>
        /// 獲得宝石ステータスアップエフェクトの取得
        /// </summary>
        public GameObject GetJewelEffect()
        {
            // Returns the serialized reference unchanged, without counting.
            return getJewelEffect;
        }
        
        /// <summary>
        /// 獲得ハートステータスアップエフェクトの取得
        /// </summary>
        public GameObject GetHeartEffect()
        {
            // Returns the serialized reference unchanged, without counting.
            return getHeartEffect;
        }
    }
}
