/*
 * Keeps a fixed pool of story item images under one UI parent and animates them with fades, moves,
 * jumps and swings. init must run first: it builds the slot array and loads the position and size
 * tables from CSV. Each public set* call finds the slot holding the item id, or claims an empty
 * one, and looks up table rows. Only when every lookup succeeds does it create the prefab instance
 * and queue effects on that slot's StoryItemAction. update is called every frame; it advances
 * those effects, writes scale, position and colour to the RectTransform and Image, and frees a
 * slot once its effects ended at zero alpha.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VelteRo
{
    public class StoryItemMgr
    {
        public enum PARAM
        {
            ITEM,
            CMD,
            POS,
            SEC,
            DISTANCE,
            ADD_ITEM,
            MOVE,
            SPEED_TABLE
        }

        /// <summary>
        /// Members take implicit values from 0 in declared order, so inserting one shifts the value
        /// of every member after it.
        /// </summary>
        public enum CMD
        {
            OFF,
            ON,
            MOVE,
            MOVE_FADE_IN,
            MOVE_FADE_OUT,
            FADE_IN,
            FADE_OUT,
            CROSS_FADE,
            SWING_X,
            SWING_Y,
            SWING_STOP,
            JUMP,
            NONE,
            SWING_RAND,
            MOVE_CROSS_FADE
        }

        /// <summary>
        /// obj1 becomes the parent of every created item and obj2 the prefab they are cloned from.
        /// Every slot starts empty, with id_ -1, until a set* call fills it.
        /// </summary>
        public void init(GameObject obj1, GameObject obj2)
        {
            mainItemObj_ = obj1;
            itemPrefab_ = obj2;

            posData_ = StoryItemPosData.create();
            sizeData_ = StoryItemSizeData.create();

            item_ = new StoryItem[StoryUtil.ITEM_NUM];
            for (int i = 0; i < item_.Length; ++i)
            {
                item_[i] = new StoryItem();
                item_[i].init();
            }
        }
        
        /// <summary>
        /// Runs once per frame. Slot order matches array order, and an item whose effects finished
        /// fully transparent is destroyed in the same frame it finished.
        /// </summary>
        public void update()
        {
            for (int i = 0; i < item_.Length; ++i)
            {
                // Empty slots carry id_ -1 after init, so this test skips them.
                if (item_[i].id_ <= 0) continue;
                
                item_[i].update();

                // isDraw_ is cleared by StoryItem.update only when all counted effects have ended
                // and alpha is 0. A finished fade out therefore removes the object and resets the
                // slot.
                if (!item_[i].isDraw_)
                    deleteItem(i);

                StoryUtil.drawDebugText(string.Format("Item Id:{0} Pos:{1}", item_[i].id_, item_[i].posId_));
            }
        }

        /// <summary>
        /// Tears down every slot that still owns an object. Unlike deleteItem alone, it also
        /// destroys the sprite as well as its texture.
        /// </summary>
        public void release()
        {
            for (int i = 0; i < item_.Length; ++i)
            {
                if (item_[i].obj_ != null)
                {
                    Image image = item_[i].obj_.GetComponent<Image>();
                    if (image != null && image.sprite != null)
                    {
                        Util.DestroyAny(image.sprite.texture);
                        Util.DestroyAny(image.sprite);
                    }

                    deleteItem(i);
                }
            }
        }

        /// <summary>
        /// Walks all slots, empty ones included; an empty slot's action was reset by init and so
        /// reports ended. Only fades, moves and jumps keep a slot busy, because swings and random
        /// shakes never hold isAct_ (see StoryItemAction.update).
        /// </summary>
        public bool checkEnd()
        {
            foreach (var i in item_)
            {
                if (!i.action_.checkEnd())
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Linear search for the slot whose id_ equals item. It returns the first match, or -1 when
        /// no slot holds it.
        /// </summary>
        public int getResIndex(int item)
        {
            for (int i = 0; i < item_.Length; ++i)
            {
                if (item_[i].id_ == item)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// First slot whose id_ is negative, which is how init marks a free slot. It returns -1
        /// when the pool of StoryUtil.ITEM_NUM slots is full, and callers then return without doing
        /// anything.
        /// </summary>
        public int getEmptyIndex()
        {
            for (int i = 0; i < item_.Length; ++i)
            {
                if (item_[i].id_ < 0)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Fills slot index with a new prefab instance showing the icon for id. If any slot already
        /// holds id, it returns at once, so a repeated set* keeps the existing object and its
        /// current alpha.
        /// </summary>
        void createItem(int index, int id)
        {

            foreach (var i in item_)
            {
                if (i.id_ == id)
                    return;
            }

            GameObject obj = Util.InstantiateGameObject(itemPrefab_);
            obj.transform.SetParent(mainItemObj_.transform);
            // The object is named after its parent plus the id, e.g. parent "Items" and id 7 give
            // "Items7".
            obj.name = obj.transform.parent.name + id;

            item_[index].isDraw_ = true;
            item_[index].id_ = id;
            item_[index].obj_ = obj;

            Image image = obj.GetComponent<Image>();
            // The sprite may come back null; the size below then stays 0 by 0, so the object has
            // no visible area.
            image.sprite = Util.CreateSpriteCache(FileName.StoryItemIcon(id), FilterMode.Bilinear);
            image.color = new Color(1f, 1f, 1f, 1f);

            int width = 0;
            int height = 0;
            if (image.sprite != null)
            {
                width = image.sprite.texture.width;
                height = image.sprite.texture.height;
            }

            RectTransform rect = obj.GetComponent<RectTransform>();
            // Anchors at the parent's top-left corner with a centred pivot. anchoredPosition is
            // therefore measured from that corner, which is the space setPos writes into.
            image.rectTransform.anchorMin = new Vector2(0f, 1f);
            image.rectTransform.anchorMax = new Vector2(0f, 1f);
            image.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            image.rectTransform.anchoredPosition = new Vector2(0f, 0f);
            image.rectTransform.sizeDelta = new Vector2(width, height);

            // The new item is drawn on top of its siblings and starts fully transparent. The 0.01
            // s fade in makes a plain set() appear almost at once; callers that want a longer fade
            // replace alpha_ right after.
            item_[index].obj_.transform.SetAsLastSibling();
            item_[index].action_.setFadeIn(0.01f);
            item_[index].setColor(new Color(1, 1, 1, 0));
        }

        /// <summary>
        /// Destroys the sprite's texture and the GameObject, then init returns the slot to the
        /// empty state (id_ -1, effects cleared) so getEmptyIndex can hand it out again.
        /// </summary>
        void deleteItem(int index)
        {
            if (item_[index].obj_ != null)
            {
                Image image = item_[index].obj_.GetComponent<Image>();
                if (image != null && image.sprite != null)
                    Util.DestroyAny(image.sprite.texture);
            }
            Util.DestroyGameObject(item_[index].obj_);

            item_[index].init();
        }

        /// <summary>
        /// Moves the item to the last sibling position, so it draws above the other items while a
        /// new effect plays.
        /// </summary>
        void changeItem(int index)
        {
            item_[index].obj_.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Removes the item at once, with no fade. Ids of 0 or below and ids not on screen are
        /// ignored.
        /// </summary>
        public void set(int item)
        {
            if (item <= 0)
                return;

            int index = getResIndex(item);
            if (index < 0)
                return;

            deleteItem(index);
        }

        /// <summary>
        /// Shows item at table position posId. The item reuses its slot if already present,
        /// otherwise takes a free one. All table lookups happen before createItem, so a missing row
        /// leaves the pool untouched.
        /// </summary>
        public void set(int item, int posId)
        {
            if (item <= 0)
                return;

            int index = getResIndex(item);
            if (index < 0)
            {
                index = getEmptyIndex();
                if (index < 0)
                    return;
            }

            StoryItemPosData posData = StoryItemPosData.get(posId, posData_);
            if (posData == null)
                return;

            StoryItemSizeData sizeData = StoryItemSizeData.get(item, sizeData_);
            if (sizeData == null)
                return;

            // For an item already on screen, createItem does nothing and setData snaps it to the
            // new position and scale.
            createItem(index, item);
            item_[index].setData(posData, sizeData);
        }

        /// <summary>
        /// Same path as set(item, posId), but the 0.01 s fade from createItem is replaced by one
        /// lasting sec. setFadeIn always starts from alpha 0, so an item already visible blinks out
        /// and fades back in.
        /// </summary>
        public void setFadeIn(int item, int posId, float sec)
        {
            if (item <= 0)
                return;

            int index = getResIndex(item);
            if (index < 0)
            {
                index = getEmptyIndex();
                if (index < 0)
                    return;
            }

            StoryItemPosData posData = StoryItemPosData.get(posId, posData_);
            if (posData == null)
                return;

            StoryItemSizeData sizeData = StoryItemSizeData.get(item, sizeData_);
            if (sizeData == null)
                return;

            createItem(index, item);
            item_[index].setData(posData, sizeData);
            item_[index].action_.setFadeIn(sec);
        }

        /// <summary>
        /// Fades to alpha 0 over sec. When the fade ends, update sees alpha 0 and deletes the slot.
        /// </summary>
        public void setFadeOut(int item, float sec)
        {
            if (item <= 0)
                return;

            int index = getResIndex(item);
            if (index < 0)
                return;

            changeItem(index);
            item_[index].action_.setFadeOut(sec);
        }

        /// <summary>
        /// item is created in slot outIndex and fades in at addItem's current table position, while
        /// addItem fades out over the same sec. addItem must already be on screen, or nothing
        /// happens.
        /// </summary>
        public void setCrossFade(int item, int addItem, float sec)
        {
            if (item <= 0)
                return;

            int outIndex = getResIndex(item);
            if (outIndex < 0)
            {
                outIndex = getEmptyIndex();
                if (outIndex < 0)
                    return;
            }

            int inIndex = getResIndex(addItem);
            if (inIndex < 0)
                return;

            StoryItemPosData posData = StoryItemPosData.get(item_[inIndex].posId_, posData_);
            if (posData == null)
                return;

            StoryItemSizeData sizeData = StoryItemSizeData.get(item, sizeData_);
            if (sizeData == null)
                return;

            createItem(outIndex, item);
            item_[outIndex].setData(posData, sizeData);
            item_[outIndex].action_.setFadeIn(sec);

            changeItem(inIndex);
            item_[inIndex].action_.setFadeOut(sec);
        }

        /// <summary>
        /// Moves an item already on screen from the table position of its current posId to row
        /// moveId. sizeData is looked up only as an existence check.
        /// </summary>
        public void setMove(int item, int moveId, float sec)
        {
            if (item <= 0)
                return;

            int index = getResIndex(item);
            if (index < 0)
                return;

            // The start point is the table position of the current posId, not the live pos_. A
            // move issued mid-swing or mid-move therefore starts from that row's point.
            StoryItemPosData posData = StoryItemPosData.get(item_[index].getPosId(), posData_);
            if (posData == null)
                return;

            StoryItemPosData posMove = StoryItemPosData.get(moveId, posData_);
            if (posMove == null)
                return;

            StoryItemSizeData sizeData = StoryItemSizeData.get(item, sizeData_);
            if (sizeData == null)
                return;

            changeItem(index);
            // posId_ changes now, before the move plays, so a later command reads the destination
            // row as the item's position.
            item_[index].setMoveData(posMove);
            item_[index].action_.setMove(posData.pos, posMove.pos, sec);
        }

        /// <summary>
        /// Places the item at posId, then fades it in while moving it to moveId, with both effects
        /// lasting sec.
        /// </summary>
        public void setMoveFadeIn(int item, int posId, int moveId, float sec)
        {
            if (item <= 0)
                return;

            int index = getResIndex(item);
            if (index < 0)
            {
                index = getEmptyIndex();
                if (index < 0)
                    return;
            }

            StoryItemPosData posData = StoryItemPosData.get(posId, posData_);
            if (posData == null)
                return;

            StoryItemPosData posMove = StoryItemPosData.get(moveId, posData_);
            if (posMove == null)
                return;

            StoryItemSizeData sizeData = StoryItemSizeData.get(item, sizeData_);
            if (sizeData == null)
                return;

            createItem(index, item);
            item_[index].setData(posData, sizeData);
            item_[index].setMoveData(posMove);
            item_[index].action_.setFadeIn(sec);
            // setData has already snapped pos_ to posData.pos, so the move begins exactly where
            // the item was placed.
            item_[index].action_.setMove(posData.pos, posMove.pos, sec);
        }

        /// <summary>
        /// Moves an item already on screen toward moveId while fading it out. The slot is then
        /// deleted by update when alpha reaches 0.
        /// </summary>
        public void setMoveFadeOut(int item, int moveId, float sec)
        {
            if (item <= 0)
                return;

            int index = getResIndex(item);
            if (index < 0)
                return;

            StoryItemPosData posData = StoryItemPosData.get(item_[index].getPosId(), posData_);
            if (posData == null)
                return;

            StoryItemPosData posMove = StoryItemPosData.get(moveId, posData_);
            if (posMove == null)
                return;

            StoryItemSizeData sizeData = StoryItemSizeData.get(item, sizeData_);
            if (sizeData == null)
                return;

            changeItem(index);
            item_[index].setMoveData(posMove);
            item_[index].action_.setFadeOut(sec);
            item_[index].action_.setMove(posData.pos, posMove.pos, sec);
        }

        /// <summary>
        /// Both items start from addItem's current table position and travel to moveId. item fades
        /// in and addItem fades out, all over sec.
        /// </summary>
        public void setMoveCrossFade(int item, int addItem, int moveId, float sec)
        {
            if (item <= 0)
                return;

            int outIndex = getResIndex(item);
            if (outIndex < 0)
            {
                outIndex = getEmptyIndex();
                if (outIndex < 0)
                    return;
            }

            int inIndex = getResIndex(addItem);
            if (inIndex < 0)
                return;

            StoryItemPosData posData = StoryItemPosData.get(item_[inIndex].getPosId(), posData_);
            if (posData == null)
                return;

            StoryItemPosData posMove = StoryItemPosData.get(moveId, posData_);
            if (posMove == null)
                return;

            StoryItemSizeData sizeData = StoryItemSizeData.get(item, sizeData_);
            if (sizeData == null)
                return;

            createItem(outIndex, item);
            item_[outIndex].setData(posData, sizeData);
            item_[outIndex].setMoveData(posMove);
            item_[outIndex].action_.setFadeIn(sec);
            item_[outIndex].action_.setMove(posData.pos, posMove.pos, sec);

            changeItem(inIndex);
            item_[inIndex].setMoveData(posMove);
            item_[inIndex].action_.setFadeOut(sec);
            item_[inIndex].action_.setMove(posData.pos, posMove.pos, sec);
        }

        /// <summary>
        /// distance is the full swing span. Half of it is used on each side of the current x (see
        /// StoryItemActionSwing.set).
        /// </summary>
        public void setSwingX(int item, int distance, float sec)
        {
            if (item <= 0)
                return;

            int index = getResIndex(item);
            if (index < 0)
                return;

            changeItem(index);
            item_[index].action_.setSwingX(distance, sec);
        }

        public void setSwingY(int item, int distance, float sec)
        {
            if (item <= 0)
                return;

            int index = getResIndex(item);
            if (index < 0)
                return;

            changeItem(index);
            item_[index].action_.setSwingY(distance, sec);
        }

        /// <summary>
        /// Starts a random shake with no duration. It keeps running until setSwingStop, a new jump
        /// or swing, or the slot is freed.
        /// </summary>
        public void setSwingRand(int item, int distance)
        {
            if (item <= 0)
                return;

            int index = getResIndex(item);
            if (index < 0)
                return;

            changeItem(index);
            item_[index].action_.setSwingRand(distance);
        }

        public void setSwingStop(int item)
        {
            if (item <= 0)
                return;

            int index = getResIndex(item);
            if (index < 0)
                return;

            changeItem(index);
            item_[index].action_.setSwingStop();
        }

        /// <summary>
        /// Starts a jump of distance on y lasting sec. Any running jump or swing is cancelled first
        /// so the jump starts from the rest position.
        /// </summary>
        public void setJump(int item, int distance, float sec)
        {
            if (item <= 0)
                return;

            int index = getResIndex(item);
            if (index < 0)
                return;

            changeItem(index);
            item_[index].action_.setJump(distance, sec);
        }

        /// <summary>
        /// Cancels a running jump and snaps y back to where the jump started.
        /// </summary>
        public void setJumpStop(int item)
        {
            if (item <= 0)
                return;

            int index = getResIndex(item);
            if (index < 0)
                return;

            changeItem(index);
            item_[index].action_.setJumpStop();
        }

        //クラス外からアクセスしないメンバー
        GameObject itemPrefab_;
        /// <summary>
        /// mainItemObj_ is the parent all item objects are attached to, and itemPrefab_ is the
        /// template cloned for each.
        /// </summary>
        GameObject mainItemObj_;

        /// <summary>
        /// Slot pool sized by StoryUtil.ITEM_NUM in init. A slot is in use when its id_ is
        /// positive.
        /// </summary>
        StoryItem[] item_;

        /// <summary>
        /// Both tables hold empty lists until init replaces them with the CSV rows.
        /// </summary>
        List<StoryItemPosData> posData_ = new List<StoryItemPosData>();
        List<StoryItemSizeData> sizeData_ = new List<StoryItemSizeData>();

        //データ化
        class StoryItem
        {
            /// <summary>
            /// Cleared by update when the effects have ended at zero alpha. The manager then
            /// deletes the slot.
            /// </summary>
            public bool isDraw_;

            /// <summary>
            /// Item id shown in this slot, or -1 when the slot is free.
            /// </summary>
            public int id_;
            /// <summary>
            /// Table position row the item is at, or the row it is heading to once a move has been
            /// queued.
            /// </summary>
            public int posId_;

            public bool isTalk_;
            public int face_;

            /// <summary>
            /// Owned prefab instance, destroyed in deleteItem. It is null while the slot is empty.
            /// </summary>
            public GameObject obj_;
            /// <summary>
            /// Per-item offset from the size table, added to every position before it is written to
            /// the RectTransform.
            /// </summary>
            public Vector2 offset_ = new Vector2();

            /// <summary>
            /// The effect state lives in action_ and survives init; ResetEffect clears only its
            /// effects, not the object.
            /// </summary>
            public StoryItemAction action_ = new StoryItemAction();

            /// <summary>
            /// Resets the slot to empty. obj_ is nulled before the setters run, so they reset only
            /// the stored scale, position and colour in action_ and touch no GameObject.
            /// </summary>
            public void init()
            {
                isDraw_ = false;

                id_ = -1;
                posId_ = -1;
                offset_ = new Vector2();

                isTalk_ = false;
                face_ = 0;
                
                obj_ = null;

                setScale(1.0f);
                setPos(new Vector2(0, 0));
                setColor(new Color(1, 1, 1, 1));
                action_.ResetEffect();
            }
        
            /// <summary>
            /// Pushes the action's values to the object. When action_.update reports a pending
            /// setter change, all three values are written, not only those changed this frame.
            /// </summary>
            public void update()
            {
                if (id_ <= 0) return;

                bool isUpdate = action_.update();

                if (isUpdate || action_.checkUpdateScale())
                    setScale(action_.getScale());

                if (isUpdate || action_.checkUpdatePos())
                    setPos(action_.getPos());
                
                if (isUpdate || action_.checkUpdateColor())
                    setColor(action_.getColor());

                // Removal needs both conditions. A fade out still running, or an item that is
                // merely transparent but still moving, is kept.
                if (action_.checkEnd() && !action_.checkDraw())
                    isDraw_ = false;
            }

            /// <summary>
            /// Stores the scale in action_ as well, so getScale and later writes stay in step with
            /// what is shown.
            /// </summary>
            void setScale(float scale)
            {
                action_.scale_ = scale;

                if (obj_ != null)
                    obj_.GetComponent<RectTransform>().transform.localScale = new Vector3(scale, scale, scale);
            }

            /// <summary>
            /// The stored pos_ excludes offset_. Only the value written to the RectTransform
            /// includes it, after conversion by StoryUtil.getHeightInverse.
            /// </summary>
            void setPos(Vector2 pos)
            {
                action_.pos_ = pos;

                Vector2 p = StoryUtil.getHeightInverse(pos + offset_);

                if (obj_ != null)
                    obj_.GetComponent<RectTransform>().anchoredPosition = p;
            }

            /// <summary>
            /// Also stores the colour as the action's base, so a later fade only changes its alpha.
            /// </summary>
            public void setColor(Color color)
            {
                action_.color_ = color;

                if (obj_ != null)
                    obj_.GetComponent<Image>().color = new Color(color.r, color.g, color.b, color.a);
            }
            
            /// <summary>
            /// Applies a table position and size row. The scale is set before the position, and
            /// offset_ must be in place before setPos runs, since setPos adds it.
            /// </summary>
            public void setData(StoryItemPosData posData, StoryItemSizeData sizeData)
            {
                posId_ = posData.pos_id;
                
                offset_ = sizeData.getOffset();

                setScale(sizeData.getScale());
                setPos(posData.pos);
            }

            /// <summary>
            /// Records the destination row without moving the item; the motion itself is queued
            /// separately with setMove.
            /// </summary>
            public void setMoveData(StoryItemPosData posData)
            {
                posId_ = posData.pos_id;
            }

            public int getPosId()
            {
                return posId_;
            }
        }

        /// <summary>
        /// Holds an item's current scale, position and colour plus the effects that drive them.
        /// Each effect is an object that is non-null while it runs and is nulled when it finishes
        /// or is cancelled.
        /// </summary>
        class StoryItemAction
        {

            /// <summary>
            /// True while a fade, move or jump is running. This is the flag checkEnd reads.
            /// </summary>
            bool isAct_;
            /// <summary>
            /// Set by every effect setter and cleared by the next update call. That call then
            /// returns true once, so StoryItem.update pushes all values even when nothing animated.
            /// </summary>
            bool isUpdate_;
            bool isUpdateScale_;
            bool isUpdatePos_;
            bool isUpdateColor;

            /// <summary>
            /// Live values that StoryItem writes to the object. The effects overwrite pos_ and the
            /// alpha in color_ each frame.
            /// </summary>
            public float scale_ = 1.0f;

            public Vector2 pos_ = new Vector2(0, 0);
            public Color color_ = new Color(1, 1, 1, 1);

            /// <summary>
            /// At most one effect of each kind exists at a time; starting another of the same kind
            /// replaces it.
            /// </summary>
            StoryItemActionAlpha alpha_;
            StoryItemActionMove moveX_;
            StoryItemActionMove moveY_;
            StoryItemActionReturn returnY_;
           
            StoryItemActionSwing swingX_;
            StoryItemActionSwing swingY_;
            StoryItemActionRand randX_;
            StoryItemActionRand randY_;

            /// <summary>
            /// Always fades from 0 to 1, whatever the current alpha is.
            /// </summary>
            public void setFadeIn(float sec)
            {
                isAct_ = true;
                isUpdate_ = true;
                alpha_ = new StoryItemActionAlpha();
                alpha_.set(0, 1, sec);
            }

            public void setFadeOut(float sec)
            {
                isAct_ = true;
                isUpdate_ = true;
                alpha_ = new StoryItemActionAlpha();
                alpha_.set(1, 0, sec);
            }

            /// <summary>
            /// Each axis gets its own linear effect from now to target. With equal x values, that
            /// axis ends on its first update.
            /// </summary>
            public void setMove(Vector2 now, Vector2 target, float sec)
            {
                isAct_ = true;
                isUpdate_ = true;
                moveX_ = new StoryItemActionMove();
                moveX_.set(now.x, target.x, sec);
                moveY_ = new StoryItemActionMove();
                moveY_.set(now.y, target.y, sec);
            }

            /// <summary>
            /// Cancelling first puts pos_ back at its rest values, so the jump's origin is the
            /// resting y. Without this, a jump started mid-swing would return to the swing's
            /// displaced point.
            /// </summary>
            public void setJump(float distance, float sec)
            {
                isAct_ = true;
                isUpdate_ = true;

                setJumpStop();
                setSwingStop();

                returnY_ = new StoryItemActionReturn();
                returnY_.set(-distance, pos_.y, sec);
            }

            /// <summary>
            /// Puts y back to the jump's origin so the item does not stay displaced.
            /// </summary>
            public void setJumpStop()
            {
                isUpdate_ = true;
                if (returnY_ != null)
                {
                    pos_.y = returnY_.origin;
                    returnY_ = null;
                }
            }

            /// <summary>
            /// Cancels any jump and swing first, so the swing centres on the rest x.
            /// </summary>
            public void setSwingX(float distance, float sec)
            {
                isAct_ = true;
                isUpdate_ = true;

                setJumpStop();
                setSwingStop();

                swingX_ = new StoryItemActionSwing();
                swingX_.set(distance, pos_.x, sec);
            }

            public void setSwingY(float distance, float sec)
            {
                isAct_ = true;
                isUpdate_ = true;

                setJumpStop();
                setSwingStop();

                swingY_ = new StoryItemActionSwing();
                swingY_.set(distance, pos_.y, sec);
            }

            /// <summary>
            /// Both axes shake with the same distance, each centred on the current rest value.
            /// </summary>
            public void setSwingRand(float distance)
            {
                isAct_ = true;
                isUpdate_ = true;

                setJumpStop();
                setSwingStop();

                randX_ = new StoryItemActionRand();
                randX_.set(distance, pos_.x);

                randY_ = new StoryItemActionRand();
                randY_.set(distance, pos_.y);
            }

            /// <summary>
            /// Restores each cancelled effect's origin into pos_, then drops it. The next update
            /// writes the restored position because isUpdate_ is set.
            /// </summary>
            public void setSwingStop()
            {
                isUpdate_ = true;
                if (swingX_ != null)
                {
                    pos_.x = swingX_.origin;
                    swingX_ = null;
                }

                if (swingY_ != null)
                {
                    pos_.y = swingY_.origin;
                    swingY_ = null;
                }

                if (randX_ != null)
                {
                    pos_.x = randX_.origin;
                    randX_ = null;
                }

                if (randY_ != null)
                {
                    pos_.y = randY_.origin;
                    randY_ = null;
                }
            }

            /// <summary>
            /// Clears every effect and isAct_. init calls this just before the slot is
            /// freed.
            /// </summary>
            public void ResetEffect()
            {
                isAct_ = false;
                alpha_ = null;
                moveX_ = null;
                moveY_ = null;
                returnY_ = null;
                swingX_ = null;
                swingY_ = null;
                randX_ = null;
                randY_ = null;
            }

            /// <summary>
            /// Effects run in a fixed order: alpha, moveX, moveY, returnY, swingX, swingY, randX,
            /// randY. A later effect on the same axis overwrites pos_ for that frame, e.g. a
            /// running jump's y wins over a concurrent moveY.
            /// </summary>
            public bool update()
            {
                isUpdateScale_ = false;
                isUpdatePos_ = false;
                isUpdateColor = false;

                if (alpha_ != null)
                {
                    isUpdateColor = true;
                    alpha_.update();
                    // Alpha follows the fade each frame, and on the last frame it is set exactly
                    // to the target before the effect is dropped.
                    color_.a = alpha_.effectNow_;
                    if (!alpha_.isAct_)
                    {
                        color_.a = alpha_.effectTarget_;
                        alpha_ = null;
                    }
                }

                if (moveX_ != null)
                {
                    isUpdatePos_ = true;
                    moveX_.update();
                    pos_.x = moveX_.effectNow_;
                    if (!moveX_.isAct_)
                    {
                        pos_.x = moveX_.effectTarget_;
                        moveX_ = null;
                    }
                }

                if (moveY_ != null)
                {
                    isUpdatePos_ = true;
                    moveY_.update();
                    pos_.y = moveY_.effectNow_;
                    if (!moveY_.isAct_)
                    {
                        pos_.y = moveY_.effectTarget_;
                        moveY_ = null;
                    }
                }

                if (returnY_ != null)
                {
                    isUpdatePos_ = true;
                    returnY_.update();
                    pos_.y = returnY_.effectNow_;
                    if (!returnY_.isAct_)
                    {
                        pos_.y = returnY_.origin;
                        returnY_ = null;
                    }
                }

                if (swingX_ != null)
                {
                    isUpdatePos_ = true;
                    swingX_.update();
                    pos_.x = swingX_.effectNow_;
                    if (!swingX_.isAct_)
                    {
                        pos_.x = swingX_.origin;
                        swingX_ = null;
                    }
                }

                if (swingY_ != null)
                {
                    isUpdatePos_ = true;
                    swingY_.update();
                    pos_.y = swingY_.effectNow_;
                    if (!swingY_.isAct_)
                    {
                        pos_.x = swingY_.origin;
                        swingY_ = null;
                    }
                }

                if (randX_ != null)
                {
                    isUpdatePos_ = true;
                    randX_.update();
                    pos_.x = randX_.effectNow_;
                    if (!randX_.isAct_)
                    {
                        pos_.x = randX_.origin;
                        randX_ = null;
                    }
                }

                if (randY_ != null)
                {
                    isUpdatePos_ = true;
                    randY_.update();
                    pos_.y = randY_.effectNow_;
                    if (!randY_.isAct_)
                    {
                        pos_.y = randY_.origin;
                        randY_ = null;
                    }
                }

                // Only alpha, move and jump effects count toward ending. Swings and random shakes,
                // which never clear their own isAct_, do not keep the action busy.
                if (isAct_ && alpha_ == null && moveX_ == null && moveY_ == null && returnY_ == null)
                    isAct_ = false;

                if (isUpdate_)
                {
                    isUpdate_ = false;
                    return true;
                }

                return false;
            }

            public bool checkEnd()
            {
                return !isAct_;
            }
            
            /// <summary>
            /// An item is drawn while alpha is above 0; an alpha of exactly 0 lets the manager
            /// remove it.
            /// </summary>
            public bool checkDraw()
            {
                return 0 < color_.a;
            }

            public bool checkUpdateScale()
            {
                return isUpdateScale_;
            }

            public bool checkUpdatePos()
            {
                return isUpdatePos_;
            }

            public bool checkUpdateColor()
            {
                return isUpdateColor;
            }

            public float getScale()
            {
                return scale_;
            }

            public Vector2 getPos()
            {
                return pos_;
            }

            public Color getColor()
            {
                return color_;
            }
            

            /// <summary>
            /// Linear tween of one value toward a target over effectSec_ seconds, scaled by frame
            /// time.
            /// </summary>
            class StoryItemActionAlpha
            {
                public bool isAct_;

                public float effectNow_;
                public float effectTarget_;
                public float effectSec_;

                public float effectVal_;

                /// <summary>
                /// The step size comes from StoryUtil.getFpsVal of the start and target. It is
                /// divided by sec and multiplied by Time.deltaTime on each update.
                /// </summary>
                public void set(float now, float target, float sec)
                {
                    isAct_ = true;
                    effectNow_ = now;
                    effectTarget_ = target;
                    effectSec_ = sec;
                    effectVal_ = StoryUtil.getFpsVal(effectNow_, effectTarget_);
                }

                /// <summary>
                /// The direction is chosen each call by comparing now with target, and reaching or
                /// passing the target clamps to it and ends the effect. A sec of 0 or below snaps
                /// to the target in one call.
                /// </summary>
                public void update()
                {
                    if (effectNow_ <= effectTarget_)
                    {
                        if (0 < effectSec_)
                            effectNow_ += effectVal_ * Time.deltaTime / effectSec_;
                        else
                            effectNow_ = effectTarget_;

                        if (effectTarget_ <= effectNow_)
                        {
                            isAct_ = false;
                            effectNow_ = effectTarget_;
                        }
                    }
                    else
                    {
                        if (0 < effectSec_)
                            effectNow_ -= effectVal_ * Time.deltaTime / effectSec_;
                        else
                            effectNow_ = effectTarget_;

                        if (effectNow_ <= effectTarget_)
                        {
                            isAct_ = false;
                            effectNow_ = effectTarget_;
                        }
                    }
                }
            }

            /// <summary>
            /// Oscillates one axis between origin plus and minus offset_ without end. isAct_ is
            /// never cleared here, so only setSwingStop or ResetEffect ends it.
            /// </summary>
            class StoryItemActionSwing
            {
                public bool isAct_;

                public float offset_;
                public float origin;

                public float effectNow_;
                public float effectTarget_;
                public float effectSec_;

                public float effectVal_;

                /// <summary>
                /// Example: distance 20 at pos 100 gives offset_ 10; the swing starts at 100, heads
                /// to 110, then bounces between 90 and 110.
                /// </summary>
                public void set(float distance, float pos, float sec)
                {
                    isAct_ = true;
                    offset_ = distance / 2;
                    origin = pos;

                    effectNow_ = origin;
                    effectTarget_ = offset_ + origin;
                    effectSec_ = sec;

                    // The step is based on the full distance, not the half offset_.
                    effectVal_ = StoryUtil.getFpsVal(0, distance);
                }

                /// <summary>
                /// On reaching a bound it clamps there and retargets the opposite bound, so the
                /// next call reverses direction.
                /// </summary>
                public void update()
                {
                    if (effectNow_ <= effectTarget_)
                    {
                        if (0 < effectSec_)
                            effectNow_ += effectVal_ * Time.deltaTime / effectSec_;
                        else
                            effectNow_ = effectTarget_;

                        if (effectTarget_ <= effectNow_)
                        {
                            effectNow_ = effectTarget_;
                            effectTarget_ = -offset_ + origin;
                        }
                    }
                    else
                    {
                        if (0 < effectSec_)
                            effectNow_ -= effectVal_ * Time.deltaTime / effectSec_;
                        else
                            effectNow_ = effectTarget_;

                        if (effectNow_ <= effectTarget_)
                        {
                            effectNow_ = effectTarget_;
                            effectTarget_ = offset_ + origin;
                        }
                    }
                }
            }

            /// <summary>
            /// Picks a new random value around origin on every update, with no easing or duration.
            /// </summary>
            class StoryItemActionRand
            {
                public bool isAct_;

                public float offset_;
                public float origin;

                public float effectNow_;

                public void set(float distance, float pos)
                {
                    isAct_ = true;
                    offset_ = distance / 2;
                    origin = pos;

                    effectNow_ = pos;
                }

                public void update()
                {
                    // Example: distance 10 gives offset_ 5, and a draw of 3 yields origin - (3 -
                    // 5) = origin + 2. The (int) cast truncates offset_ first, so an odd distance
                    // such as 9 gives offset_ 4.5 but a range bound of 8.
                    effectNow_ = origin - (Util.RandInt(0, (int)offset_ * 2) - offset_);
                }
            }

            /// <summary>
            /// Linear tween of one coordinate to a target, the same scheme as the alpha tween. It
            /// ends and clamps on reaching the target.
            /// </summary>
            class StoryItemActionMove
            {
                public bool isAct_;

                public float effectNow_;
                public float effectTarget_;
                public float effectSec_;

                public float effectVal_;

                public void set(float now, float target, float sec)
                {
                    isAct_ = true;
                    effectNow_ = now;
                    effectTarget_ = target;
                    effectSec_ = sec;
                    effectVal_ = StoryUtil.getFpsVal(effectNow_, effectTarget_);
                }

                public void update()
                {
                    if (effectNow_ <= effectTarget_)
                    {
                        if (0 < effectSec_)
                            effectNow_ += effectVal_ * Time.deltaTime / effectSec_;
                        else
                            effectNow_ = effectTarget_;

                        if (effectTarget_ <= effectNow_)
                        {
                            isAct_ = false;
                            effectNow_ = effectTarget_;
                        }
                    }
                    else
                    {
                        if (0 < effectSec_)
                            effectNow_ -= effectVal_ * Time.deltaTime / effectSec_;
                        else
                            effectNow_ = effectTarget_;

                        if (effectNow_ <= effectTarget_)
                        {
                            isAct_ = false;
                            effectNow_ = effectTarget_;
                        }
                    }
                }
            }

            /// <summary>
            /// Two-leg tween: out from origin to origin plus offset_, then back to origin.
            /// effectVal_ sets the pace of both legs.
            /// </summary>
            class StoryItemActionReturn
            {
                public bool isAct_;
                public bool isReturn_;

                public float offset_;
                public float origin;

                public float effectNow_;
                public float effectTarget_;
                public float effectSec_;
                public float effectVal_;

                /// <summary>
                /// setJump passes -distance, so distance 20 at y 100 goes to 80 and back to 100.
                /// </summary>
                public void set(float distance, float pos, float sec)
                {
                    isAct_ = true;
                    isReturn_ = false;
                    offset_ = distance;
                    origin = pos;

                    effectNow_ = origin;
                    effectTarget_ = offset_ + origin;
                    effectSec_ = sec;

                    effectVal_ = StoryUtil.getFpsVal(effectNow_, effectTarget_);
                }

                /// <summary>
                /// isReturn_ selects the leg. The outbound leg flips it on reaching effectTarget_,
                /// and the return leg ends the effect on reaching origin; a sec of 0 or below snaps
                /// each leg in one call.
                /// </summary>
                public void update()
                {
                    if (isReturn_)
                    {
                        if (effectNow_ < origin)
                        {
                            if (0 < effectSec_)
                                effectNow_ += effectVal_ * Time.deltaTime / effectSec_;
                            else
                                effectNow_ = origin;

                            if (origin <= effectNow_)
                            {
                                effectNow_ = origin;
                                isAct_ = false;
                            }
                        }
                        else
                        {
                            if (0 < effectSec_)
                                effectNow_ -= effectVal_ * Time.deltaTime / effectSec_;
                            else
                                effectNow_ = origin;

                            if (effectNow_ <= origin)
                            {
                                effectNow_ = origin;
                                isAct_ = false;
                            }
                        }
                    }
                    else
                    {
                        if (effectNow_ <= effectTarget_)
                        {
                            if (0 < effectSec_)
                                effectNow_ += effectVal_ * Time.deltaTime / effectSec_;
                            else
                                effectNow_ = effectTarget_;

                            if (effectTarget_ <= effectNow_)
                            {
                                effectNow_ = effectTarget_;
                                isReturn_ = true;
                            }
                        }
                        else
                        {
                            if (0 < effectSec_)
                                effectNow_ -= effectVal_ * Time.deltaTime / effectSec_;
                            else
                                effectNow_ = effectTarget_;

                            if (effectNow_ <= effectTarget_)
                            {
                                effectNow_ = effectTarget_;
                                isReturn_ = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One row of the position table: a row id and the position it names.
        /// </summary>
        class StoryItemPosData
        {
            public int pos_id { get; private set; }
            public Vector2 pos { get; private set; }

            private StoryItemPosData() { }

            /// <summary>
            /// Reads every CSV row in file order. The x and y values are read as ints and stored as
            /// floats.
            /// </summary>
            public static List<StoryItemPosData> create()
            {
                CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.storyItemPosCsv));
                List<StoryItemPosData> data = new List<StoryItemPosData>();

                for (int i = 0; i < csv.Count(); ++i)
                {
                    StoryItemPosData s = new StoryItemPosData();
                    s.pos_id = csv.GetInt(i, "pos_id");
                    s.pos = new Vector2(csv.GetInt(i, "pos_x"), csv.GetInt(i, "pos_y"));
                    data.Add(s);
                }

                return data;
            }

            /// <summary>
            /// Linear search; the first row with a matching pos_id wins and null means no row.
            /// Every set* caller treats null as "do nothing".
            /// </summary>
            public static StoryItemPosData get(int pos_id, List<StoryItemPosData> data)
            {
                for (int i = 0; i < data.Count; ++i)
                {
                    if (data[i].pos_id == pos_id)
                        return data[i];
                }

                return null;
            }
        }

        /// <summary>
        /// One row of the size table per item id: a display scale and a position offset.
        /// </summary>
        class StoryItemSizeData
        {
            public int item_id { get; private set; }
            public float scale { get; private set; }
            public Vector2 off { get; private set; }

            private StoryItemSizeData() { }

            public static List<StoryItemSizeData> create()
            {
                CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.storyItemSizeCsv));
                List<StoryItemSizeData> data = new List<StoryItemSizeData>();

                for (int i = 0; i < csv.Count(); ++i)
                {
                    StoryItemSizeData s = new StoryItemSizeData();
                    s.item_id = csv.GetInt(i, "item_id");
                    // The CSV stores scale as a percentage, so 150 becomes 1.5 and 100 leaves the
                    // image at texture size.
                    s.scale = csv.GetInt(i, "scale") / 100.0f;
                    s.off = new Vector2(csv.GetInt(i, "off_x"), csv.GetInt(i, "off_y"));
                    data.Add(s);
                }

                return data;
            }

            /// <summary>
            /// First row with a matching item_id, or null. An item with no size row can never be
            /// shown, because every creating call returns on null.
            /// </summary>
            public static StoryItemSizeData get(int item_id, List<StoryItemSizeData> data)
            {
                for (int i = 0; i < data.Count; ++i)
                {
                    if (data[i].item_id == item_id)
                        return data[i];
                }

                return null;
            }

            public Vector2 getOffset()
            {
                return off;
            }

            public float getScale()
            {
                return scale;
            }
        }
    }
}
