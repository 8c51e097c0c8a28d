/*
 * Plays the reward presentation for each mission id queued in ServerFlag.clear_mission, one reward
 * at a time. Awake boots the root when that has not happened yet, and otherwise caches the master
 * data that Drive reads. Drive works on a copy of the queue and looks each id up in the mission
 * and reward masters. For every reward it creates a GetItemEffect sub-scene, configures it by
 * reward kind, waits for it to finish and releases it, then removes the id from the shared queue.
 * Release frees any effect still tracked in subScenes_, for example when Drive is cut short.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;


namespace VelteRo
{
    /// @brief ミッションクリア処理.
    public class MissionClear : SubScene
    {
        //=========================================================================
        // [CYCLE]
        //=========================================================================
        /// コンストラクタ.
        public MissionClear()
        {
        }


        /// サブシーンの解放処理.
        private void ReleaseSubScenes()
        {
            // Frees every effect that Drive created but has not yet released itself.
            SubScene.ReleaseSubScene(subScenes_);
        }

        /// [MonoBehaviour]初期化.
        private void Awake()
        {
            // When root boot has not run, RootBoot is started and the method returns before
            // masterData_ is assigned.
            if (Root.IsRootBoot() == false)
            {
                //RootBootを通っていない場合は強制実行
                Root.RootBoot();
                return;
            }

            masterData_ = MasterData.Get();
        }

        /// 駆動処理.
        public override IEnumerator Drive()
        {
            // Iterates over a copy because ids are removed from ServerFlag.clear_mission inside
            // the loop; removing from a List while enumerating it makes the enumerator throw
            // InvalidOperationException.
            List<int> clearMission = new List<int>();
            clearMission.AddRange(ServerFlag.clear_mission);

            foreach (int mission_id in clearMission)
            {
                MMission.One mission = masterData_.mMission.Get(mission_id);
                // Ids missing from the mission master are skipped and stay in
                // ServerFlag.clear_mission, because the removal at the end of the loop body is
                // never reached.
                if (mission == null)
                {
                    continue;
                }

                List<MMissionReward.One> rewards = masterData_.mMissionReward.Get(mission_id);
                foreach (MMissionReward.One reward in rewards)
                {
                    GameObject obj = SubScene.Create(SubScene.Name.GetItemEffect);
                    GetItemEffect script = obj.GetComponent<GetItemEffect>();
                    // Tracked so that Release can free the effect if the scene is torn down while
                    // it is still playing.
                    subScenes_.Add(script);

                    // An everyday login mission with a dia reward uses the login-bonus
                    // presentation and raises the notice flag instead of showing a titled reward.
                    if (mission.type == MMission.Type.EVERYDAY && mission.task == MMission.Task.Login_login && 0 < reward.dia)
                    {
                        script.GetLoginBonus(reward.dia);
                        ServerFlag.Notice(true);

                    }
                    else
                    {
                        string title = string.Format("{0}を達成しました", mission.name);

                        // Only the first positive field in this order is presented: money, dia,
                        // card, avatar, interior, food, item. For example, a reward with money 100
                        // and card_id 5 shows only the money.
                        if (0 < reward.money)
                        {
                            script.GetMoney(title, reward.money);
                        }
                        else if (0 < reward.dia)
                        {
                            script.GetDia(title, reward.dia);
                        }
                        else if (0 < reward.card_id)
                        {
                            script.GetCard(title, reward.card_id);
                        }
                        else if (0 < reward.avatar_id)
                        {
                            script.GetAvatar(title, reward.avatar_id);
                        }
                        else if (0 < reward.interior_id)
                        {
                            script.GetInterior(title, reward.interior_id, reward.interior_num);
                        }
                        else if (0 < reward.food_id)
                        {
                            script.GetFood(title, reward.food_id, reward.food_num);
                        }
                        else if (0 < reward.item_id)
                        {
                            script.GetItem(title, reward.item_id, reward.item_num);
                        }
                        else
                        {
                            // A reward with no positive field gets no presentation: its effect is
                            // released at once and the loop moves on to the next reward.
                            subScenes_.Remove(script);
                            SubScene.ReleaseSubScene(script);

                            continue;
                        }
                    }

                    // Waits for this effect to finish before releasing it, so the rewards appear
                    // one after another.
                    yield return script.Drive();

                    subScenes_.Remove(script);
                    SubScene.ReleaseSubScene(script);
                }

                // The id leaves the shared queue only after all of its rewards have been handled.
                ServerFlag.clear_mission.Remove(mission_id);
            }
        }

        /// 解放処理.
        public override void Release()
        {
            ReleaseSubScenes();
        }

        //=========================================================================
        // [DATA]
        //=========================================================================
        private MasterData masterData_ = null;                      ///< マスターデータ.
        private List<SubScene> subScenes_ = new List<SubScene>();   ///< サブシーン.
    }
}
