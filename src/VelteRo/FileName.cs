/*
 * Builds relative path strings for game data: fixed master-data tables, per-id CSV tables, images
 * and story scripts named as the server stores them, then AssetBundle and Resources paths. Most
 * methods put an integer or string id into a fixed folder and name pattern with string.Format, and
 * the class holds no state of its own. Asset bundles come in groups of three methods: the Content
 * method gives the bare bundle name, the Asset method puts AssetBundlePath and a subfolder in
 * front of it, and the Cache method passes that path to AssetBundleCache. CommonIcon, UIOZip and
 * UIOBg read lookup tables through MasterData.Get(), so that data has to be loaded before they are
 * called. Story voice ids are packed into one int by StoryVoiceID and split again by
 * ParseStoryVoiceID.
 */
using UnityEngine;
using UnityEngine.UI;
using VelteRo;

namespace VelteRo
{
    /// <summary>
    /// Every member is static, so callers use these paths without creating an instance.
    /// </summary>
    public static class FileName
    {
        /// <summary>
        /// Master-data tables all sit in the csv/ folder. The paths are static readonly fields
        /// rather than const, so callers read them when the program runs instead of copying them in
        /// when they are compiled.
        /// </summary>
        public static readonly string utilityCsv = "csv/utility.csv";
        public static readonly string positionCsv = "csv/position.csv";
        public static readonly string initCsv = "csv/init.csv";
        public static readonly string avatarCsv = "csv/avatar.csv";
        public static readonly string avatarGroupCsv = "csv/avatar_group.csv";
        public static readonly string bgmListCsv = "csv/bgm_list.csv";
        public static readonly string cardCsv = "csv/card.csv";
        public static readonly string cardAutoCsv = "csv/card_auto.csv";
        public static readonly string cardLimitOverCsv = "csv/card_limit_over.csv";
        public static readonly string cardOverItemCsv = "csv/card_over_item.csv";
        public static readonly string cardUnitCsv = "csv/card_unit.csv";
        public static readonly string charaCsv = "csv/chara.csv";
        public static readonly string charaExpCsv = "csv/chara_exp.csv";
        public static readonly string charaModelCsv = "csv/chara_model.csv";
        public static readonly string charaStillCsv = "csv/chara_still.csv";
        public static readonly string charaStoryCsv = "csv/chara_story.csv";
        public static readonly string charaVoiceCsv = "csv/chara_voice.csv";
        public static readonly string clientCsv = "csv/client.csv";
        public static readonly string commonIconCsv = "csv/common_icon.csv";
        public static readonly string danceCsv = "csv/dance.csv";
        public static readonly string danceClientCsv = "csv/dance_client.csv";
        public static readonly string danceMusicCsv = "csv/dance_music.csv";
        public static readonly string danceVoiceCsv = "csv/dance_voice.csv";
        public static readonly string eventCsv = "csv/event.csv";
        public static readonly string eventBoostCardCsv = "csv/event_boost_card.csv";
        public static readonly string eventFoodCsv = "csv/event_food.csv";
        public static readonly string eventRewardCsv = "csv/event_reward.csv";
        public static readonly string eventShopCsv = "csv/event_shop.csv";
        public static readonly string eventStoryCsv = "csv/event_story.csv";
        public static readonly string expCsv = "csv/exp.csv";
        public static readonly string foodCsv = "csv/food.csv";
        public static readonly string foodCutleryCsv = "csv/food_cutlery.csv";
        public static readonly string foodGroupCsv = "csv/food_group.csv";
        public static readonly string foodGrowCsv = "csv/food_grow.csv";
        public static readonly string foodMaterialCsv = "csv/food_material.csv";
        public static readonly string foodOrderCsv = "csv/food_order.csv";
        public static readonly string friendTabCsv = "csv/friend_tab.csv";
        public static readonly string gachaDetailCsv = "csv/gacha_detail.csv";
        public static readonly string gachaGoodsCsv = "csv/gacha_goods.csv";
        public static readonly string gachaDropCsv = "csv/gacha_drop.csv";
        public static readonly string interiorCsv = "csv/interior.csv";
        public static readonly string interiorGroupCsv = "csv/interior_group.csv";
        public static readonly string itemCsv = "csv/item.csv";
        public static readonly string jitanCsv = "csv/jitan.csv";
        public static readonly string kitchenCsv = "csv/kitchen.csv";
        public static readonly string loadingCsv = "csv/loading.csv";
        public static readonly string loginBonusPrizeCsv = "csv/loginbonus_prize.csv";
        public static readonly string messageTypeCsv = "csv/message_type.csv";
        public static readonly string missionCsv = "csv/mission.csv";
        public static readonly string missionRewardCsv = "csv/mission_reward.csv";
        public static readonly string paymentCsv = "csv/payment.csv";
        public static readonly string paymentOmakeCsv = "csv/payment_omake.csv";
        public static readonly string seListCsv = "csv/se_list.csv";
        public static readonly string shopSizeCsv = "csv/shop_size.csv";
        public static readonly string shortStoryCsv = "csv/short_story.csv";
        public static readonly string shortStoryMaterialCsv = "csv/short_story_material.csv";
        public static readonly string skillCsv = "csv/skill.csv";
        public static readonly string storageGroupCsv = "csv/storage_group.csv";
        public static readonly string storyCsv = "csv/story.csv";
        public static readonly string tradeCsv = "csv/trade.csv";
        public static readonly string tutorialGachaDropCsv = "csv/tutorial_gacha_drop.csv";
        public static readonly string uioCsv = "csv/uio.csv";
        public static readonly string uioBgCsv = "csv/uio_bg.csv";
        //ストーリー設定用csv
        public static readonly string storyCharaPosCsv = "story_setting/chara_pos.csv";
        public static readonly string storyCharaSizeCsv = "story_setting/chara_size.csv";
        public static readonly string storyEmoteTextureCsv = "story_setting/emote_texture.csv";
        public static readonly string storyItemPosCsv = "story_setting/item_pos.csv";
        public static readonly string storyItemSizeCsv = "story_setting/item_size.csv";
        public static readonly string storyTextMetaCsv = "story_setting/text_meta.csv";
        public static readonly string storySwfInfoCsv = "story_setting/swf_info.csv";
        public static readonly string storyUiWindowInfoCsv = "story_setting/ui_window_info.csv";
        public static readonly string storyUiBackLogInfoCsv = "story_setting/ui_backlog_info.csv";
        public static readonly string storyScriptTextJpHyphenationCsv = "story_setting/text_jp_hyphenation.csv";

        /// <summary>
        /// These three share the story_setting folder with the fields above, but their names use
        /// snake_case.
        /// </summary>
        public static readonly string replace_name = "story_setting/replace_name.csv";
        public static readonly string speed_table = "story_setting/speed_table.csv";
        public static readonly string script_macro = "story_setting/script_macro.csv";

        /// <summary>
        /// Per-character table: for example, chara_id 12 gives
        /// "chara_hair_bone/chara_hair_bone_12.csv". The id is written with no padding, and a
        /// negative id keeps its minus sign.
        /// </summary>
        public static string CharaHairBoneCsv(int chara_id)
        {
            return string.Format("chara_hair_bone/chara_hair_bone_{0}.csv", chara_id);
        }

        /// <summary>
        /// Unlike the other per-id tables, this one lives in the shared csv/ folder, with the type
        /// number as a suffix: type 2 gives "csv/card_grow_2.csv".
        /// </summary>
        public static string CardGrowCsv(int type)
        {
            return string.Format("csv/card_grow_{0}.csv", type);
        }

        /// <summary>
        /// Each character has its own file in the chara_free_talk folder, with the same naming
        /// pattern as CharaHairBoneCsv.
        /// </summary>
        public static string CharaFreeTalkCsv(int chara_id)
        {
            return string.Format("chara_free_talk/chara_free_talk_{0}.csv", chara_id);
        }

        /// <summary>
        /// This one is keyed by a type number rather than by an interior id.
        /// </summary>
        public static string InteriorFigureTypeCsv(int type)
        {
            return string.Format("interior_figure_type/interior_figure_type_{0}.csv", type);
        }

        //画像
        public static string FoodIcon(int food_id)
        {
            // Image paths put the id in with no padding and mostly end in .png: food_id 7 gives
            // "food_icon/food_7.png".
            return string.Format("food_icon/food_{0}.png", food_id);
        }

        /// <summary>
        /// The before and after images are keyed by the food material id, not the food id, and each
        /// kind has its own folder.
        /// </summary>
        public static string FoodBeforeIcon(int food_material_id)
        {
            return string.Format("food_before_icon/before_{0}.png", food_material_id);
        }

        public static string FoodAfterIcon(int food_material_id)
        {
            return string.Format("food_after_icon/after_{0}.png", food_material_id);
        }

        /// <summary>
        /// The on and off group images share one folder. They differ only in the on/off part that
        /// comes before the id.
        /// </summary>
        public
        static string FoodGroupOnIcon(int group_id)
        {
            return string.Format("food_group_icon/group_on_{0}.png", group_id);
        }

        public
        static string FoodGroupOffIcon(int group_id)
        {
            return string.Format("food_group_icon/group_off_{0}.png", group_id);
        }

        /// <summary>
        /// The icon for a single interior, keyed by interior id. The group methods below use a
        /// separate folder.
        /// </summary>
        public
        static string InteriorIcon(int interior_id)
        {
            return string.Format("interior_icon/interior_{0}.png", interior_id);
        }

        /// <summary>
        /// This plain group icon shares a folder with the on and off variants. Its name has no
        /// on/off part, so group 3 gives "interior_group_icon/group_3.png".
        /// </summary>
        public
        static string InteriorGroupIcon(int group_id)
        {
            return string.Format("interior_group_icon/group_{0}.png", group_id);
        }

        public
        static string InteriorGroupOnIcon(int group_id)
        {
            return string.Format("interior_group_icon/group_on_{0}.png", group_id);
        }

        public
        static string InteriorGroupOffIcon(int group_id)
        {
            return string.Format("interior_group_icon/group_off_{0}.png", group_id);
        }

        //shop
        public
        static string ShopBgImage(int interior_id)
        {
            // The shop background is chosen by an interior id, so each background image matches
            // one interior entry.
            return string.Format("shop_bg/shop_bg_{0}.png", interior_id);
        }

        //avatar
        public
        static string AvatarIcon(int avatar_id)
        {
            return string.Format("avatar_icon/avatar_{0}.png", avatar_id);
        }

        /// <summary>
        /// The "on" avatar group icon has no suffix at all. Only the off variant adds a marker, and
        /// it comes after the id: group 4 gives "avatar_group_icon/group_4.png" here and
        /// "avatar_group_icon/group_4_off.png" from AvatarGroupIconOff.
        /// </summary>
        public
        static string AvatarGroupIconOn(int group_id)
        {
            return string.Format("avatar_group_icon/group_{0}.png", group_id);
        }

        /// <summary>
        /// Unlike the food and interior groups, the off marker here is a suffix after the id, not
        /// an infix before it.
        /// </summary>
        public
        static string AvatarGroupIconOff(int group_id)
        {
            return string.Format("avatar_group_icon/group_{0}_off.png", group_id);
        }

        /// <summary>
        /// Item icons and shop item icons live in separate folders, each keyed by its own id.
        /// </summary>
        public static string ItemIcon(int item_id)
        {
            return string.Format("item_icon/item_{0}.png", item_id);
        }

        public static string ShopItemIcon(int shop_item_id)
        {
            return string.Format("shop_item_icon/shop_item_{0}.png", shop_item_id);
        }
        //chara
        public
        static string CharaSmall(int chara_id)
        {
            // A small character image, keyed by chara_id.
            return string.Format("chara_small/chara_small_{0}.png", chara_id);
        }

        /// <summary>
        /// Still images are keyed by a still id rather than a character id, even though the folder
        /// is named for characters.
        /// </summary>
        public
        static string CharaStillThumbnail(int still_id)
        {
            return string.Format("chara_still/chara_still_{0}.png", still_id);
        }

        public
        static string ClientWaitIcon(int client_id)
        {
            // Keyed by client id. This is the only path built from the client id in this group.
            return string.Format("client_wait_icon/client_wait_icon_{0}.png", client_id);
        }
        //card
        public
        static string CardSmall(int card_id)
        {
            // Card images come in pairs. The "_after" variant sits in the same folder as the base
            // image, with the suffix after the id: card_id 1001 gives
            // "card_small/card_small_1001.png" and "card_small/card_small_1001_after.png".
            return string.Format("card_small/card_small_{0}.png", card_id);
        }

        public
        static string CardSmallAfter(int card_id)
        {
            // This method and the other "After" methods (CardLargeAfter, CardIconAfter,
            // CardCutinAfter) follow the same pattern for their own folders.
            return string.Format("card_small/card_small_{0}_after.png", card_id);
        }

        public
        static string CardLarge(int card_id)
        {
            return string.Format("card_large/card_large_{0}.png", card_id);
        }

        public
        static string CardLargeAfter(int card_id)
        {
            return string.Format("card_large/card_large_{0}_after.png", card_id);
        }

        public
        static string CardIcon(int card_id)
        {
            return string.Format("card_icon/card_icon_{0}.png", card_id);
        }

        public
        static string CardIconAfter(int card_id)
        {
            return string.Format("card_icon/card_icon_{0}_after.png", card_id);
        }

        public
        static string CardCutin(int card_id)
        {
            // The cut-in images drop the "card_" prefix from the file name, so card_id 5 gives
            // "card_cutin/cutin_5.png".
            return string.Format("card_cutin/cutin_{0}.png", card_id);
        }

        public
        static string CardCutinAfter(int card_id)
        {
            return string.Format("card_cutin/cutin_{0}_after.png", card_id);
        }

        //gacha
        public
        static string GachaBg(int gacha_id)
        {
            // All gacha header images share the gacha_header folder and start with gacha_{id},
            // followed by a suffix for each part: bg, chara_1..3, ef, logo and SR.
            return string.Format("gacha_header/gacha_{0}_bg.png", gacha_id);
        }

        public
        static string GachaChara1(int gacha_id)
        {
            return string.Format("gacha_header/gacha_{0}_chara_1.png", gacha_id);
        }

        public
        static string GachaChara2(int gacha_id)
        {
            return string.Format("gacha_header/gacha_{0}_chara_2.png", gacha_id);
        }

        public
        static string GachaChara3(int gacha_id)
        {
            return string.Format("gacha_header/gacha_{0}_chara_3.png", gacha_id);
        }

        public
        static string GachaEffect(int gacha_id)
        {
            return string.Format("gacha_header/gacha_{0}_ef.png", gacha_id);
        }

        public
        static string GachaLogo(int gacha_id)
        {
            return string.Format("gacha_header/gacha_{0}_logo.png", gacha_id);
        }

        public
        static string GachaSR(int gacha_id)
        {
            // The suffix is the uppercase "SR", unlike the lowercase suffixes of the other header
            // images.
            return string.Format("gacha_header/gacha_{0}_SR.png", gacha_id);
        }

        /// <summary>
        /// This header text image is keyed by card_id, and "txt" comes before the id, so it does
        /// not follow the gacha_{id}_ pattern of its neighbours.
        /// </summary>
        public
        static string GachaText(int card_id)
        {
            return string.Format("gacha_header/gacha_txt_{0}.png", card_id);
        }

        //login bonus
        public
        static string LoginBonusEvent(int image_id)
        {
            // Keyed by an image id from the caller, not by a login bonus id.
            return string.Format("login_bonus_image/login_bonus_event_{0}.png", image_id);
        }
        //loading
        public
        static string LoadingImage(int image_id)
        {
            // A loading screen image, keyed by image_id.
            return string.Format("loading/loading_{0}.png", image_id);
        }

        //kitchen
        public
        static string KitchenIcon(int kitchen_id)
        {
            // The icon for a single kitchen, keyed by kitchen_id.
            return string.Format("kitchen_icon/kitchen_icon_{0}.png", kitchen_id);
        }

        //storage
        public
        static string storageGroupIcon(int storage_group_id)
        {
            // The method name starts in lower case, unlike most methods here, and the file name
            // has the "group_" prefix.
            return string.Format("storage_group_icon/group_{0}.png", storage_group_id);
        }

        //friend
        public
        static string friendTabIcon(int friend_tab_id)
        {
            // Friend tab icons use a "tab_" prefix and are keyed by friend_tab_id.
            return string.Format("friend_tab_icon/tab_{0}.png", friend_tab_id);
        }

        //event icon
        public
        static string EventTop(int event_id)
        {
            // All event images share the event_image folder. The kind is chosen by the prefix
            // (top, icon, story, banner, drop) and event_id fills in the rest: event 9 gives
            // "event_image/top_9.png".
            return string.Format("event_image/top_{0}.png", event_id);
        }

        public
        static string EventIcon(int event_id)
        {
            return string.Format("event_image/icon_{0}.png", event_id);
        }

        public
        static string EventStoryImage(int event_id)
        {
            return string.Format("event_image/story_{0}.png", event_id);
        }

        public
        static string EventBanner(int event_id)
        {
            return string.Format("event_image/banner_{0}.png", event_id);
        }

        public
        static string EventDrop(int event_id)
        {
            return string.Format("event_image/drop_{0}.png", event_id);
        }

        //event story
        public
        static string EventStoryIcon(int story_id)
        {
            // Keyed by a story id, in a separate folder from the event-wide story image that
            // EventStoryImage returns.
            return string.Format("event_story_icon/story_{0}.png", story_id);
        }

        //mission
        public
        static string MissionIcon(int mission_icon_id)
        {
            // Keyed by a mission icon id, which can differ from the mission id.
            return string.Format("mission_icon/mission_{0}.png", mission_icon_id);
        }

        //common
        public
        static string CommonIcon(int key)
        {
            // The key does not appear in the path. The file name is whatever the common icon table
            // returns for the key, so the master data must be loaded first. If the table returns
            // "x", the result is "common_icon/x.png".
            string value = MasterData.Get().mCommonIcon.Get(key);
            return string.Format("common_icon/{0}.png", value);
        }

        //story
        public static string MainStory(int story_id)
        {
            // Story scripts are .csv files, one per id, and each kind of story has its own folder
            // and prefix: story_id 3 gives "story/story_3.csv".
            return string.Format("story/story_{0}.csv", story_id);
        }
        public static string ShortStory(int story_id)
        {
            return string.Format("short_story/short_story_{0}.csv", story_id);
        }
        public static string CharaShortStory(int story_id)
        {
            return string.Format("chara_short_story/chara_short_story_{0}.csv", story_id);
        }
        public static string CharaStory(int story_id)
        {
            return string.Format("chara_story/chara_story_{0}.csv", story_id);
        }
        /// <summary>
        /// Event stories are keyed by event_id, so each event has a single script file.
        /// </summary>
        public static string EventStory(int event_id)
        {
            return string.Format("event_story/event_story_{0}.csv", event_id);
        }
        public static string TutorialStory(int story_id)
        {
            return string.Format("tutorial_story/tutorial_story_{0}.csv", story_id);
        }
        /// <summary>
        /// Keyed by script_id, following the same folder and prefix pattern as the story scripts
        /// above.
        /// </summary>
        public static string VRScript(int script_id)
        {
            return string.Format("vr_script/vr_script_{0}.csv", script_id);
        }
        /// <summary>
        /// Keyed by commu_id, following the same folder and prefix pattern as the story scripts
        /// above.
        /// </summary>
        public static string Commu(int commu_id)
        {
            return string.Format("commu/commu_{0}.csv", commu_id);
        }
        public
        static string EmoteZip(int chara_id)
        {
            // Emote archives are .zip files kept in the emote folder, one per character.
            return string.Format("emote/emote_{0}.zip", chara_id);
        }

        public
        static string EmoteBin(int chara_id)
        {
            // Unlike EmoteZip, this returns a bare file name with no folder and a .psb extension.
            return string.Format("emote_{0}.psb", chara_id);
        }

        public
        static string StoryCharaZip(int chara_id)
        {
            // Character story images are .zip archives, one per character.
            return string.Format("story_chara_img/story_chara_{0}.zip", chara_id);
        }

        public
        static string BgImg(string bg_id)
        {
            // Two-character ids get one leading zero, so "12" gives "bg/bg012.jpg". Ids of any
            // other length pass through unchanged: "5" gives "bg/bg5.jpg" and "123" gives
            // "bg/bg123.jpg". A null id throws here on Length.
            if (bg_id.Length == 2)
            {
                bg_id = "0" + bg_id;
            }

            return string.Format("bg/bg{0}.jpg", bg_id);
        }

        public
        static string StoryItemIcon(int item_id)
        {
            // These icons use .jpg rather than .png.
            return string.Format("story_item_icon/story_item_icon_{0}.jpg", item_id);
        }

        //UIO
        public
        static string UIOZip(string theme)
        {
            // The theme string is not used directly. It is mapped through the UIO file list in
            // master data to a zip name.
            return string.Format("uio/{0}.zip", MasterData.Get().mUIOFileList.UIOFile(theme));
        }

        public
        static string UIOBg(string theme)
        {
            // Two lookups in a row: the theme is first mapped to a background entry in the UIO
            // file list. That value is handed back to UIOBg, which with an int resolves the file
            // name from the background list.
            return UIOBg(MasterData.Get().mUIOFileList.UIOBg(theme));
        }

        public
        static string UIOBg(int bg)
        {
            // No extension is added, so the file name from the background table is used exactly as
            // stored.
            return string.Format("uio_bg/{0}", MasterData.Get().mUIOBgList.UIOBgFile(bg));
        }

        public
        static readonly string UIO_Arrow = "arrow";
        public
        static readonly string UIO_CardGrow = "runwayroad";
        public
        static readonly string UIO_CharaProfile = "chara_prof";
        public
        static readonly string UIO_ChararterList = "chararterlist";
        public
        static readonly string UIO_Closet = "closet";
        public
        static readonly string UIO_Cooking = "cooking";
        public
        static readonly string UIO_DanceStart = "dance_start";
        public
        static readonly string UIO_DanceUI = "dance";
        public
        static readonly string UIO_Event = "event";
        public
        static readonly string UIO_Fashion = "fashion";
        public
        static readonly string UIO_Friend = "friend";
        public
        static readonly string UIO_Gacha = "gacha";
        public
        static readonly string UIO_Gift = "gift";
        public
        static readonly string UIO_Levelup = "levelup";
        public
        static readonly string UIO_Loading = "loading";
        public
        static readonly string UIO_LoginBonus = "loginbounus";
        public
        static readonly string UIO_MakefoodInterior = "makefood_interior";
        public
        static readonly string UIO_Menu = "menu";
        public
        static readonly string UIO_Message = "message";
        public
        static readonly string UIO_Mission = "mission";
        public
        static readonly string UIO_Order = "order";
        public
        static readonly string UIO_Party = "party";
        public
        static readonly string UIO_Performance = "performance";
        public
        static readonly string UIO_Profile = "profile";
        public
        static readonly string UIO_Script = "script";
        public
        static readonly string UIO_Shop = "shop";
        public
        static readonly string UIO_Storage = "storehouse";
        public
        static readonly string UIO_Story = "story";
        public
        static readonly string UIO_TopUI = "top_ui";
        public
        static readonly string UIO_Tutorial = "tutorial";
        public
        static readonly string UIO_Versatile = "versatile";

        //上記までのpathはサーバー上のファイル名
        //以下はAssetBundle上のファイル名


        public static readonly string Resource_DanceTouchReaction = "Prefab/Dance/TouchReaction/TouchReaction";
        public static string AssetBundlePath
        {
            // The prefix ends in a slash, so the Asset methods can add their subfolder directly
            // without inserting a separator.
            get {
                return "AssetBundlesAnd/";
            }
        }
        public static string CharaShadowGameObject()
        {
            // Prefab paths under 3D/ have no file extension and no AssetBundlePath prefix.
            return "3D/CharaShadow/CharaShadow";
        }
        public static string SelectTileGameObject()
        {
            return "3D/Tile/SelectTile";
        }
        public static string TileGameObject()
        {
            return "3D/Tile/ObjectTile";
        }
        public static string AssetBundleCache(string path)
        {
            // The cache location is joined by plain concatenation of the root path and
            // FileDownloader.CachePath(path). No separator is inserted between the two.
            return Utils.File.GetRootPath() + FileDownloader.CachePath(path);
        }

        //dance post effect
        public static readonly string Resource_DanceLively = "Prefab/Dance/Lively/Lively";
        public static readonly string Resource_DanceWalkOut = "Prefab/Dance/WalkOut/WalkOut";

        //結果時の絵文字exp
        public static readonly string Resource_ExpSend = "Prefab/Effect/food_send/exp_send";
        /// <summary>
        /// The three jewel effects share the food_send folder with the exp effect and differ only
        /// in their name.
        /// </summary>
        public static readonly string Resource_JewelDanceSend = "Prefab/Effect/food_send/jewel_dance_send";
        public static readonly string Resource_JewelVocalSend = "Prefab/Effect/food_send/jewel_vocal_send";
        public static readonly string Resource_JewelRhythmSend = "Prefab/Effect/food_send/jewel_rhythm_send";


        public static string CharaCommonAnimAsset()
        {
            // The full path for the common animation bundle is
            // "AssetBundlesAnd/chara_anim/common_anim", with no extension.
            return AssetBundlePath + "chara_anim/" + CharaCommonAnimAssetContent();
        }

        public static string CharaCommonAnimAssetCache()
        {
            // Like every Cache method here, this sends the full Asset path, with its
            // AssetBundlePath prefix, through AssetBundleCache.
            return AssetBundleCache(CharaCommonAnimAsset());
        }

        public static string CharaCommonAnimAssetContent()
        {
            // The bare bundle name is also the last part of the path built by
            // CharaCommonAnimAsset.
            return "common_anim";
        }

        public static string CharaFaceAnimAsset()
        {
            // The face animation bundle shares the chara_anim folder with the common and dance
            // animation bundles.
            return AssetBundlePath + "chara_anim/" + CharaFaceAnimAssetContent();
        }

        public static string CharaFaceAnimAssetCache()
        {
            return AssetBundleCache(CharaFaceAnimAsset());
        }

        public static string CharaFaceAnimAssetContent()
        {
            return "face_anim";
        }

        public static string DanceAnimAsset(int dance_id)
        {
            // Every dance animation bundle sits in the same chara_anim folder, so dance_id 3 gives
            // "AssetBundlesAnd/chara_anim/dance_anim_3".
            return AssetBundlePath + "chara_anim/" + DanceAnimAssetContent(dance_id);
        }

        public static string DanceAnimAssetCache(int dance_id)
        {
            return AssetBundleCache(DanceAnimAsset(dance_id));
        }

        public static string DanceAnimAssetContent(int dance_id)
        {
            // dance_id 0 selects the default bundle name instead of "dance_anim_0". Any other
            // value, negative ones included, takes the formatted branch.
            if (dance_id == 0)
            {
                return "dance_anim_default";
            }
            return string.Format("dance_anim_{0}", dance_id);
		}

		public static string CharaBodyAsset(int body_id)
		{
			// Body, hair and face bundles each have their own folder, and the id is added with no
			// padding: body_id 2 gives "AssetBundlesAnd/chara_body/chara_body_2".
			return AssetBundlePath + "chara_body/" + CharaBodyAssetContent(body_id);
		}

		public static string CharaBodyAssetCache(int body_id)
		{
			return AssetBundleCache(CharaBodyAsset(body_id));
		}

		public static string CharaBodyAssetContent(int body_id) 
		{
			return string.Format("chara_body_{0}", body_id);
		}

		public static string CharaHairAsset(int hair_id)
		{
			// Hair bundles follow the same folder and naming pattern as the body bundles.
			return AssetBundlePath + "chara_hair/" + CharaHairAssetContent(hair_id);
		}

		public static string CharaHairAssetCache(int hair_id)
		{
			return AssetBundleCache(CharaHairAsset(hair_id));
		}

		public static string CharaHairAssetContent(int hair_id)
		{
			return string.Format("chara_hair_{0}", hair_id);
		}

		public static string CharaFaceAsset(int face_id)
		{
			// Face bundles follow the same folder and naming pattern as the body bundles.
			return AssetBundlePath + "chara_face/" + CharaFaceAssetContent(face_id);
		}

		public static string CharaFaceAssetCache(int face_id)
		{
			return AssetBundleCache(CharaFaceAsset(face_id));
		}

		public static string CharaFaceAssetContent(int face_id)
		{
			return string.Format("chara_face_{0}", face_id);
		}

		public static string AvaterAsset(int avatar_id)
		{
			// The method name is spelled "Avater", but the folder and bundle name use "avatar".
			return AssetBundlePath + "avatar/" + AvaterAssetContent(avatar_id);
		}

		public static string AvaterAssetCache(int avatar_id)
		{
			return AssetBundleCache(AvaterAsset(avatar_id));
		}

		public static string AvaterAssetContent(int avatar_id) 
		{
			return string.Format("avatar_{0}", avatar_id);
		}

		public static string CutleryAsset(int face_id) 
		{
			// The face_id parameter is the value written into the cutlery bundle name, so face_id
			// 4 gives "AssetBundlesAnd/cutlery/cutlery_4".
			return AssetBundlePath + "cutlery/" + CutleryAssetContent(face_id);
		}

        public static string CutleryAssetCache(int face_id)
        {
            return AssetBundleCache(CutleryAsset(face_id));
        }

        public static string CutleryAssetContent(int face_id)
        {
            return string.Format("cutlery_{0}", face_id);
        }

        public static string InteriorAsset(int interior_id)
		{
			// Interior bundles each have their own folder, named interior_{id}.
			return AssetBundlePath + "interior/" + InteriorAssetContent(interior_id);
		}

		public static string InteriorAssetCache(int interior_id)
		{
			return AssetBundleCache(InteriorAsset(interior_id));
		}

		public static string InteriorAssetContent(int interior_id)
		{
			return string.Format("interior_{0}", interior_id);
		}

		public static string CookingDishAsset()
		{
			// Fixed bundles such as the cooking dish and the closet field sit in the system folder
			// and take no id.
			return AssetBundlePath + "system/" + CookingDishAssetContent();
		}

        public static string CookingDishAssetCache()
        {
            return AssetBundleCache(CookingDishAsset());
        }

        public static string CookingDishAssetContent()
        {
            return "cooking_dish";
        }

        public static string ClosetFieldAsset()
        {
            return AssetBundlePath + "system/" + ClosetFieldAssetContent();
        }

        public static string ClosetFieldAssetCache()
        {
            return AssetBundleCache(ClosetFieldAsset());
        }

        public static string ClosetFieldAssetContent()
        {
            return "closet_field";
        }

        public static string BgmAsset(string bgm_id)
        {
            // BGM ids are strings, so no numeric formatting or padding is applied: "01" gives
            // "AssetBundlesAnd/bgm/bgm_01".
            return AssetBundlePath + "bgm/" + BgmAssetContent(bgm_id);
        }

        public static string BgmAssetCache(string bgm_id)
        {
            return AssetBundleCache(BgmAsset(bgm_id));
        }

        public static string BgmAssetContent(string bgm_id)
        {
            return string.Format("bgm_{0}", bgm_id);
        }

        public static string BgmResource(string bgm_id)
        {
            // This gives a Resources-style path under Sound/Bgm with no AssetBundlePath prefix,
            // for the same id that BgmAsset takes.
            return string.Format("Sound/Bgm/bgm_{0}", bgm_id);
        }
        
        public static string SeAsset(string se_id)
        {
            // Sound effects follow the same split as BGM: a bundle under se/, plus a Resources
            // path from SeResource.
            return AssetBundlePath + "se/" + SeAssetContent(se_id);
        }

        public static string SeAssetCache(string se_id)
        {
            return AssetBundleCache(SeAsset(se_id));
        }

        public static string SeAssetContent(string se_id)
        {
            return string.Format("se_{0}", se_id);
        }

        public static string SeResource(string se_id)
        {
            return string.Format("Sound/Se/se_{0}", se_id);
        }

        public static string StoryVoiceAsset(int chara_id,  int voice_id)
        {
            // If the Content method returns an empty string, this result is just the folder,
            // "AssetBundlesAnd/story_voice/".
            return AssetBundlePath + "story_voice/" + StoryVoiceAssetContent(chara_id, voice_id);
        }

        public static string StoryVoiceAssetCache(int chara_id, int voice_id)
        {
            return AssetBundleCache(StoryVoiceAsset(chara_id, voice_id));
        }

        public static string StoryVoiceAssetContent(int chara_id, int voice_id)
        {
            // A chara_id or voice_id of zero or less yields string.Empty, not a file name.
            if(chara_id <= 0 || voice_id <= 0 )
            {
                return string.Empty;
            }
            // The character is padded to 3 digits and the voice to 4: (5, 23) gives "005_0023".
            // Longer values are written in full, so chara_id 1234 gives "1234_...".
            return string.Format("{0:000}_{1:0000}", chara_id, voice_id);
        }

        public static int StoryVoiceID(int chara_id, int voice_id)
        {
            // Packs both ids into one int: (5, 23) gives 500023. Splitting it again with
            // ParseStoryVoiceID only works when voice_id is between 0 and 99999. chara_id has to
            // stay at or below 21474 to keep the product within int range.
            return chara_id * 100000 + voice_id;
        }

        public static void ParseStoryVoiceID(int id, ref int chara_id, ref int voice_id)
        {
            // Reverses StoryVoiceID with integer division and remainder: 500023 gives chara_id 5
            // and voice_id 23. The parameters are ref rather than out, so callers must assign them
            // before the call.
            chara_id = id / 100000;
            voice_id = id % 100000;
        }
        
        public static string VoiceResource(string voice_id)
        {
            // Voice ids are strings and go unchanged into a Resources-style path under
            // Sound/Voice.
            return string.Format("Sound/Voice/voice_{0}", voice_id);
        }

    }
}
