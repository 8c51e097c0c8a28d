/*
 * Base character behaviour that wraps a CharaModel for body and face motions, switches Rigidbody
 * mass presets, keeps a screen-space text balloon and name plate following the character, and
 * walks it across a grid. Init must run first to fetch the data singletons, disable colliders and
 * find the Rigidbody. SetCamera and SetBalloonParent must precede CreateTextBalloon or
 * CreateNamePlate, which otherwise create nothing. CheckWalkRoot or CheckWalkRandomRoot fill
 * walkRoot_ with direction codes from an area cost map, and the NextWalk methods apply them to
 * targetPosition_.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;
using System.Collections.Generic;

namespace VelteRo
{
    public class Avatar : MonoBehaviour
    {
        protected UserData userData_;
        protected MaterialData materialData_;
        protected MasterData masterData_;
        protected MUtility mUtility_;

        protected Camera camera_;

        protected Rigidbody rigidBody_;
        /// <summary>
        /// Filled only in Init with the BoxCollider on this same object, if there is one;
        /// SetCollider toggles every entry.
        /// </summary>
        private List<BoxCollider> collider_ = new List<BoxCollider>();
        
        protected CharaModel model_ = new CharaModel();

        /// <summary>
        /// When set, OnEnableExec restarts this enumerator on re-enable. Unity stops coroutines
        /// when the object is deactivated, and restarting the same enumerator continues from its
        /// last yield.
        /// </summary>
        protected IEnumerator coroutine_;
        protected bool isSuspend_ = false;

        protected GameObject textBalloon_;
        protected RectTransform balloonParent_;
        public delegate Vector3 ConvertPosition(Vector3 worldPos);
        /// <summary>
        /// Maps a world position to the position used for UI objects under balloonParent_; while it
        /// is null, balloons and name plates are neither created nor moved.
        /// </summary>
        protected ConvertPosition convertPosition = null;

        protected GameObject namePlate_;

        protected AreaObject areaObject_;
        /// <summary>
        /// Center of the goal cell, so cell (4, 7) gives (4.5, 0, 7.5); NextWalkSitRoot snaps to it
        /// on the final step.
        /// </summary>
        protected Vector3 targetLastPosition_ = new Vector3();
        /// <summary>
        /// Direction code read only by NextWalkSitRoot to push the final spot 0.3 units: 0 is +z, 1
        /// is +x, 2 is -z, 3 is -x.
        /// </summary>
        protected int targetLastRotate_ = 0;
        /// <summary>
        /// Current waypoint in local grid coordinates; the walk methods move it one cell per
        /// direction code.
        /// </summary>
        protected Vector3 targetPosition_ = new Vector3();
        /// <summary>
        /// Route as direction codes: 0 moves -z, 1 moves -x, 2 moves +z and 3 moves +x; other
        /// values move nothing.
        /// </summary>
        protected List<int> walkRoot_ = new List<int>();
        /// <summary>
        /// Index of the next unread entry in walkRoot_ for NextWalkRoot and NextWalkSitRoot.
        /// </summary>
        protected int walkRootStep_ = 0;
        protected float moveSpeed_ = 0;

        ///////////////////////////////////////////////////////////////////////
        // アバターで共通の部分
        public int client_id { get; protected set; }
        public int chara_id { get; protected set; }
        public int user_id { get; protected set; }

        ///////////////////////////////////////////////////////////////////////
        // 座る時の加重
        protected void SetRigidBodyWalkIn()
        {
            // Four presets (this one, Walk, Default and Dash) freeze vertical position and all
            // rotation, and differ only in mass: 250 here, then 50, 200 and 300.
            rigidBody_.mass = 250.0f;
            rigidBody_.constraints = RigidbodyConstraints.FreezePositionY |
                                        RigidbodyConstraints.FreezeRotationX |
                                        RigidbodyConstraints.FreezeRotationY |
                                        RigidbodyConstraints.FreezeRotationZ;
        }

        // 歩行時の加重
        protected void SetRigidBodyWalk()
        {
            rigidBody_.mass = 50.0f;
            rigidBody_.constraints = RigidbodyConstraints.FreezePositionY |
                                        RigidbodyConstraints.FreezeRotationX |
                                        RigidbodyConstraints.FreezeRotationY |
                                        RigidbodyConstraints.FreezeRotationZ;
        }

        // 通常移動時の加重
        protected void SetRigidBodyDefault()
        {
            rigidBody_.mass = 200.0f;
            rigidBody_.constraints = RigidbodyConstraints.FreezePositionY |
                                        RigidbodyConstraints.FreezeRotationX |
                                        RigidbodyConstraints.FreezeRotationY |
                                        RigidbodyConstraints.FreezeRotationZ;
        }

        // ダッシュ時の加重
        protected void SetRigidBodyDash()
        {
            rigidBody_.mass = 300.0f;
            rigidBody_.constraints = RigidbodyConstraints.FreezePositionY |
                                        RigidbodyConstraints.FreezeRotationX |
                                        RigidbodyConstraints.FreezeRotationY |
                                        RigidbodyConstraints.FreezeRotationZ;
        }

        // スタン時の加重
        protected void SetRigidBodyNoMove()
        {
            rigidBody_.mass = 500.0f;
            // Unlike the other presets, this one also freezes X and Z position, so physics cannot
            // move the body on any axis.
            rigidBody_.constraints = RigidbodyConstraints.FreezeRotation |
                                        RigidbodyConstraints.FreezePositionX |
                                        RigidbodyConstraints.FreezePositionY |
                                        RigidbodyConstraints.FreezePositionZ;
        }

        protected void SetPosition(Vector3 pos)
        {
            // A Rigidbody's position is in world space while the fallback writes localPosition;
            // the two agree only when the parent has no offset, rotation or scale.
            if (null != rigidBody_)
            {
                rigidBody_.position = pos;
            }
            else
            {
                transform.localPosition = pos;
            }
        }

        protected void Forward(float speed)
        {
            if (null != rigidBody_)
            {
                // Moves speed units along the facing direction in a single jump, with no
                // interpolation.
                rigidBody_.position += transform.forward * speed;
            }
            else
            {
                transform.localPosition += transform.forward * speed;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //  ゲット系
        public bool isInit { get; protected set; }

        /////////////////////////////////////////////////////////////////////
        //  イニシャル
        public void Init()
        {
            // マスターの情報取得
            userData_ = UserData.Get();
            materialData_ = MaterialData.Get();
            masterData_ = MasterData.Get();
            mUtility_ = masterData_.mUtility;

            // コライダ関係
            var collider1 = GetComponent<BoxCollider>();
            // Colliders start disabled until a caller passes true to SetCollider.
            if (null != collider1)
            {
                collider_.Add(collider1);
            }
            SetCollider(false);

            rigidBody_ = GetComponent<Rigidbody>();

            // isInit stays false until a LoadAvatar coroutine completes.
            isInit = false;
            isSuspend_ = false;
        }

        ///////////////////////////////////////////////////////////////////////
        //  表示系

        public void SetCamera( Camera camera )
        {
            camera_ = camera;
        }
        public void SetBalloonParent( RectTransform parent, ConvertPosition _convertPosition )
        {
            balloonParent_ = parent;
            convertPosition = _convertPosition;
        }

        ///////////////////////////////////////////////////////////////////////
        //  解放
        public virtual void Release()
        {
            // Coroutines are stopped before the model is released, so none of them keeps driving
            // it afterwards.
            StopAllCoroutines();

            model_.Release();

            ReleaseTextBalloon();
            ReleaseNamePlate();
        }

        protected virtual void LateUpdate()
        {
            // Runs after every Update, so the balloon and plate use this frame's final avatar
            // position.
            UpdateTextBalloon();
            UpdateNamePlate();
        }

        ///////////////////////////////////////////////////////////////////////
        //  中断制御
        void OnEnable()
        {
            OnEnableExec();
        }
        protected virtual void OnEnableExec()
        {
            // エラー回避
            if (null != coroutine_)
            {
                StartCoroutine(coroutine_);
            }
        }

        public virtual void Suspend()
        {
            // The flag makes repeated Suspend calls no-ops, so model_.Suspend runs once per
            // suspension.
            if (isSuspend_)
            {
                return;
            }
            isSuspend_ = true;

            model_.Suspend();
        }

        public virtual void Resume()
        {
            if (!isSuspend_)
            {
                return;
            }
            // While the object is inactive, Resume is refused and isSuspend_ stays true, so a
            // later Resume after reactivation still resumes the model.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            isSuspend_ = false;

            model_.Resume();
        }

        // モーション
        public void Play( string motion )
        {
            // This method and the motion methods that follow forward directly to model_ with no
            // checks.
            model_.Play( motion );
        }

        public void CrossFade( string motion, float transitionDuration = 0.1f )
        {
            model_.CrossFade( motion, transitionDuration );
        }
        public void PlayStartTime( string motion, float normalizedTime = 0 )
        {
            model_.PlayStartTime( motion, normalizedTime );
        }

        // モーション名チェック
        public bool IsMotionName( string motion_name )
        {
            return model_.IsMotionName( motion_name );
        }

        // モーションが終わったかチェック
        public bool IsMotionEnd()
        {
            return model_.IsMotionEnd();
        }

        // モーションスピード変更
        public void AnimationSpeed( float speed )
        {
            model_.AnimationSpeed( speed );
        }

        // モーションステートの再構築
        public void ChangeAnimation( RuntimeAnimatorController anim )
        {
            model_.ChangeAnimation( anim );
        }

        // 表情モーション
        public void FacePlay( string motion )
        {
            model_.FacePlay( motion );
        }
        public void FacePlayStartTime( string motion, float normalizedTime = 0 )
        {
            model_.FacePlayStartTime( motion, normalizedTime );
        }

        // モーション名チェック
        public bool IsFaceMotionName( string motion_name )
        {
            return model_.IsFaceMotionName( motion_name );
        }

        // モーションが終わったかチェック
        public bool IsFaceMotionEnd()
        {
            return model_.IsFaceMotionEnd();
        }

        // モーションスピード変更
        public void FaceAnimationSpeed( float speed )
        {
            model_.FaceAnimationSpeed( speed );
        }

        ///////////////////////////////////////////////////////////////////////
        //  コライダ制御
        protected virtual void SetCollider(bool isActive)
        {
            // Sets enabled on every collected collider; with an empty list nothing changes.
            if (null != collider_)
            {
                foreach (var c in collider_)
                {
                    c.enabled = isActive;
                }
            }
        }

        ///////////////////////////////////////////////////////////////////////
        //  タグ制御
        protected virtual void SetTag(string tag)
        {
            gameObject.tag = tag;
        }

        ///////////////////////////////////////////////////////////////////////
        //  レイヤー制御
        protected virtual void SetLayer(int layer)
        {
            gameObject.layer = layer;
            // The model receives the same layer, so the loaded model's objects match this one.
            model_.SetLayer(layer);
        }
        
        ///////////////////////////////////////////////////////////////////////
        //  テキスト風船制御
        public virtual void CreateTextBalloon(string text)
        {
            // Any existing balloon is destroyed first, so at most one exists per avatar, even if
            // creation then bails out.
            ReleaseTextBalloon();

            if (null == convertPosition)
            {
                return;
            }

            if (null == camera_)
            {
                return;
            }

            // Instantiates balloon entry 0 from MaterialData and parents it under balloonParent_.
            textBalloon_ = Util.InstantiateGameObject( materialData_.GetTextBalloon(0) );
            textBalloon_.transform.SetParent(balloonParent_);

            // The prefab must contain this child path with a Text component; otherwise Find
            // returns null and this line throws.
            var mainText = textBalloon_.transform.Find("Balloon/DummyBalloon/Text").GetComponent<Text>();
            mainText.text = text;
        }

        protected virtual void UpdateTextBalloon()
        {
            if (null == textBalloon_ )
            {
                return;
            }

            if (null == convertPosition)
            {
                return;
            }

            if (null == camera_)
            {
                return;
            }

            // Anchors the balloon 2 units above the avatar's pivot, converts that point to UI
            // space each frame, and rescales it from the current camera.
            textBalloon_.transform.position = convertPosition.Invoke(transform.position + new Vector3(0.0f, 2.0f, 0.0f));
            textBalloon_.transform.localScale = Util.ScreenOrthoScaleVector( camera_ );
        }

        public virtual void ReleaseTextBalloon()
        {
            if (null != textBalloon_ )
            {
                Util.DestroyGameObject(textBalloon_);
                textBalloon_ = null;
            }
        }

        public virtual void CreateNamePlate(string name)
        {
            ReleaseNamePlate();

            if (null == convertPosition)
            {
                return;
            }

            if (null == camera_)
            {
                return;
            }

            // The name plate is built in code rather than from a prefab: a 300 by 50 centered rect
            // holding a size 30 Text, with an outline offset of (2, -2), which is right and down.
            namePlate_ = new GameObject();
            namePlate_.transform.SetParent(balloonParent_);
            var rect = namePlate_.AddComponent<RectTransform>();

            rect.sizeDelta = new Vector2(300, 50);
            rect.pivot = new Vector2(0.5f, 0.5f);

            var text = namePlate_.AddComponent<Text>();

            text.alignment = TextAnchor.MiddleCenter;
            text.fontSize = 30;
            text.font = materialData_.GetTextFont( 0 );
            text.color = Util.GetColor(255, 255, 255, 255);
            text.text = name;
            // Excluded from UI raycasts, so the plate does not intercept pointer input.
            text.raycastTarget = false;

            var outline = namePlate_.AddComponent<Outline>();
            outline.effectColor = Util.GetColor( 0, 0, 0, 255 );
            outline.effectDistance = new Vector2(2.0f, -2.0f);
        }

        protected virtual void UpdateNamePlate()
        {
            if (null == namePlate_)
            {
                return;
            }

            if (null == convertPosition)
            {
                return;
            }

            if (null == camera_)
            {
                return;
            }

            // Sits 0.2 units below the avatar's pivot, so it appears under the character while the
            // balloon is above.
            namePlate_.transform.position = convertPosition.Invoke(transform.position + new Vector3(0.0f, -0.2f, 0.0f));
            namePlate_.transform.localScale = Util.ScreenOrthoScaleVector( camera_ );
        }

        public virtual void ReleaseNamePlate()
        {
            if (null != namePlate_)
            {
                Util.DestroyGameObject(namePlate_);
                namePlate_ = null;
            }
        }

        public virtual void BalloonSortOrder( ref int index )
        {
            // Both the balloon and the name plate must exist. Each call takes two sibling slots:
            // index 4 puts the balloon at 4 and the plate at 5, and leaves index at 6 for the next
            // avatar.
            textBalloon_.transform.SetSiblingIndex(index++);
            namePlate_.transform.SetSiblingIndex(index++);
        }

        // ランダムでランダムポイントに移動する
        protected bool CheckWalkRandomRoot()
        {
            // The cost map is built from the avatar's current cell; a maxCost of 1 or less makes
            // the method give up.
            var cost = areaObject_.CreateCostMap(intPosX, intPosZ);

            var maxCost = cost.maxCost;

            if (maxCost <= 1)
            {
                return false;
            }

            // Picks a cost band by how far the area reaches: above 20 gives 6 to 8, 11 to 20 gives
            // 4 to 6, and anything else gives 2 to maxCost. For example, maxCost 15 accepts costs
            // 4, 5 and 6.
            var minCost = 2;
            var maxCost2 = 8;
            if (20 < maxCost)
            {
                minCost = 6;
                maxCost2 = 8;
            }
            else if (10 < maxCost)
            {
                minCost = 4;
                maxCost2 = 6;
            }
            else
            {
                minCost = 2;
                maxCost2 = maxCost;
            }

            var costList = new List<Position>();
            for (var z = 0; z < areaObject_.size_z; ++z)
            {
                for (var x = 0; x < areaObject_.size_x; ++x)
                {
                    // Scans every cell row by row and keeps those whose cost lies inside the band,
                    // inclusive.
                    if (minCost <= cost.costMap[z, x] && cost.costMap[z, x] <= maxCost2)
                    {
                        costList.Add(new Position(x, z));
                    }
                }
            }

            if (costList.Count <= 0)
            {
                return false;
            }

            // Chooses one candidate at random through Util.RandInt over the list's index range.
            var position = costList[Util.RandInt(0, costList.Count - 1)];

						var targetX = position.x;
						var targetZ = position.z;

						targetLastPosition_ = new Vector3(targetX + 0.5f, 0.0f, targetZ+0.5f);

						// The route is traced from the chosen cell on the map built from the
						// current cell, then passed to AreaSetting.ReverseWalkRoot. Unlike
						// CheckWalkRoot, this leaves walkRootStep_ and targetPosition_ as they
						// are.
						walkRoot_ = cost.WalkRoot(targetX, targetZ);
						if (walkRoot_.Count <= 1)
						{
								return false;
						}

						AreaSetting.ReverseWalkRoot(walkRoot_);

						return true;
        }

        // 移動できるかチェック
        protected bool CheckWalkRoot(int targetX, int targetZ)
        {
            // Resets progress and starts the waypoint at the current cell's center, so each
            // direction code moves it one whole cell from there.
            walkRootStep_ = 0;
            walkRoot_.Clear();

            targetPosition_ = centerPos;

            {
                var x = intPosX;
                var z = intPosZ;
                // Standing on the target cell already counts as no route.
                if (x == targetX && z == targetZ)
                {
                    return false;
                }
            }
            // Here the map is built from the target and the route is traced from the current cell,
            // the reverse of CheckWalkRandomRoot, so no reversal follows.
            var costMap = areaObject_.CreateCostMap(targetX, targetZ);
            {
                var maxCost = costMap.maxCost;

                if (maxCost <= 1)
                {
                    return false;
                }
            }

            targetLastPosition_ = new Vector3(targetX + 0.5f, 0.0f, targetZ+0.5f);

            walkRoot_ = costMap.WalkRoot(intPosX, intPosZ);

            // Succeeds only when the route has at least two entries.
            return (1 < walkRoot_.Count);
        }

        // 次の歩行ルートを取得
        protected bool NextWalkRoot()
        {
            // Returns true once the whole route has been consumed; false means targetPosition_
            // holds a new waypoint.
            if (walkRoot_.Count <= walkRootStep_)
            {
                return true;
            }

            // Consumes a straight run of equal codes in one call but always leaves the last entry
            // for its own call. For example, [2, 2, 1, 1] moves +2 z, then -1 x, then -1 x, and
            // then returns true.
            while (true)
            {
                var root = walkRoot_[walkRootStep_];
                walkRootStep_++;

                if (root == 0)
                {
                    targetPosition_ -= new Vector3(0.0f, 0.0f, 1.0f);
                }
                else if (root == 1)
                {
                    targetPosition_ -= new Vector3(1.0f, 0.0f, 0.0f);
                }
                else if (root == 2)
                {
                    targetPosition_ += new Vector3(0.0f, 0.0f, 1.0f);
                }
                else if (root == 3)
                {
                    targetPosition_ += new Vector3(1.0f, 0.0f, 0.0f);
                }

                if (walkRoot_.Count <= (walkRootStep_ + 1))
                {
                    break;
                }
                if (root != walkRoot_[walkRootStep_])
                {
                    break;
                }
            }
            return false;
        }

        // 次の歩行ルートを取得
        protected IEnumerator NextWalkRootActive(int startIndex, float speed)
        {
            // Unlike NextWalkRoot, this coroutine walks the route from startIndex on its own: each
            // code moves targetPosition_ immediately, then it waits about speed seconds before the
            // next code.
            var index = startIndex;
            var wait = speed;

            while (index < walkRoot_.Count)
            {
                var vector = walkRoot_[index];

                if (vector == 0)
                {
                    targetPosition_ -= new Vector3(0.0f, 0.0f, 1.0f);
                }
                else if (vector == 1)
                {
                    targetPosition_ -= new Vector3(1.0f, 0.0f, 0.0f);
                }
                else if (vector == 2)
                {
                    targetPosition_ += new Vector3(0.0f, 0.0f, 1.0f);
                }
                else if (vector == 3)
                {
                    targetPosition_ += new Vector3(1.0f, 0.0f, 0.0f);
                }

                // The wait lasts at least one frame even when speed is zero or less, and leftover
                // time is not carried over, so steps never come faster than one per frame.
                while (true)
                {
                    yield return null;
                    wait -= Time.deltaTime;
                    if (wait <= 0.0f)
                    {
                        wait = speed;
                        index++;
                        break;
                    }
                }
            }
        }

        // 次の歩行ルートを取得
        protected bool NextWalkSitRoot()
        {
            // Returns true once the route is used up, as NextWalkRoot does.
            if (walkRoot_.Count <= walkRootStep_)
            {
                return true;
            }

            // The final entry is not applied as a direction. Instead the waypoint snaps to the
            // goal cell's center and, for a positive user_id, is pushed 0.3 along
            // targetLastRotate_. For example, goal (4.5, 0, 7.5) with rotate 0 becomes (4.5, 0,
            // 7.8).
            if (walkRoot_.Count <= (walkRootStep_ + 1))
            {
                walkRootStep_++;
                
                targetPosition_ = new Vector3(targetLastPosition_.x, 0.0f, targetLastPosition_.z);
                
                if ( 0 < user_id )
                {
                    // プレイヤーの場合、ラインからちょっと奥に
                    if ( targetLastRotate_ == 0 )
                        targetPosition_ += new Vector3( 0.0f, 0.0f, 0.3f ); 
                    else if ( targetLastRotate_ == 1 )
                        targetPosition_ += new Vector3( 0.3f, 0.0f, 0.0f );
                    else if ( targetLastRotate_ == 2 )
                        targetPosition_ -= new Vector3( 0.0f, 0.0f, 0.3f ); 
                    else if ( targetLastRotate_ == 3 )
                        targetPosition_ -= new Vector3( 0.3f, 0.0f, 0.0f );
                }

                return false;
            }

            // Same run-collapsing as NextWalkRoot; the loop always stops before the final entry,
            // which is left for the branch above.
            while (true)
            {
                var root = walkRoot_[walkRootStep_];
                walkRootStep_++;

                if (root == 0)
                {
                    targetPosition_ -= new Vector3(0.0f, 0.0f, 1.0f);
                }
                else if (root == 1)
                {
                    targetPosition_ -= new Vector3(1.0f, 0.0f, 0.0f);
                }
                else if (root == 2)
                {
                    targetPosition_ += new Vector3(0.0f, 0.0f, 1.0f);
                }
                else if (root == 3)
                {
                    targetPosition_ += new Vector3(1.0f, 0.0f, 0.0f);
                }

                if (walkRoot_.Count <= (walkRootStep_ + 1))
                {
                    break;
                }
                if (root != walkRoot_[walkRootStep_])
                {
                    break;
                }
            }
            return false;
        }

        // 向きをターゲットの方向に向ける
        protected void LookAt(Vector3 pos)
        {
            // Converts pos with the area's GlobalPosition first; Transform.LookAt can also tilt
            // the avatar if the point is not at its height.
            areaObject_.GlobalPosition(ref pos);
            transform.LookAt(pos);
        }

        // 向きをターゲットの方向に向ける
        protected void LookAtSlowOne(Vector3 pos, float rotate = 5.0f)
        {
            // Finds the desired yaw by calling LookAt and reading the angles, then restores the
            // old rotation before turning gradually.
            var before = transform.localEulerAngles;
            areaObject_.GlobalPosition(ref pos);
            transform.LookAt(pos);

            var target = transform.localEulerAngles;
            transform.localEulerAngles = before;

            if (target.y != before.y)
            {
                var sub = target.y - before.y;

                // Normalizes the difference into 0 to 360, so values below 180 turn positive and
                // the rest turn negative along the shorter way. For example, from 350 to 10, -340
                // becomes 20 and the yaw increases.
                while (sub < 0.0f)
                {
                    sub += 360.0f;
                }
                while (360.0f < sub)
                {
                    sub -= 360.0f;
                }

                if (sub < 180.0f)
                {
                    Vector3 newAng = new Vector3(before.x, before.y, before.z);
                    newAng.y += rotate;
                    transform.localEulerAngles = newAng;
                    // One call turns at most rotate degrees. Once the target is within reach, it
                    // snaps to the exact target yaw with x and z zeroed.
                    if (sub <= rotate)
                    {
                        transform.localEulerAngles = new Vector3(0.0f, target.y, 0.0f);
                    }
                }
                else
                {
                    float sub2 = 360.0f - sub;
                    Vector3 newAng = new Vector3(before.x, before.y, before.z);
                    newAng.y -= rotate;
                    transform.localEulerAngles = newAng;
                    if ( sub2 <= rotate )
                    {
                        transform.localEulerAngles = new Vector3(0.0f, target.y, 0.0f);
                    }
                }
            }
        }

        // 向きをターゲットの方向に向ける
        protected IEnumerator LookAtSlow(Vector3 pos, float speed = 1.0f)
        {
            // Coroutine version that turns at 360 × speed degrees per second, so 90 degrees at
            // speed 1 takes about a quarter second; it ends with x and z zeroed and the yaw set
            // exactly.
            var before = transform.localEulerAngles;
            areaObject_.GlobalPosition(ref pos);
            transform.LookAt(pos);

            var angle = transform.localEulerAngles.y;
            transform.localEulerAngles = before;

            if (angle != before.y)
            {
                var sub = angle - before.y;

                while (sub < 0.0f)
                {
                    sub += 360.0f;
                }
                while (360.0f < sub)
                {
                    sub -= 360.0f;
                }

                if (sub < 180.0f)
                {
                    float addY = 0.0f;
                    while (addY < sub)
                    {
                        // While turning, x and z are zeroed at once, unlike the angle-based
                        // overload, which keeps them until its final line.
                        Vector3 newAng = new Vector3(0.0f, before.y, 0.0f);
                        newAng.y += addY;
                        transform.localEulerAngles = newAng;

                        addY += Time.deltaTime * 360.0f * speed;
                        yield return null;
                    }
                }
                else
                {
                    float sub2 = 360.0f - sub;
                    float addY = 0.0f;

                    while (addY < sub2)
                    {
                        Vector3 newAng = new Vector3(0.0f, before.y, 0.0f);
                        newAng.y -= addY;
                        transform.localEulerAngles = newAng;

                        addY += Time.deltaTime * 360.0f * speed;
                        yield return null;
                    }
                }
            }

            transform.localEulerAngles = new Vector3(0.0f, angle, 0.0f);
        }

        // 向きをターゲットの方向に向ける
        protected IEnumerator LookAtSlow(float angle, float speed = 1.0f)
        {
            // Same turn as the position overload but toward a given yaw. For example, from 30 to
            // 300 the difference of 270 exceeds 180, so it turns 90 degrees negative.
            var before = transform.localEulerAngles;

            if (angle != before.y)
            {
                var sub = angle - before.y;

                while (sub < 0.0f)
                {
                    sub += 360.0f;
                }
                while (360.0f < sub)
                {
                    sub -= 360.0f;
                }

                if (sub < 180.0f)
                {
                    float addY = 0.0f;
                    while (addY < sub)
                    {
                        Vector3 newAng = new Vector3(before.x, before.y, before.z);
                        newAng.y += addY;
                        transform.localEulerAngles = newAng;

                        addY += Time.deltaTime * 360.0f * speed;
                        yield return null;
                    }
                }
                else
                {
                    float sub2 = 360.0f - sub;
                    float addY = 0.0f;

                    while (addY < sub2)
                    {
                        Vector3 newAng = new Vector3(before.x, before.y, before.z);
                        newAng.y -= addY;
                        transform.localEulerAngles = newAng;

                        addY += Time.deltaTime * 360.0f * speed;
                        yield return null;
                    }
                }
            }

            transform.localEulerAngles = new Vector3(0.0f, angle, 0.0f);
        }

        // positionまでの位置
        protected float Distance(Vector3 pos)
        {
            // Measured in local coordinates, the same space as the grid helpers below.
            return Vector3.Distance( transform.localPosition, pos );
        }

        public Vector3 centerPos
        {
            // Center of the current cell; intPosX 3 and intPosZ 7 give (3.5, 0, 7.5).
            get {   return new Vector3(intPosX + 0.5f, 0.0f, intPosZ + 0.5f);
            }
        }
        public int intPosX
        {
            // Cell indices come from Util.Floor of the local x and z.
            get { return Util.Floor(transform.localPosition.x); }
        }
        public int intPosZ
        {
            get { return Util.Floor(transform.localPosition.z); }
        }

        protected Vector3 MoveFowardPosition(float speed)
        {
            // Uses world position, unlike the grid helpers, and only computes the point without
            // moving the avatar.
            Vector3 position = new Vector3(transform.position.x, transform.position.y, transform.position.z);
            position = position + (transform.forward * speed);
            return position;
        }

        public IEnumerator LoadAvatar(MonoBehaviour mono, Dictionary<int, int> avatar)
        {
            // Runs model creation on mono and marks isInit only after it finishes. The dictionary
            // overloads call CreatePlayer and the id overloads call CreateDancer; when no setting
            // is given, a new ModelSetting is used.
            yield return mono.StartCoroutine(model_.CreatePlayer(mono, avatar, transform, new CharaModel.ModelSetting()));
            isInit = true;
        }

        public IEnumerator LoadAvatar(MonoBehaviour mono, Dictionary<int, int> avatar, CharaModel.ModelSetting setting)
        {
            yield return mono.StartCoroutine(model_.CreatePlayer(mono, avatar, transform, setting));
            isInit = true;
        }

        public IEnumerator LoadAvatar(MonoBehaviour mono, int avatar_id)
        {
            yield return mono.StartCoroutine(model_.CreateDancer(mono, avatar_id, transform, new CharaModel.ModelSetting()));
            isInit = true;
        }

        public IEnumerator LoadAvatar(MonoBehaviour mono, int avatar_id, CharaModel.ModelSetting setting)
        {
            yield return mono.StartCoroutine(model_.CreateDancer(mono, avatar_id, transform, setting));
            isInit = true;
        }
				public void SetShadowActive(bool isActive)
				{
						if (model_ != null)
						{
								model_.SetShadowActive(isActive);
						}
				}
    }
}
