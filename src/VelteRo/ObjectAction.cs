/*
 * Holds the state of an action sub-scene: a Mode shared through a static property, objects for the
 * result and stamina-shortage views, and a Step value.
 */
using jp_co_norterix_data;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace VelteRo {
	public class ObjectAction : SubScene {

		//モード
		//-------------------------------------------------------------
		public enum Mode {
			NORMAL,					//通常
			STAMINA_NOT_ENOUGH,		//スタミナ不足
		}

		public static Mode mode { get; set; }

		//オブジェクト
		//-------------------------------------------------------------
		private GameObject result_;
		private GameObject notEnough_;
		private Text notEnoughCostText_;		//スタミナ不足のスタ数テキスト


		//進行状態
		//-------------------------------------------------------------
		private enum Step {
			ACTION,			//行動
			RESULT,			//行動結果
			NOT_ENOUGH,		//スタミナ不足
			FINISH,
		}
		private Step step_;
		private bool isChangeStep_;
		/// <summary>
		/// Sets the next step and raises isChangeStep_, so a new request is marked apart from the
		/// step value itself.
		/// </summary>
		private void RequestStep(Step step) {
			step_ = step;
			isChangeStep_ = true;
		}
	}
}
