/*
 * Manages a fixed array of StoryUtil.CHARA_NUM character slots for story scenes, each holding
 * either an emote-player object or a CharaPlayer object plus a StoryCharaAction that animates its
 * scale, position and colour. init must run first: it loads the position, size and emote-UV tables
 * from cached CSV files and allocates the slots that every other method indexes. The public
 * commands find a character's slot by id (or take a free one), look up table rows, create the
 * character in a coroutine on mono_ when needed, and then queue fades, moves, swings or jumps on
 * its action. update, called each frame, advances every occupied slot, pushes changed values to
 * its player and frees slots whose effects have ended at zero alpha. The emote draw order lives in
 * the emoteOrder_ counters that setEmoteDrawOrder and delEmoteDrawOrder keep packed.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Utils;

namespace VelteRo
{
    public class StoryCharaMgr
	{
		/// <summary>
		/// Values count up from 0 in declaration order, so OFF is 0, MOVE is 2, FACE is 12 and
		/// MOVE_CROSS_FADE is 14.
		/// </summary>
		public enum CMD {
			OFF = 0,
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
			FACE,
			SWING_RAND,
			MOVE_CROSS_FADE,
		}
		
		/// <summary>
		/// Values count up from 0 in declaration order, so CHARA is 0, SEC is 3 and SPEED_TABLE is
		/// 11.
		/// </summary>
		public enum PARAM{
			CHARA = 0,
			CMD,
			POS,
			SEC,
			DISTANCE,
			ADD_CHARA,
			MOVE,
			FACE,
			BODY,
			SIZE,
			USE_EMOTE,
			SPEED_TABLE,
		}

		/// <summary>
		/// One slot of the manager. id_ above 0 marks it occupied, and init sets it to -1 so
		/// getEmptyIndex sees it as free. After CreateChara it holds exactly one of charaPlayer_ or
		/// emotePlayer_, both living on obj_.
		/// </summary>
		private class StoryChara
		{
			/// <summary>
			/// Cleared by update once the action has ended with alpha at or below 0; the manager's
			/// update then deletes the slot.
			/// </summary>
			public bool isDraw_;
			
			public int id_;
			/// <summary>
			/// Row id in the position table. SetMove, SetMoveFadeOut and the cross-fades read it as
			/// the starting point, so it must track where the character was last sent.
			/// </summary>
			public int posId_;
			/// <summary>
			/// Size type from the last setData. The cross-fades reuse it to size the incoming
			/// character like the outgoing one.
			/// </summary>
			public int sizeType_;
			public bool isTalk_;
			/// <summary>
			/// face_ and body_ start at 1 and are only replaced by positive values in setFace.
			/// </summary>
			public int face_;
			public int body_;
			
			public UnityEngine.GameObject obj_;
			public CharaPlayer charaPlayer_;
			public EmotePlayer emotePlayer_;
			/// <summary>
			/// Rank among emote characters, or -1 when the slot has none. setPos multiplies
			/// StoryUtil.EMOTE_POS_Z_OFFSET by (CHARA_NUM - emoteOrder_), so each higher rank moves
			/// the object one offset step along z.
			/// </summary>
			public int emoteOrder_;
			/// <summary>
			/// Set by the draw-order methods so that update re-applies the position and the new z
			/// takes effect. Once set, only init clears it, so the position is pushed on every
			/// update after that.
			/// </summary>
			public bool isEmoteOrder_;
			public StoryCharaAction action_ = new StoryCharaAction();
			
			/// <summary>
			/// Per-character offset from the size table (e_off or i_off), added to the position
			/// before it reaches the player.
			/// </summary>
			public UnityEngine.Vector2 offest_ = new UnityEngine.Vector2();

			/// <summary>
			/// Returns the slot to its free state. The players are nulled before the setters run,
			/// so setScale, setPos and setColor only write into action_ here. init does not destroy
			/// obj_, so deleteChara calls Release first.
			/// </summary>
			public void init()
			{
				isDraw_ = false;
				id_ = -1;
				posId_ = -1;
				sizeType_ = -1;
				isTalk_ = false;
				face_ = 1;
				body_ = 1;
				offest_ = new UnityEngine.Vector2();

				obj_ = null;
				charaPlayer_ = null;
				emotePlayer_ = null;
				emoteOrder_ = -1;
				isEmoteOrder_ = false;

				setScale(1.0f);
				setPos(new UnityEngine.Vector2(0.0f, 0.0f));
				setColor(new UnityEngine.Color(1.0f, 1.0f, 1.0f, 1.0f));
				
				action_.ResetEffect();
			}

			/// <summary>
			/// The emote player is only dropped, because it is a component of obj_ and goes away
			/// when obj_ is destroyed.
			/// </summary>
			public void Release()
			{
				if(null != charaPlayer_){
					charaPlayer_.Release();
					charaPlayer_ = null;
				}

				emotePlayer_ = null;

				if(null != obj_){
					Util.DestroyGameObject(obj_);
					obj_ = null;
				}
			}

			/// <summary>
			/// ret is true on the first action update after any command, and then all three values
			/// are pushed. Otherwise each value is pushed only when its effect ran this frame;
			/// position is also pushed while isEmoteOrder_ is set. Example: a fade-out that has
			/// finished leaves alpha 0 and no timed effect, so isDraw_ drops and the manager
			/// deletes the slot. A finished fade-in leaves alpha 1, so the slot stays.
			/// </summary>
			public void update()
			{
				if(id_ <= 0){
					return;
				}

				bool ret = action_.update();
				
				if(ret || action_.checkUpdateScale()){
					setScale(action_.getScale());
				}

				if(ret || action_.checkUpdatePos() || isEmoteOrder_){
					setPos(action_.getPos());
				}

				if(ret || action_.checkUpdateColor()){
					setColor(action_.getColor());
				}

				if(action_.checkEnd() && !action_.checkDraw()){
					isDraw_ = false;
				}
			}

			/// <summary>
			/// Zero or negative face or body keep the previous value. The emote timeline name uses
			/// two digits: with face 3 it is "motion_03" while talking and "motion_03_loop"
			/// otherwise. CharaPlayer receives the same body and face in both modes.
			/// </summary>
			public void setFace(int face, int body)
			{
				if(0 < face) face_ = face;
				if(0 < body) body_ = body;
				
				if(isTalk_){
					if(emotePlayer_ != null && 0 < body_ && 0 < face_) {
						emotePlayer_.PlayTimeline(string.Format("motion_{0:00}", face_));
					}

					if(charaPlayer_ != null) {
						if(0 < body_) charaPlayer_.SetBody(body_);
						if(0 < face_) charaPlayer_.SetFace(face_);
					}
				}
				else{
					if(emotePlayer_ != null && 0 < body_ && 0 < face_) {
						emotePlayer_.PlayTimeline(string.Format("motion_{0:00}_loop", face_));
					}

					if(charaPlayer_ != null) {
						if(0 < body_) charaPlayer_.SetBody(body_);
						if(0 < face_) charaPlayer_.SetFace(face_);
					}
				}
			}

			/// <summary>
			/// For emote characters setFace is re-run with the stored face, which switches between
			/// the talk and loop timelines. CharaPlayer is told directly through SetTalk.
			/// </summary>
			public void setTalk(bool talk)
			{
				isTalk_ = talk;

				if(emotePlayer_ != null){
					setFace(face_, body_);
				}
				
				if(charaPlayer_ != null){
					charaPlayer_.SetTalk(talk);
				}
			}
			
			/// <summary>
			/// The value is also stored in action_ so that getScale returns it when update pushes
			/// scale again later.
			/// </summary>
			private void setScale(float scale)
			{
				action_.scale_ = scale;

				if(emotePlayer_ != null){
					obj_.transform.localScale = new UnityEngine.Vector3(scale, scale, scale);
				}
				
				if(charaPlayer_ != null){
					charaPlayer_.scale = scale;
				}
			}

			/// <summary>
			/// Storing into action_.pos_ matters: swings, jumps and random shakes take their origin
			/// from it. The size offset is added, then StoryUtil.getHeightInverse converts the
			/// result. Emote objects get a world position whose depth comes from emoteOrder_, and
			/// CharaPlayer gets the converted coordinate.
			/// </summary>
			private void setPos(UnityEngine.Vector2 pos)
			{
				action_.pos_ = pos;
				
				if(emotePlayer_ != null){
					UnityEngine.Vector2 pos2 = StoryUtil.getHeightInverse(pos + offest_);
					obj_.transform.position = StoryUtil.screenToWorld(pos2, StoryUtil.EMOTE_POS_Z + (StoryUtil.CHARA_NUM - emoteOrder_) * StoryUtil.EMOTE_POS_Z_OFFSET);
				}
				
				if(charaPlayer_ != null){
					UnityEngine.Vector2 pos2 = StoryUtil.getHeightInverse(pos + offest_);
					charaPlayer_.coord = pos2;
				}
			}

			/// <summary>
			/// The colour is kept in action_.color_, where checkDraw reads its alpha. Both player
			/// kinds receive the whole colour as mainColor.
			/// </summary>
			public void setColor(UnityEngine.Color color)
			{
				action_.color_ = color;
				
				if(emotePlayer_ != null){
					UnityEngine.Color color2 = emotePlayer_.vertexColor;
					color2.a = color.a;
					
					emotePlayer_.mainColor = color;
				}
				
				if(charaPlayer_ != null){
					charaPlayer_.mainColor = color;
				}
			}

			/// <summary>
			/// Must run after the player exists, because checkEmote decides between the emote and
			/// non-emote scale and offset. The offset is set before setPos so the first placement
			/// already includes it.
			/// </summary>
			public void setData(StoryCharaMgr.StoryCharaPosData posData, StoryCharaMgr.StoryCharaSizeData sizeData)
			{
				posId_ = (int)posData.pos_id;
				sizeType_ = (int)sizeData.type;
				offest_ = sizeData.getOffset(checkEmote());
				setScale(sizeData.getScale(checkEmote()));
				setPos(posData.pos);
			}

			/// <summary>
			/// Only records the destination row. The movement itself is queued separately with
			/// action_.setMove.
			/// </summary>
			public void setMoveData(StoryCharaMgr.StoryCharaPosData posData)
			{
				posId_ = (int)posData.pos_id;
			}

			public bool checkEmote()
			{
				return emotePlayer_ != null;
			}

			// -------------------------------------------------------------------------------------------------
			public StoryChara()
			{
			}
		}

		/// <summary>
		/// Holds the current scale, position and colour plus up to eight running effects. Every
		/// command method sets isUpdate_, so the next update reports true and StoryChara pushes
		/// everything. isAct_ survives an update only while an alpha, move or jump effect exists.
		/// Swings and random shakes never end on their own, so they do not hold checkEnd false past
		/// the next update.
		/// </summary>
		private class StoryCharaAction
		{
			private bool isAct_;
			private bool isUpdate_;

			public float scale_ = 1.0f;
			public UnityEngine.Vector2 pos_ = new UnityEngine.Vector2(0.0f, 0.0f);
			public UnityEngine.Color color_ = new UnityEngine.Color (1.0f, 1.0f, 1.0f, 1.0f);
			/// <summary>
			/// Per-frame flags that update clears first and sets only for the kinds of value an
			/// effect wrote that frame.
			/// </summary>
			private bool isUpdateScale_;
			private bool isUpdatePos_;
			private bool isUpdateColor;

			private StoryCharaMgr.StoryCharaAction.StoryCharaActionAlpha alpha_;
			private StoryCharaMgr.StoryCharaAction.StoryCharaActionMove moveX_;
			private StoryCharaMgr.StoryCharaAction.StoryCharaActionMove moveY_;
			private StoryCharaMgr.StoryCharaAction.StoryCharaActionReturn returnY_;
			private StoryCharaMgr.StoryCharaAction.StoryCharaActionSwing swingX_;
			private StoryCharaMgr.StoryCharaAction.StoryCharaActionSwing swingY_;
			private StoryCharaMgr.StoryCharaAction.StoryCharaActionRand randX_;
			private StoryCharaMgr.StoryCharaAction.StoryCharaActionRand randY_;

			/// <summary>
			/// Replaces any running fade. Alpha always starts from 0, whatever the current alpha
			/// is.
			/// </summary>
			public void setFadeIn(float sec)
			{
				this.isAct_ = true;
				this.isUpdate_ = true;
				
				StoryCharaMgr.StoryCharaAction.StoryCharaActionAlpha alpha = new StoryCharaMgr.StoryCharaAction.StoryCharaActionAlpha();
				alpha.set(0.0f, 1.0f, sec);
				
				this.alpha_ = alpha;
			}

			/// <summary>
			/// Always starts from alpha 1 and ends at 0. Once it finishes and no move or jump
			/// remains, StoryChara marks the slot for deletion.
			/// </summary>
			public void setFadeOut(float sec)
			{
				this.isAct_ = true;
				this.isUpdate_ = true;
				
				StoryCharaMgr.StoryCharaAction.StoryCharaActionAlpha alpha = new StoryCharaMgr.StoryCharaAction.StoryCharaActionAlpha();
				alpha.set(1.0f, 0.0f, sec);
				
				this.alpha_ = alpha;
			}

			/// <summary>
			/// X and Y run as independent moves over the same sec, so both arrive together.
			/// </summary>
			public void setMove(UnityEngine.Vector2 now, UnityEngine.Vector2 target, float sec)
			{
				this.isAct_ = true;
				this.isUpdate_ = true;
				
				StoryCharaMgr.StoryCharaAction.StoryCharaActionMove moveX = new StoryCharaMgr.StoryCharaAction.StoryCharaActionMove();
				moveX.set(now.x, target.x, sec);
				this.moveX_ = moveX;
				
				StoryCharaMgr.StoryCharaAction.StoryCharaActionMove moveY = new StoryCharaMgr.StoryCharaAction.StoryCharaActionMove();
				moveY.set(now.y, target.y, sec);
				this.moveY_ = moveY;
			}

			/// <summary>
			/// Any jump or swing is stopped first, so pos_.y is back at its rest value before it
			/// becomes the origin. The effect goes to origin - distance and back: with pos_.y 400
			/// and distance 50 it heads to 350 and then returns to 400.
			/// </summary>
			public void setJump(float distance,float sec)
			{
				this.isAct_ = true;
				this.isUpdate_ = true;

				this.setJumpStop();
				this.setSwingStop();

				StoryCharaMgr.StoryCharaAction.StoryCharaActionReturn returnY = new StoryCharaMgr.StoryCharaAction.StoryCharaActionReturn();
				returnY.set(-distance, this.pos_.y, sec);
				this.returnY_ = returnY;
			}

			/// <summary>
			/// Snaps y back to the jump's origin. With no jump running it only sets isUpdate_.
			/// </summary>
			public void setJumpStop()
			{
				this.isUpdate_ = true;

				if(this.returnY_ != null){
					this.pos_.y = this.returnY_.origin;
					
					this.returnY_ = null;
				}
			}

			/// <summary>
			/// Oscillates around the current x by half the distance each way: with x 100 and
			/// distance 20 it travels between 110 and 90 until it is stopped.
			/// </summary>
			public void setSwingX(float distance,float sec)
			{
				this.isAct_ = true;
				this.isUpdate_ = true;
				
				this.setJumpStop();
				this.setSwingStop();
				
				StoryCharaMgr.StoryCharaAction.StoryCharaActionSwing swingX = new StoryCharaMgr.StoryCharaAction.StoryCharaActionSwing();
				swingX.set(distance, this.pos_.x, sec);
				this.swingX_ = swingX;
			}

			public void setSwingY(float distance,float sec)
			{
				this.isAct_ = true;
				this.isUpdate_ = true;

				this.setJumpStop();
				this.setSwingStop();
				
				StoryCharaMgr.StoryCharaAction.StoryCharaActionSwing swingY = new StoryCharaMgr.StoryCharaAction.StoryCharaActionSwing();
				swingY.set(distance, this.pos_.y, sec);
				this.swingY_ = swingY;
			}

			/// <summary>
			/// Both axes get a fresh random offset around the current position on every update.
			/// There is no duration, so it runs until stopped or reset.
			/// </summary>
			public void setSwingRand(float distance)
			{
				this.isAct_ = true;
				this.isUpdate_ = true;
				
				this.setJumpStop();
				this.setSwingStop();
				
				StoryCharaMgr.StoryCharaAction.StoryCharaActionRand randX = new StoryCharaMgr.StoryCharaAction.StoryCharaActionRand();
				randX.set(distance, this.pos_.x);
				this.randX_ = randX;
				
				StoryCharaMgr.StoryCharaAction.StoryCharaActionRand randY = new StoryCharaMgr.StoryCharaAction.StoryCharaActionRand();
				randY.set(distance, this.pos_.y);
				this.randY_ = randY;
			}

			/// <summary>
			/// Each stopped effect puts its axis back at the origin it recorded, so a stop during a
			/// swing leaves the character where the swing began.
			/// </summary>
			public void setSwingStop()
			{
				this.isUpdate_ = true;

				if(this.swingX_ != null){
					this.pos_.x = this.swingX_.origin;
					
					this.swingX_ = null;
				}
				
				if(this.swingY_ != null){
					this.pos_.y = this.swingY_.origin;
					
					this.swingY_ = null;
				}
				
				if(this.randX_ != null){
					this.pos_.x = this.randX_.origin;
					
					this.randX_ = null;
				}
				
				if(this.randY_ != null){
					this.pos_.y = this.randY_.origin;
					
					this.randY_ = null;
				}
			}

			/// <summary>
			/// Drops the effects and clears isAct_; the stored scale, position and colour are left as
			/// they are.
			/// </summary>
			public void ResetEffect()
			{
				this.isAct_ = false;
				this.alpha_ = null;
				this.moveX_ = null;
				this.moveY_ = null;
				this.returnY_ = null;
				this.swingX_ = null;
				this.swingY_ = null;
				this.randX_ = null;
				this.randY_ = null;
			}
			
			/// <summary>
			/// Effects are applied in a fixed order, and a later one overwrites an axis written by
			/// an earlier one in the same frame. Example: a move followed by a jump runs moveY and
			/// returnY together, and returnY's y wins while moveY still finishes in the background.
			/// Each finished effect leaves its final value (target or origin) and removes itself.
			/// </summary>
			public bool update()
			{
				this.isUpdateScale_ = false;
				this.isUpdatePos_ = false;
				this.isUpdateColor = false;

				// 透明度
				if(this.alpha_ != null){
					this.isUpdateColor = true;

					this.alpha_.update();
					this.color_.a = alpha_.effectNow_;

					if(!alpha_.isAct_){
						this.color_.a = alpha_.effectTarget_;
						this.alpha_ = null;
					}
				}
				
				// 移動( X )
				if(this.moveX_ != null){
					this.isUpdatePos_ = true;

					this.moveX_.update();
					this.pos_.x = moveX_.effectNow_;

					if(!moveX_.isAct_){
						this.pos_.x = moveX_.effectTarget_;
						this.moveX_ = null;
					}
				}

				// 移動( Y )
				if(this.moveY_ != null){
					this.isUpdatePos_ = true;

					this.moveY_.update();
					this.pos_.y = moveY_.effectNow_;

					if(!moveY_.isAct_){
						this.pos_.y = moveY_.effectTarget_;
						this.moveY_ = null;
					}
				}

				// 移動( Y ) 戻す
				if(this.returnY_ != null){
					this.isUpdatePos_ = true;

					this.returnY_.update();
					this.pos_.y = returnY_.effectNow_;

					if(!returnY_.isAct_){
						this.pos_.y = returnY_.origin;
						this.returnY_ = null;
					}
				}
				
				// 揺れ( X )
				if(this.swingX_ != null){
					this.isUpdatePos_ = true;

					this.swingX_.update();
					this.pos_.x = swingX_.effectNow_;

					if(!swingX_.isAct_){
						this.pos_.x = swingX_.origin;
						this.swingX_ = null;
					}
				}
				
				// 揺れ( Y )
				if(this.swingY_ != null){
					this.isUpdatePos_ = true;

					this.swingY_.update();
					this.pos_.y = swingY_.effectNow_;

					if(!swingY_.isAct_){
						this.pos_.x = swingY_.origin;
						this.swingY_ = null;
					}
				}
				
				// ランダム( X )
				if(this.randX_ != null){
					this.isUpdatePos_ = true;

					this.randX_.update();
					this.pos_.x = randX_.effectNow_;

					if(!randX_.isAct_){
						this.pos_.x = randX_.origin;
						this.randX_ = null;
					}
				}
				
				// ランダム( Y )
				if(this.randY_ != null){
					this.isUpdatePos_ = true;

					this.randY_.update();
					this.pos_.y = randY_.effectNow_;

					if(!randY_.isAct_){
						this.pos_.y = randY_.origin;
						this.randY_ = null;
					}
				}

				// 終了判定
				if(this.isAct_){
					if(this.alpha_ == null && this.moveX_ == null && this.moveY_ == null && this.returnY_ == null){
						this.isAct_ = false;
					}
				}

				// True only on the first update after a command, so the caller re-pushes all
				// values once.
				if(this.isUpdate_){
					this.isUpdate_ = false;
					return true;
				}
				
				return false;
			}

			/// <summary>
			/// True when no fade, move or jump is pending. The manager's checkEnd relies on this.
			/// </summary>
			public bool checkEnd()
			{
				return !isAct_;
			}
			
			/// <summary>
			/// A slot is only deleted when this is false, that is, when alpha is at or below 0.
			/// </summary>
			public bool checkDraw()
			{
				return 0 < color_.a;
			}

			public bool checkUpdateScale()
			{
				return this.isUpdateScale_;
			}

			public bool checkUpdatePos()
			{
				return this.isUpdatePos_;
			}

			public bool checkUpdateColor()
			{
				return this.isUpdateColor;
			}

			public float getScale()
			{
				return this.scale_;
			}

			public UnityEngine.Vector2 getPos()
			{
				return this.pos_;
			}

			public UnityEngine.Color getColor()
			{
				return this.color_;
			}

			/// <summary>
			/// Linear fade of one value. Each frame it steps by effectVal_ * deltaTime /
			/// effectSec_, upward when below the target and downward otherwise. It clamps to the
			/// target and clears isAct_ there. A sec of 0 or less reaches the target in the first
			/// update.
			/// </summary>
			private class StoryCharaActionAlpha
			{
				public bool isAct_;
				public float effectNow_;
				public float effectTarget_;
				public float effectSec_;
				public float effectVal_;

				public void set(float now, float target, float sec)
				{
					this.isAct_ = true;
					this.effectNow_ = now;
					this.effectTarget_ = target;
					this.effectSec_ = sec;
					// The step size comes from StoryUtil.getFpsVal for the start and target.
					// update then divides it by the duration.
					this.effectVal_ = StoryUtil.getFpsVal(this.effectNow_, this.effectTarget_);
				}
				
				public void update()
				{
					if(this.effectNow_ <= this.effectTarget_){
						if(0.0f < this.effectSec_){
							this.effectNow_ += this.effectVal_ * UnityEngine.Time.deltaTime / this.effectSec_;
						}
						else{
							this.effectNow_ = this.effectTarget_;
						}

						if(this.effectTarget_ <= this.effectNow_){
							this.isAct_ = false;
							this.effectNow_ = this.effectTarget_;
						}
					}
					else{
						if(0.0f < this.effectSec_){
							this.effectNow_ -= this.effectVal_ * UnityEngine.Time.deltaTime / this.effectSec_;
						}
						else{
							this.effectNow_ = this.effectTarget_;
						}
						
						if(this.effectNow_ <= this.effectTarget_){
							this.isAct_ = false;
							this.effectNow_ = this.effectTarget_;
						}
					}
				}

				// -------------------------------------------------------------------------------------------------
				public StoryCharaActionAlpha()
				{
				}
			}

			/// <summary>
			/// Ping-pong between origin + offset_ and origin - offset_. Whenever the target is
			/// reached, it flips to the opposite side. isAct_ is never cleared, so only
			/// setSwingStop or ResetEffect ends it.
			/// </summary>
			private class StoryCharaActionSwing
			{
				public bool isAct_;
				public float offset_;

				public float origin;
				public float effectNow_;
				public float effectTarget_;
				public float effectSec_;
				public float effectVal_;
				
				public void set(float distance, float pos, float sec)
				{
					this.isAct_ = true;

					this.offset_ = distance / 2.0f;
					this.origin = pos;
					
					this.effectNow_ = this.origin;
					this.effectTarget_ = this.offset_ + this.origin;
					this.effectSec_ = sec;
					// The step comes from StoryUtil.getFpsVal(0, distance) and is divided by sec
					// each frame. A sec of 0 or less jumps straight to each side.
					this.effectVal_ = StoryUtil.getFpsVal(0.0f, distance);
				}
				
				public void update()
				{
					if(this.effectNow_ <= this.effectTarget_){
						if(0.0f < this.effectSec_){
							this.effectNow_ += this.effectVal_ * UnityEngine.Time.deltaTime / this.effectSec_;
						}
						else{
							this.effectNow_ = this.effectTarget_;
						}
						
						if(this.effectTarget_ <= this.effectNow_){
							this.effectNow_ = this.effectTarget_;
							this.effectTarget_ = -this.offset_ + this.origin;
						}
					}
					else{
						if(0.0f < this.effectSec_){
							this.effectNow_ -= this.effectVal_ * UnityEngine.Time.deltaTime / this.effectSec_;
						}
						else{
							this.effectNow_ = this.effectTarget_;
						}
						
						if(this.effectNow_ <= this.effectTarget_){
							this.effectNow_ = this.effectTarget_;
							this.effectTarget_ = this.offset_ + this.origin;
						}
					}
				}

				// -------------------------------------------------------------------------------------------------
				public StoryCharaActionSwing()
				{
				}
			}

			/// <summary>
			/// Random shake around origin with no timing or end.
			/// </summary>
			private class StoryCharaActionRand
			{
				public bool isAct_;
				public float offset_;

				public float origin;
				public float effectNow_;

				public void set(float distance, float pos)
				{
					this.isAct_ = true;
					
					this.offset_ = distance / 2.0f;
					this.origin = pos;
					
					this.effectNow_ = pos;
				}
				
				public void update()
				{
					// The value is origin - (r - offset_), with r from Util.RandInt(0, 2 *
					// (int)offset_). For distance 10, offset_ is 5, and any r between 0 and 10
					// keeps the value within origin ± 5. For an odd distance such as 7, offset_ is
					// 3.5 but the range uses (int)3.5 = 3, so r from 0 to 6 gives values between
					// origin + 3.5 and origin - 2.5.
					this.effectNow_ = this.origin - (Util.RandInt(0, ((int)this.offset_)*2) - this.offset_);
					return;
				}

				// -------------------------------------------------------------------------------------------------
				public StoryCharaActionRand()
				{
				}
			}

			/// <summary>
			/// Same stepping and clamping as the alpha effect, applied to one coordinate. It
			/// finishes at the target.
			/// </summary>
			private class StoryCharaActionMove
			{
				public bool isAct_;
				public float effectNow_;
				public float effectTarget_;
				public float effectSec_;
				public float effectVal_;

				public void set(float now, float target, float sec)
				{
					this.isAct_ = true;
					this.effectNow_ = now;
					this.effectTarget_ = target;
					this.effectSec_ = sec;
					this.effectVal_ = StoryUtil.getFpsVal(this.effectNow_, this.effectTarget_);
				}
				
				public void update()
				{
					if(this.effectNow_ <= this.effectTarget_){
						if(0.0f < this.effectSec_){
							this.effectNow_ += this.effectVal_ * UnityEngine.Time.deltaTime / this.effectSec_;
						}
						else{
							this.effectNow_ = this.effectTarget_;
						}
						
						if(this.effectTarget_ <= this.effectNow_){
							this.isAct_ = false;
							this.effectNow_ = this.effectTarget_;
						}
					}
					else{
						if(0.0f < this.effectSec_){
							this.effectNow_ -= this.effectVal_ * UnityEngine.Time.deltaTime / this.effectSec_;
						}
						else{
							this.effectNow_ = this.effectTarget_;
						}
						
						if(this.effectNow_ <= this.effectTarget_){
							this.isAct_ = false;
							this.effectNow_ = this.effectTarget_;
						}
					}
				}

				// -------------------------------------------------------------------------------------------------
				public StoryCharaActionMove()
				{
				}
			}

			/// <summary>
			/// Two-leg effect. It first moves from origin to origin + offset_ and sets isReturn_ on
			/// arrival. Then it moves back to origin at the same step and clears isAct_ there.
			/// </summary>
			private class StoryCharaActionReturn
			{
				public bool isAct_;
				public bool isReturn_;
				public float offset_;
				
				public float origin;
				public float effectNow_;
				public float effectTarget_;
				public float effectSec_;
				public float effectVal_;

				public void set(float distance, float pos, float sec)
				{
					this.isAct_ = true;
					this.isReturn_ = false;
					
					this.offset_ = distance;
					this.origin = pos;
					
					this.effectNow_ = this.origin;
					this.effectTarget_ = this.offset_ + this.origin;
					this.effectSec_ = sec;
					this.effectVal_ = StoryUtil.getFpsVal(this.effectNow_, this.effectTarget_);
				}
				
				public void update()
				{
					// The direction of the way back is chosen by comparing the current value with
					// origin, so negative and positive offsets both return correctly.
					if(this.isReturn_){
						if(this.effectNow_ < this.origin){
							if(0.0f < this.effectSec_){
								this.effectNow_ += this.effectVal_ * UnityEngine.Time.deltaTime / this.effectSec_;
							}
							else{
								this.effectNow_ = this.origin;
							}
							
							if(this.origin <= this.effectNow_){
								this.effectNow_ = this.origin;
								this.isAct_ = false;
							}
						}
						else{
							if(0.0f < this.effectSec_){
								this.effectNow_ -= this.effectVal_ * UnityEngine.Time.deltaTime / this.effectSec_;
							}
							else{
								this.effectNow_ = this.origin;
							}
							
							if(this.effectNow_ <= this.origin){
								this.effectNow_ = this.origin;
								this.isAct_ = false;
							}
						}
					}
					else{
						if(this.effectNow_ <= this.effectTarget_){
							if(0.0f < this.effectSec_){
								this.effectNow_ += this.effectVal_ * UnityEngine.Time.deltaTime / this.effectSec_;
							}
							else{
								this.effectNow_ = this.effectTarget_;
							}
							
							if(this.effectTarget_ <= this.effectNow_){
								this.effectNow_ = this.effectTarget_;
								this.isReturn_ = true;
							}
						}
						else{
							if(0.0f < this.effectSec_){
								this.effectNow_ -= this.effectVal_ * UnityEngine.Time.deltaTime / this.effectSec_;
							}
							else{
								this.effectNow_ = this.effectTarget_;
							}
							
							if(this.effectNow_ <= this.effectTarget_){
								this.effectNow_ = this.effectTarget_;
								this.isReturn_ = true;
							}
						}
					}
				}

				// -------------------------------------------------------------------------------------------------
				public StoryCharaActionReturn()
				{
				}
			}
		}

		/// <summary>
		/// One row of the position table: an id and an integer screen position.
		/// </summary>
		private class StoryCharaPosData
		{
			public int pos_id {
				get;
				private set;
			}
			public UnityEngine.Vector2 pos
			{
				get;
				private set;
			}

			// -------------------------------------------------------------------------------------------------
			private StoryCharaPosData()
			{
				
			}
			
			// CSV読み込みでリスト作成する
			public static List<StoryCharaMgr.StoryCharaPosData> create()
			{
				// Reads every row of the cached position CSV. pos_x and pos_y are read as integers
				// and become the vector.
				CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.storyCharaPosCsv));
				List<StoryCharaMgr.StoryCharaPosData> list = new List<StoryCharaMgr.StoryCharaPosData>();
				
				for(int i = 0; i < csv.Count(); i++)
				{
					StoryCharaMgr.StoryCharaPosData sceneData = new StoryCharaMgr.StoryCharaPosData();
					
					sceneData.pos_id = csv.GetInt(i, "pos_id");
					sceneData.pos = new UnityEngine.Vector2(csv.GetInt(i, "pos_x"),csv.GetInt(i, "pos_y"));
					
					list.Add(sceneData);
				}
				
				return list;
			}
			
			// クリエイトしたリストから該当Idを探す
			public static StoryCharaMgr.StoryCharaPosData get(int pos_id, System.Collections.Generic.List<StoryCharaMgr.StoryCharaPosData> data)
			{
				for(int i = 0; i < data.Count; i++)
				{
					if(data[i].pos_id == pos_id)
					{
						return data[i];
					}
				}
				
				return null;
			}
		}

		/// <summary>
		/// One row of the size table, keyed by character id and size type. e_ values apply to emote
		/// characters and i_ values to the others.
		/// </summary>
		private class StoryCharaSizeData
		{
			public int chara_id {
				get;
				private set;
			}
			public int type {
				get;
				private set;
			}
			public float e_scale {
				get;
				private set;
			}
			public float i_scale {
				get;
				private set;
			}
			public UnityEngine.Vector2 e_off {
				get;
				private set;
			}
			public UnityEngine.Vector2 i_off {
				get;
				private set;
			}

			// -------------------------------------------------------------------------------------------------
			private StoryCharaSizeData()
			{
				
			}
			
			// CSV読み込みでリスト作成する
			public static List<StoryCharaMgr.StoryCharaSizeData> create()
			{
				CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.storyCharaSizeCsv));
				List<StoryCharaMgr.StoryCharaSizeData> list = new List<StoryCharaMgr.StoryCharaSizeData>();
				
				for(int i = 0; i < csv.Count(); i++)
				{
					StoryCharaMgr.StoryCharaSizeData sceneData = new StoryCharaMgr.StoryCharaSizeData();
					
					sceneData.chara_id = csv.GetInt(i, "chara_id");
					sceneData.type = csv.GetInt(i, "type");
					// The table stores percentages, so 85 becomes a scale of 0.85.
					sceneData.e_scale = csv.GetInt(i, "e_scale")/100.0f;
					sceneData.i_scale = csv.GetInt(i, "i_scale")/100.0f;
					sceneData.e_off = new UnityEngine.Vector2(csv.GetInt(i, "e_off_x"), csv.GetInt(i, "e_off_y"));
					sceneData.i_off = new UnityEngine.Vector2(csv.GetInt(i, "i_off_x"), csv.GetInt(i, "i_off_y"));
					
					list.Add(sceneData);
				}
				
				return list;
			}
			
			// クリエイトしたリストから該当Idを探す
			public static StoryCharaMgr.StoryCharaSizeData get(int chara_id, int type, System.Collections.Generic.List<StoryCharaMgr.StoryCharaSizeData> data)
			{
				for(int i = 0; i < data.Count; i++)
				{
					if(data[i].chara_id == chara_id && data[i].type == type)
					{
						return data[i];
					}
				}
				
				return null;
			}

			public UnityEngine.Vector2 getOffset(bool isEmote)
			{
				if(isEmote){
					return this.e_off;
				}
				
				return this.i_off;
			}

			public float getScale(bool isEmote)
			{
				if(isEmote){
					return this.e_scale;
				}
				
				return this.i_scale;
			}
		}

		/// <summary>
		/// Per-character scale and coordinate applied to an emote player after its data loads.
		/// Characters without a row keep the player's own values.
		/// </summary>
		public class StoryCharaEmoteUVData
		{
			public int chara_id {
				get;
				private set;
			}
			public UnityEngine.Vector2 coord
			{
				get;
				private set;
			}
			public float scale {
				get;
				private set;
			}

			// -------------------------------------------------------------------------------------------------
			private StoryCharaEmoteUVData()
			{
				
			}
			
			// CSV読み込みでリスト作成する
			public static List<StoryCharaMgr.StoryCharaEmoteUVData> create()
			{
				CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.storyEmoteTextureCsv));
				List<StoryCharaMgr.StoryCharaEmoteUVData> list = new List<StoryCharaMgr.StoryCharaEmoteUVData>();
				
				for(int i = 0; i < csv.Count(); i++)
				{
					StoryCharaMgr.StoryCharaEmoteUVData data = new StoryCharaMgr.StoryCharaEmoteUVData();
					
					data.chara_id = csv.GetInt(i, "chara_id");
					data.coord = new UnityEngine.Vector2(csv.GetInt(i, "coord_x"),csv.GetInt(i, "coord_y"));
					// Stored as a percentage, as in the size table.
					data.scale = csv.GetInt(i, "scale")/100.0f;
					
					list.Add(data);
				}
				
				return list;
			}
			
			// クリエイトしたリストから該当Idを探す
			public static StoryCharaMgr.StoryCharaEmoteUVData get(int chara_id, List<StoryCharaMgr.StoryCharaEmoteUVData> data)
			{
				for(int i = 0; i < data.Count; i++)
				{
					if(data[i].chara_id == chara_id)
					{
						return data[i];
					}
				}
				
				return null;
			}
		}


		/// <summary>
		/// Template instantiated for each emote character.
		/// </summary>
		private UnityEngine.GameObject emotePlayerPrefab_;
		/// <summary>
		/// Parent of CharaPlayer objects. Its layer is copied onto each new object.
		/// </summary>
		private UnityEngine.GameObject mainCharaObj_;
		/// <summary>
		/// Parent of instantiated emote objects.
		/// </summary>
		private UnityEngine.GameObject mainEmoteObj_;

		/// <summary>
		/// Fixed-size slot array, allocated once in init. A character keeps its index until it is
		/// deleted.
		/// </summary>
		private StoryCharaMgr.StoryChara[] chara_;

		private List<StoryCharaMgr.StoryCharaPosData> posData_ = new List<StoryCharaMgr.StoryCharaPosData>();
		private List<StoryCharaMgr.StoryCharaSizeData> sizeData_ = new List<StoryCharaMgr.StoryCharaSizeData>();
		private List<StoryCharaMgr.StoryCharaEmoteUVData> emoteUVData_ = new List<StoryCharaMgr.StoryCharaEmoteUVData>();

		/// <summary>
		/// Host used to run the creation and loading coroutines.
		/// </summary>
		private UnityEngine.MonoBehaviour mono_;

		// 初期化
		public void init(UnityEngine.MonoBehaviour mono, UnityEngine.GameObject obj1, UnityEngine.GameObject obj2, UnityEngine.GameObject obj3)
		{
			this.mono_ = mono;
			this.mainCharaObj_ = obj1;
			this.mainEmoteObj_ = obj2;
			this.emotePlayerPrefab_ = obj3;

			this.posData_ = StoryCharaPosData.create();
			this.sizeData_ = StoryCharaSizeData.create();
			this.emoteUVData_ = StoryCharaEmoteUVData.create();

			// キャラクターリストの作成
			this.chara_ = new StoryCharaMgr.StoryChara[StoryUtil.CHARA_NUM];
			for(int i=0; i<this.chara_.Length; i++) {
				this.chara_[i] = new StoryCharaMgr.StoryChara();
				this.chara_[i].init();
			}
		}
		
		// 更新
		public void update()
		{
			for(int i=0; i<this.chara_.Length; i++) {
				if(this.chara_[i].id_ <= 0) continue;
				
				// Free slots are skipped above, so only occupied slots run their actions.
				this.chara_[i].update();

				// 表示終了しているキャラクタを削除する
				if(this.chara_[i].isDraw_ == false){
					this.deleteChara(i);
				}

				// If the slot was just deleted, init has reset it, so this prints -1 for both the
				// id and the position.
				StoryUtil.drawDebugText(string.Format("Chara Id:{0} Pos:{1}", this.chara_[i].id_, this.chara_[i].posId_));
			}
		}

		// 後始末
		public void release()
		{
			// Every slot, occupied or free, is released and reset to the free state.
			for(int i=0; i<this.chara_.Length; i++) {
				if(null != chara_[i].charaPlayer_){
					chara_[i].charaPlayer_.Release();
				}
				this.deleteChara(i);
			}
		}

		// 終了チェック
		public bool checkEnd()
		{
			// Free slots have had their effects reset by init, so they never hold this false.
			foreach(StoryChara c in this.chara_){
				if(!c.action_.checkEnd()){
					return false;
				}
			}

			return true;
		}
		
		// キャラクターのリソースインデックスを取得
		public int getResIndex(int chara)
		{
			// Returns the first slot whose id_ equals the value, or -1 when the character is not
			// shown.
			for(int i = 0; i < this.chara_.Length; i++){
				if(this.chara_[i].id_ == chara){
					return i;
				}
			}
			
			return -1;
		}

		// キャラクターの空きインデックスを取得
		public int getEmptyIndex()
		{
			// Free slots carry id_ -1 from init. The method returns -1 when all CHARA_NUM slots
			// are taken.
			for(int i = 0; i < this.chara_.Length; i++){
				if(this.chara_[i].id_ < 0){
					return i;
				}
			}
			
			return -1;
		}

		// キャラクターを作成する
		private IEnumerator CreateChara(int index, int id, bool useEmote)
		{
			// 既存のキャラクターならスキップ
			foreach(StoryChara c in this.chara_){
				if(c.id_ == id){
					yield break;
				}
			}

			// キャラクター追加
			this.chara_[index].Release();

			UnityEngine.GameObject obj = null;

			// エモートファイル
			if(Story.isEmote_ && useEmote){
				obj = Util.InstantiateGameObject(this.emotePlayerPrefab_);
				obj.transform.SetParent(this.mainEmoteObj_.transform);
				// The object is named after its parent followed by the character id.
				obj.name = obj.transform.parent.name + id.ToString();
				this.chara_[index].emotePlayer_ = obj.GetComponent<EmotePlayer>();
			}
			// 用意いらないけどあったほうがpositionの調整しやすいから用意しとく
			else{
				obj = new UnityEngine.GameObject();
				obj.transform.SetParent(this.mainCharaObj_.transform);
				obj.transform.localScale = new UnityEngine.Vector3(1, 1, 1);
				obj.name = obj.transform.parent.name + id.ToString();
				Util.SetLayer(obj, this.mainCharaObj_.layer);
				this.chara_[index].charaPlayer_ = obj.AddComponent<CharaPlayer>();
			}

			// The slot is marked occupied before the loading yields, so getEmptyIndex cannot hand
			// it out while data is still loading.
			this.chara_[index].isDraw_ = true;
			this.chara_[index].id_ = id;
			this.chara_[index].obj_ = obj;

			// このチェックandなしじゃエモート失敗する
			if(this.chara_[index].charaPlayer_ != null){
				yield return this.mono_.StartCoroutine(this.chara_[index].charaPlayer_.LoadData(id));
				this.chara_[index].charaPlayer_.Show();
			}

			if(this.chara_[index].emotePlayer_ != null){
				byte[] fileData = Util.LoadCacheFile(FileName.EmoteZip(id));
				
				Dictionary<string, byte[]> fileMap = new Dictionary<string, byte[]>();
				// If the archive fails to load, the emote player stays without data but the slot
				// remains occupied.
				if(Zip.Load(fileMap, fileData, System.Text.Encoding.UTF8)) {
					// The binary is looked up in the unpacked archive under the name
					// FileName.EmoteBin gives for this id.
					this.chara_[index].emotePlayer_.LoadData(fileMap[FileName.EmoteBin(id)]);
					Util.SetLayer(obj, ConstData.emoteLayerName);

					StoryCharaEmoteUVData emoteData = StoryCharaEmoteUVData.get(id, this.emoteUVData_);
					if(emoteData != null){
						this.chara_[index].emotePlayer_.scale = emoteData.scale;
						this.chara_[index].emotePlayer_.coord = emoteData.coord;
					}
				}
			}

			// A near-instant fade-in from alpha 0. Callers such as SetFadeIn replace it with their
			// own duration.
			this.chara_[index].action_.setFadeIn(0.01f);

			// Alpha 0 is pushed straight away, because the fade only reaches the player on the
			// next update.
			this.chara_[index].setColor(new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f));

			// 描画優先度変更
			if(this.chara_[index].emotePlayer_ != null){
				this.setEmoteDrawOrder(index);
			}
			if(this.chara_[index].charaPlayer_ != null){
				this.chara_[index].obj_.transform.SetAsLastSibling();
			}
		}

		// キャラクターを削除する
		private void deleteChara(int index)
		{
			// Indices past the end and an unallocated array are ignored. Release runs before init
			// because init does not destroy obj_.
			if(this.chara_ == null || this.chara_.Length <= index) return;

			this.chara_[index].Release();
			this.chara_[index].init();
		}

		// キャラクターに変更が発生した時のみ実行する
		private void changeChara(int index)
		{
			// 描画優先度変更
			if(this.chara_[index].emotePlayer_ != null){
				this.setEmoteDrawOrder(index);
			}
			if(this.chara_[index].charaPlayer_ != null){
				this.chara_[index].obj_.transform.SetAsLastSibling();
			}
		}

		// 作成されているEmoteのprefabで順番を入れ替える
		private void setEmoteDrawOrder(int index)
		{
			// 最前面を解除
			this.delEmoteDrawOrder(index);
			
			// 最前面に設定
			int last = -1;
			foreach(StoryChara c in this.chara_){
				if(c.id_ <= 0) continue;
				
				if(last < c.emoteOrder_){
					last = c.emoteOrder_;
				}
			}
			this.chara_[index].emoteOrder_ = last+1;
			
			// 表示順更新
			foreach(StoryChara c in this.chara_){
				if(c.id_ <= 0) continue;
				
				c.isEmoteOrder_ = true;
			}
			}

		// 前面を解除
		private void delEmoteDrawOrder(int index)
		{
			// Ranks above the removed one are each lowered by one, so the ranks stay contiguous
			// from 0.
			int del = this.chara_[index].emoteOrder_;
			if(0 <= del){
				this.chara_[index].emoteOrder_ = -1;
				
				foreach(StoryChara c in this.chara_){
					if(c.id_ <= 0) continue;
					
					if(del < c.emoteOrder_){
						c.emoteOrder_--;
					}
				}
			}
			
			// 表示順更新
			foreach(StoryChara c in this.chara_){
				if(c.id_ <= 0) continue;
				
				c.isEmoteOrder_ = true;
			}
		}
		
		// キャラクターのお片付け
		public void Set(int chara)
		{
			// Removes the character at once, with no fade. Non-positive or absent ids are ignored.
			if(chara <= 0) return;

			int index = this.getResIndex(chara);
			if(index < 0) return;

			this.deleteChara(index);
		}

		// キャラクターセット
		public IEnumerator Set(int chara, int posId, int sizeType, bool useEmote)
		{
			if(chara <= 0) yield break;
			
			int index = this.getResIndex(chara);
			if(index < 0){
				index = this.getEmptyIndex();
				if(index < 0) yield break;
			}

			StoryCharaPosData posData = StoryCharaPosData.get(posId, this.posData_);
			if(posData == null) yield break;

			StoryCharaSizeData sizeData = StoryCharaSizeData.get(chara, sizeType, this.sizeData_);
			if(sizeData == null) yield break;

			yield return this.mono_.StartCoroutine( this.CreateChara(index, chara, useEmote) );
			this.chara_[index].setData(posData, sizeData);
		}

		// キャラクターフェードイン
		public IEnumerator SetFadeIn(int chara, int posId, int sizeType, float sec, bool useEmote)
		{
			if(chara <= 0) yield break;
			
			int index = this.getResIndex(chara);
			if(index < 0){
				index = this.getEmptyIndex();
				if(index < 0) yield break;
			}

			StoryCharaPosData posData = StoryCharaPosData.get(posId, this.posData_);
			if(posData == null) yield break;

			StoryCharaSizeData sizeData = StoryCharaSizeData.get(chara, sizeType, this.sizeData_);
			if(sizeData == null) yield break;

			yield return this.mono_.StartCoroutine( this.CreateChara(index, chara, useEmote) );
			this.chara_[index].setData(posData, sizeData);

			this.chara_[index].action_.setFadeIn(sec);

			if(null != this.chara_[index].emotePlayer_){
				this.chara_[index].emotePlayer_.Skip();
			}
		}

		// キャラクターフェードアウト
		public void setFadeOut(int chara, float sec)
		{
			if(chara <= 0) return;
			
			int index = this.getResIndex(chara);
			if(index < 0){
				return;
			}

			this.changeChara(index);
			this.chara_[index].action_.setFadeOut(sec);
		}

		// キャラクタークロスフェード
		public IEnumerator SetCrossFade(int chara, int addChara, float sec, bool useEmote)
		{
			if(chara <= 0) yield break;

			int index1 = this.getResIndex(chara);
			if(index1 < 0){
				index1 = this.getEmptyIndex();
				if(index1 < 0) yield break;
			}

			int index2 = this.getResIndex(addChara);
			if(index2 < 0) yield break;


			StoryCharaPosData posData = StoryCharaPosData.get(this.chara_[index2].posId_, this.posData_);
			if(posData == null) yield break;
			
			StoryCharaSizeData sizeData = StoryCharaSizeData.get(chara, this.chara_[index2].sizeType_, this.sizeData_);
			if(sizeData == null) yield break;


			// 新キャラ作成
			yield return this.mono_.StartCoroutine( this.CreateChara(index1, chara, useEmote) );
			this.chara_[index1].setData(posData, sizeData);

			// 新キャラフェードイン
			this.chara_[index1].action_.setFadeIn(sec);

			this.changeChara(index2);

			// 旧キャラフェードアウト
			this.chara_[index2].action_.setFadeOut(sec);

		}

		// キャラクター動き
		public void SetMove(int chara, int moveId, float sec)
		{
			if(chara <= 0) return;
			
			int index = this.getResIndex(chara);
			if(index < 0){
				return;
			}

			StoryCharaPosData posData = StoryCharaPosData.get(this.chara_[index].posId_, this.posData_);
			if(posData == null) return;

			StoryCharaPosData moveData = StoryCharaPosData.get(moveId, this.posData_);
			if(moveData == null) return;

			this.changeChara(index);

			this.chara_[index].setMoveData(moveData);
			this.chara_[index].action_.setMove(posData.pos, moveData.pos, sec);
		}

		// キャラクター動いてフェードしていい感じ
		public IEnumerator SetMoveFadeIn(int chara, int posId, int moveId, int sizeType, float sec, bool useEmote)
		{
			if(chara <= 0) yield break;
			
			int index = this.getResIndex(chara);
			if(index < 0){
				index = this.getEmptyIndex();
				if(index < 0) yield break;
			}
			
			StoryCharaPosData posData = StoryCharaPosData.get(posId, this.posData_);
			if(posData == null) yield break;

			StoryCharaPosData moveData = StoryCharaPosData.get(moveId, this.posData_);
			if(moveData == null) yield break;

			StoryCharaSizeData sizeData = StoryCharaSizeData.get(chara, sizeType, this.sizeData_);
			if(sizeData == null) yield break;

			yield return this.mono_.StartCoroutine( this.CreateChara(index, chara, useEmote) );
			this.chara_[index].setData(posData, sizeData);
			this.chara_[index].setMoveData(moveData);

			this.chara_[index].action_.setFadeIn(sec);
			this.chara_[index].action_.setMove(posData.pos, moveData.pos, sec);
		}

		// キャラクターのフェードアウトしながら動いていい感じ
		public void SetMoveFadeOut(int chara, int moveId, float sec)
		{
			if(chara <= 0) return;
			
			int index = this.getResIndex(chara);
			if(index < 0){
				return;
			}
			
			StoryCharaPosData posData = StoryCharaPosData.get(this.chara_[index].posId_, this.posData_);
			if(posData == null) return;
			
			StoryCharaPosData moveData = StoryCharaPosData.get(moveId, this.posData_);
			if(moveData == null) return;
			
			this.changeChara(index);
			
			this.chara_[index].setMoveData(moveData);
			this.chara_[index].action_.setFadeOut(sec);
			this.chara_[index].action_.setMove(posData.pos, moveData.pos, sec);
		}

		// キャラクター動きクロスフェードしていい感じ
		public IEnumerator SetMoveCrossFade(int chara, int addChara, int moveId, float sec, bool useEmote)
		{
			if(chara <= 0) yield break;

			int index1 = this.getResIndex(chara);
			if(index1 < 0){
				index1 = this.getEmptyIndex();
				if(index1 < 0) yield break;
			}

			int index2 = this.getResIndex(addChara);
			if(index2 < 0) yield break;

			StoryCharaPosData posData = StoryCharaPosData.get(this.chara_[index2].posId_, this.posData_);
			if(posData == null) yield break;

			StoryCharaPosData moveData = StoryCharaPosData.get(moveId, this.posData_);
			if(moveData == null) yield break;

			StoryCharaSizeData sizeData = StoryCharaSizeData.get(chara, this.chara_[index2].sizeType_, this.sizeData_);
			if(sizeData == null) yield break;


			// 新キャラ作成
			yield return this.mono_.StartCoroutine( this.CreateChara(index1, chara, useEmote) );
			this.chara_[index1].setData(posData, sizeData);

			// 新キャラ移動
			this.chara_[index1].setMoveData(moveData);

			// 新キャラフェードイン
			this.chara_[index1].action_.setFadeIn(sec);
			this.chara_[index1].action_.setMove(posData.pos, moveData.pos, sec);

			this.changeChara(index2);

			// 旧キャラ移動
			this.chara_[index2].setMoveData(moveData);

			// 旧キャラフェードアウト
			this.chara_[index2].action_.setFadeOut(sec);
			this.chara_[index2].action_.setMove(posData.pos, moveData.pos, sec);
		}

		// 横方向に震えるアクション
		public void setSwingX(int chara, int distance, float sec)
		{
			if(chara <= 0) return;
			
			int index = this.getResIndex(chara);
			if(index < 0){
				return;
			}
			
			this.changeChara(index);
			this.chara_[index].action_.setSwingX(distance, sec);
		}

		// 縦方向に震えるアクション
		public void setSwingY(int chara, int distance, float sec)
		{
			if(chara <= 0) return;
			
			int index = this.getResIndex(chara);
			if(index < 0){
				return;
			}
			
			this.changeChara(index);
			this.chara_[index].action_.setSwingY(distance, sec);
		}

		// ランダム方向に震えるアクション
		public void setSwingRand(int chara, int distance)
		{
			if(chara <= 0) return;
			
			int index = this.getResIndex(chara);
			if(index < 0){
				return;
			}
			
			this.changeChara(index);
			this.chara_[index].action_.setSwingRand(distance);
		}

		// 震えるアクション停止
		public void setSwingStop(int chara)
		{
			if(chara <= 0) return;
			
			int index = this.getResIndex(chara);
			if(index < 0){
				return;
			}
			
			this.changeChara(index);
			this.chara_[index].action_.setSwingStop();
		}

		// ジャンプするアクション
		public void setJump(int chara, int distance, float sec)
		{
			if(chara <= 0) return;
			
			int index = this.getResIndex(chara);
			if(index < 0){
				return;
			}
			
			this.changeChara(index);
			this.chara_[index].action_.setJump(distance, sec);
		}

		// ジャンプするアクション停止
		public void setJumpStop(int chara)
		{
			if(chara <= 0) return;
			
			int index = this.getResIndex(chara);
			if(index < 0){
				return;
			}
			
			this.changeChara(index);
			this.chara_[index].action_.setJumpStop();
		}

		/// <summary>
		/// Brings the character to the front and changes its expression. Zero or negative face or
		/// body keep the current ones.
		/// </summary>
		public void setFace(int chara, int face, int body)
		{
			if(chara <= 0) return;
			
			int index = this.getResIndex(chara);
			if(index < 0){
				return;
			}
			
			this.changeChara(index);
			this.chara_[index].setFace(face, body);
		}
		
		/// <summary>
		/// Only the speaker is moved to the front. Every other shown character whose id is in
		/// talk_chara_ids also switches to its talk animation.
		/// </summary>
		public void setTalkStart(int chara, System.Collections.Generic.List<int> talk_chara_ids)
		{
			if(chara <= 0) return;

			int index = this.getResIndex(chara);
			if(index < 0){
				return;
			}

			this.changeChara(index);
			this.chara_[index].setTalk(true);

			// 他表情が設定されていれば他の表情もトークにする
			if(0 < talk_chara_ids.Count){
				foreach(StoryChara c in this.chara_){
					if(c.id_ < 0 || !talk_chara_ids.Contains(c.id_)) continue;

					c.setTalk(true);
				}
			}
		}

		/// <summary>
		/// Only characters currently talking are switched, so their emote timelines return to the
		/// loop variants.
		/// </summary>
		public void setTalkEnd()
		{
			foreach(StoryChara c in this.chara_){
				if(c.isTalk_){
					c.setTalk(false);
				}
			}
		}
	}
}
