/*
 * Keeps one process-wide holder of the master tables, each parsed from a CSV by its own Create
 * method. CreateInstance must run before Get returns anything. The tables stay null until one of
 * the three Load methods fills them: LoadCsvUIO sets mUIOFileList and mLoading, LoadCsvMain sets
 * the bulk of the tables, and LoadCsvFreeTalk sets free talk alone. SearchKitchen then reads the
 * loaded interior table.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VelteRo
{
    public class MasterData
    {
        /// <summary>
        /// This is null until CreateInstance is called, and Get simply returns it, so callers
        /// before that point see null.
        /// </summary>
        private static MasterData masterData_ = null;

        /// <summary>
        /// The constructor is private, so CreateInstance is the only way an instance is made.
        /// </summary>
        private MasterData()
        {
        }

        public static MasterData Get()
        {
            // Returns whatever CreateInstance last stored, without creating an instance on demand.
            return masterData_;
        }

        public static void CreateInstance()
        {
            // Each call replaces the holder with an empty one, so tables loaded into the previous
            // instance can no longer be reached through Get and must be loaded again.
            masterData_ = new MasterData();
        }

        /// <summary>
        /// The setters are private, so only the Load methods here assign these properties; each one
        /// stays null until the method that loads it has run.
        /// </summary>
        public MUtility mUtility { get; private set; }
        public MPosition mPosition { get; private set; }
        public MInit mInit { get; private set; }
        public MAvatar mAvatar { get; private set; }
        public MAvatarGroup mAvatarGroup { get; private set; }
        public MChara mChara { get; private set; }
        public MCharaVoice mCharaVoice { get; private set; }
        public MCharaStill mCharaStill { get; private set; }
        public MCharaStory mCharaStory { get; private set; }
        public MCharaFreeTalk mCharaFreeTalk { get; private set; }
        public MCard mCard { get; private set; }
        public MCardUnit mCardUnit { get; private set; }
        public MCardLimitOver mCardLimitOver { get; private set; }
        public MCardOverItem mCardOverItem { get; private set; }
        public MCardAuto mCardAuto { get; private set; }
        public MExp mExp { get; private set; }
        public MCharaExp mCharaExp { get; private set; }
        public MSkill mSkill { get; private set; }
        public MItem mItem { get; private set; }
        public MFood mFood { get; private set; }
        public MFoodMaterial mFoodMaterial { get; private set; }
        public MFoodGrow mFoodGrow { get; private set; }
        public MFoodGroup mFoodGroup { get; private set; }
        public MFoodOrder mFoodOrder { get; private set; }
        public MFoodCutlery mFoodCutlery { get; private set; }
        public MClient mClient { get; private set; }
        public MDanceClient mDanceClient { get; private set; }
        public MStory mStory { get; private set; }
        public MShortStory mShortStory { get; private set; }
        public MShortStoryMaterial mShortStoryMaterial { get; private set; }
        public MCharaModel mCharaModel { get; private set; }
        public MDance mDance { get; private set; }
        public MDanceMusic mDanceMusic { get; private set; }
        public MDanceVoice mDanceVoice { get; private set; }
        public MInterior mInterior { get; private set; }
        public MInteriorGroup mInteriorGroup { get; private set; }
        public MInteriorFigureType mInteriorFigureType { get; private set; }
        public MKitchen mKitchen { get; private set; }
        public MShopSize mShopSize { get; private set; }
        public MGachaGoods mGachaGoods { get; private set; }
        public MGachaDetail mGachaDetail { get; private set; }
        public MGachaDrop mGachaDrop { get; private set; }
        public MLoginBonusPrize mLoginBonusPrize { get; private set; }
        public MMission mMission { get; private set; }
        public MMissionReward mMissionReward { get; private set; }
        public MStorageGroup mStorageGroup { get; private set; }
        public MFriendTab mFriendTab { get; private set; }
        public MMessageType mMessageType { get; private set; }
        public MEvent mEvent { get; private set; }
        public MEventShop mEventShop { get; private set; }
        public MEventReward mEventReward { get; private set; }
        public MEventStory mEventStory { get; private set; }
        public MEventFood mEventFood { get; private set; }
        public MEventBoostCard mEventBoostCard { get; private set; }
        public MJitan mJitan { get; private set; }
        public MTrade mTrade { get; private set; }
        public MPayment mPayment { get; private set; }
        public MPaymentOmake mPaymentOmake { get; private set; }
        public MCommonIcon mCommonIcon { get; private set; }
        /// <summary>
        /// The BGM and SE lists share the MSoundList type and differ only in the file name passed
        /// to Create.
        /// </summary>
        public MSoundList mBgmList { get; private set; }
        public MSoundList mSeList { get; private set; }
        public MUIOFileList mUIOFileList { get; private set; }
        public MUIOBgList mUIOBgList { get; private set; }
        public MLoading mLoading { get; private set; }

        /// <summary>
        /// Loads only mUIOFileList and mLoading and leaves the other tables untouched, so it can
        /// run without LoadCsvMain.
        /// </summary>
        public void LoadCsvUIO()
        {
            mUIOFileList = MUIOFileList.Create();
            mLoading = MLoading.Create();
        }

        /// <summary>
        /// Assigns every table property except mUIOFileList, mLoading and mCharaFreeTalk, including
        /// mUIOBgList; calling it again builds all of them afresh.
        /// </summary>
        public void LoadCsvMain()
        {
            // Tables are built one after another in this order; if a Create throws, the remaining
            // tables keep their previous values.
            mUtility = MUtility.Create();
            mPosition = MPosition.Create();
            mInit = MInit.Create();

            mAvatar = MAvatar.Create();
            mAvatarGroup = MAvatarGroup.Create();
            mChara = MChara.Create();
            mCharaVoice = MCharaVoice.Create();
            mCharaStill = MCharaStill.Create();
            mCharaStory = MCharaStory.Create();
            mCard = MCard.Create();
            mCardUnit = MCardUnit.Create();
            mCardLimitOver = MCardLimitOver.Create();
            mCardOverItem = MCardOverItem.Create();
            mCardAuto = MCardAuto.Create();

            mCharaExp = MCharaExp.Create();
            mSkill = MSkill.Create();
            mItem = MItem.Create();

            mFood = MFood.Create();
            mFoodMaterial = MFoodMaterial.Create();
            mFoodGrow = MFoodGrow.Create();
            mFoodGroup = MFoodGroup.Create();
            mFoodOrder = MFoodOrder.Create();
            mFoodCutlery = MFoodCutlery.Create();

            //基本ここで作成。特異なシーンで外す
            mClient = MClient.Create();
            mDanceClient = MDanceClient.Create();

            mExp = MExp.Create();

            mStory = MStory.Create();
            mShortStory = MShortStory.Create();
            mShortStoryMaterial = MShortStoryMaterial.Create();

            mCharaModel = MCharaModel.Create();
            mDance = MDance.Create();
            mDanceMusic = MDanceMusic.Create();
            mDanceVoice = MDanceVoice.Create();

            mInterior = MInterior.Create();
            // MInteriorFigureType is constructed directly rather than through a Create method.
            mInteriorFigureType = new MInteriorFigureType();
            mInteriorGroup = MInteriorGroup.Create();
            mKitchen = MKitchen.Create();
            mShopSize = MShopSize.Create();

            mGachaGoods = MGachaGoods.Create();
            mGachaDetail = MGachaDetail.Create();
            mGachaDrop = MGachaDrop.Create();
            mLoginBonusPrize = MLoginBonusPrize.Create();
            mMission = MMission.Create();
            mMissionReward = MMissionReward.Create();

            mStorageGroup = MStorageGroup.Create();
            mFriendTab = MFriendTab.Create();

            mMessageType = MMessageType.Create();

            mEvent = MEvent.Create();
            mEventReward = MEventReward.Create();
            mEventShop = MEventShop.Create();
            mEventStory = MEventStory.Create();
            mEventFood = MEventFood.Create();
            mEventBoostCard = MEventBoostCard.Create();
            mJitan = MJitan.Create();

            mTrade = MTrade.Create();

            mPayment = MPayment.Create();
            mPaymentOmake = MPaymentOmake.Create();

            mCommonIcon = MCommonIcon.Create();

            // The same loader reads two different files, giving two separate MSoundList instances.
            mBgmList = MSoundList.Create(FileName.bgmListCsv);
            mSeList = MSoundList.Create(FileName.seListCsv);

            mUIOBgList = MUIOBgList.Create();
        }

        /// <summary>
        /// Free talk is loaded only here, so mCharaFreeTalk stays null unless this is called,
        /// independently of LoadCsvMain.
        /// </summary>
        public void LoadCsvFreeTalk()
        {
            mCharaFreeTalk = MCharaFreeTalk.Create();
        }

        /// <summary>
        /// Scans the interior records in dictionary enumeration order and returns the first whose
        /// kitchen_id matches. mInterior must already be loaded by LoadCsvMain, otherwise the loop
        /// throws a NullReferenceException.
        /// </summary>
        public MInterior.One SearchKitchen(int kitchen_id)
        {
            foreach (KeyValuePair<int, MInterior.One> pair in mInterior.dict)
            {
                if (pair.Value.kitchen_id == kitchen_id)
                {
                    return pair.Value;
                }
            }
            // Null here means no interior has that kitchen_id, so callers must check the result.
            return null;
        }
    }
}
