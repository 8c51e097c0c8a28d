using UnityEngine;
using System.Collections.Generic;

namespace VelteRo
{
	/// <summary>
	/// Const text.
	/// </summary>
	public static class ConstText 
	{
		/// <summary>
		/// メンテナンスエラー.
		/// </summary>
		/// <returns>The mainte.</returns>
		public static DialogText Mainte()
		{
			return new DialogText("メンテナンス中", "現在メンテナンス中です。", "タイトルに戻ります。");
		}
		
		/// <summary>
		/// セッション切れ.
		/// </summary>
		/// <returns>The session out.</returns>
		public static DialogText SessionOut(int result = 0)
		{
            // The result parameter is never read, so every session loss shows the same text
            // whatever code the caller passes.
            const string sessionOut = "通信エラー";
            return new DialogText(sessionOut, "サーバーとの通信が切れたため", "タイトルに戻ります。");
		}

		/// <summary>
		/// 日付が変わった.
		/// </summary>
		/// <returns>The change date.</returns>
		public static DialogText ChangeDate()
		{
			return new DialogText("再ログイン", "日付が変わりました", "再ログインのため、タイトルに戻ります。");
		}

		/// <summary>
		/// 通信エラー
		/// </summary>
		/// <returns>The error.</returns>
		public static DialogText ConnectError(int result = 0)
		{
            // The result parameter is never read; all callers get the same generic processing
            // error text.
            const string error = "処理エラー";
			return new DialogText(error, "情報の取得に失敗しました。", "時間をおいてから", "もう一度操作してください。");
		}

		/// <summary>
		/// 通信失敗
		/// </summary>
		/// <returns>The failed.</returns>
		public static DialogText ConnectFailed()
		{
			return new DialogText("通信エラー", "通信エラーが発生しました。", "電波状態のよい所で", "もう一度操作してください。");
		}


		/// <summary>
		/// NGワード.
		/// </summary>
		/// <returns>The NG word.</returns>
		public static DialogText NGWord()
		{
			return new DialogText("NGワードの確認", "使用できない言葉が入ってます。", "入力内容を確認して", "もう一度操作してください。");
		}

		/// <summary>
		/// 空き容量足りない
		/// </summary>
		/// <returns>The storage.</returns>
		public static DialogText Storage()
		{
			return new DialogText("空き容量不足", "ゲームをプレイするために必要な", "空き容量が不足しています。", "空き容量を確保してもう一度操作してください。");
		}

		/// <summary>
		/// コピー完了テキスト.
		/// </summary>
		/// <returns>The copy.</returns>
		public static DialogText CopyString()
		{
			return new DialogText("コピー完了", "ユーザーIDを", "クリップボードにコピーしました。");
		}

		/// <summary>
		/// コード発行完了したテキスト
		/// </summary>
		/// <returns>The contact success.</returns>
		public static DialogText Issue()
		{
			return new DialogText("引継ぎ完了", "データの引き継ぎが完了しました。");
		}

		/// <summary>
		/// 端末情報が取得できなかったテキスト
		/// </summary>
		/// <returns>The contact.</returns>
		public static DialogText IssueEmptyUDID()
		{
			return new DialogText("引継ぎエラー", "端末情報が取得できませんでした。");
		}


		/// <summary>
		/// コード確認入力失敗空白
		/// </summary>
		/// <returns>The contact empty.</returns>
		public static DialogText IssueEmpty()
		{
			return new DialogText("引継ぎエラー", "引き継ぎコードとパスワードを", "入力してください。");
		}

		/// <summary>
		/// コード確認入力失敗失敗
		/// </summary>
		/// <returns>The contact error.</returns>
		public static DialogText IssueError()
		{
			return new DialogText("引継ぎエラー", "引継ぎコードとパスワードが一致しませんでした。", "入力内容を確認してください。");
		}


		/// <summary>
		/// 名前空欄.
		/// </summary>
		/// <returns>The name empty.</returns>
		public static DialogText NameEmpty()
		{
			return new DialogText("入力の確認", "空欄となっている箇所があります。", "名前と誕生日を入力してください。");
		}

		/// <summary>
		/// 新規登録の制限.
		/// </summary>
		/// <returns>The create.</returns>
		public static DialogText CannotCreate()
		{
			return new DialogText("新規登録の制限", "現在、新規の登録を制限しています", "詳しくは公式サイトでご確認ください。");
		}

		/// <summary>
		/// アカウントの凍結.
		/// </summary>
		/// <returns>The ban.</returns>
		public static DialogText Ban()
		{
			return new DialogText("アカウントの凍結", "このアカウントは凍結されています。");
		}


		/// <summary>
		/// キャッシュ破棄完了
		/// </summary>
		/// <returns>The cache clear.</returns>
		public static DialogText CacheClear()
		{
			return new DialogText("キャッシュクリア完了", "キャッシュデータのクリアが完了しました。");
		}

		/// <summary>
		/// Friends the order finished.
		/// </summary>
		/// <returns>The order finished.</returns>
		public static DialogText FriendOrder()
		{
			return new DialogText("フレンド申請完了", "フレンド申請が完了しました。");
		}


		/// <summary>
		/// すでにフレンド申請済み.
		/// </summary>
		/// <returns>The friend order already.</returns>
		public static DialogText FriendOrderAlready()
		{
			return new DialogText("フレンド申請済み", "既にフレンド申請を送っています。");
		}

		/// <summary>
		/// 相手からフレンド申請来ている
		/// </summary>
		/// <returns>The friend order follower.</returns>
		public static DialogText FriendOrderFollower()
		{
			return new DialogText("フレンド申請受け取り済み", "既に相手から申請が来ています。");
		}

		/// <summary>
		/// Friends the order friend.
		/// </summary>
		/// <returns>The order friend.</returns>
		public static DialogText FriendOrderFriend()
		{
			return new DialogText("フレンド成立済み", "既にフレンドとなっています。");
		}

		/// <summary>
		/// Friends the order my limit.
		/// </summary>
		/// <returns>The order my limit.</returns>
		public static DialogText FriendOrderMyLimit()
		{
			return new DialogText("フレンド数上限", "フレンド数が上限に達しているため", "フレンド申請ができません。");
		}

		/// <summary>
		/// Friends the order target limit.
		/// </summary>
		/// <returns>The order target limit.</returns>
		public static DialogText FriendOrderTargetLimit()
		{
			return new DialogText("フレンド数上限", "相手のフレンド数が上限に達しているため", "フレンド申請ができません。");
		}


		/// <summary>
		/// Friends the order cancel.
		/// </summary>
		/// <returns>The order cancel.</returns>
		public static DialogText FriendOrderCancel()
		{
			return new DialogText("フレンド申請キャンセル", "フレンド申請をキャンセルしました。");
		}

		/// <summary>
		/// フレンド成立
		/// </summary>
		/// <returns>The agree.</returns>
		public static DialogText FriendAgree(string name)
		{
			// The name fills the first line as "{name}さんと"; a null name formats as an empty
			// string, so the line reads just "さんと".
			return new DialogText("フレンド成立", string.Format("{0}さんと", name), "フレンドになりました。");
		}

		/// <summary>
		/// Friends the agree not exist.
		/// </summary>
		/// <returns>The agree not exist.</returns>
		public static DialogText FriendAgreeNotExist()
		{
			return new DialogText("フレンド不成立", "申請がキャンセルとなったため", "承認が無効となりました。");
		}

		/// <summary>
		/// Friends the agree my limit.
		/// </summary>
		/// <returns>The agree my limit.</returns>
		public static DialogText FriendAgreeMyLimit()
		{
			return new DialogText("フレンド不成立", "フレンド数が上限に達しているため", "申請の承認ができません。");
		}

		/// <summary>
		/// 相手フレンド数上限
		/// </summary>
		/// <returns>The agree target limit.</returns>
		public static DialogText FriendAgreeTargetLimit()
		{
			return new DialogText("フレンド不成立", "相手のフレンド数が上限に達しているため", "申請の承認ができません。");
		}

		/// <summary>
		/// フレンド非成立
		/// </summary>
		/// <returns>The reject.</returns>
		public static DialogText FriendReject()
		{
			return new DialogText("フレンド不成立", "フレンド申請を断りました。");
		}

		/// <summary>
		/// Friends the remove.
		/// </summary>
		/// <returns>The remove.</returns>
		public static DialogText FriendRemove()
		{
			return new DialogText("フレンド解除", "フレンドを解除しました。");
		}


		/// <summary>
		/// 仲間申請完了
		/// </summary>
		/// <returns>The order finished.</returns>
		public static DialogText TeamOrder()
		{
			return new DialogText("仲間申請完了", "仲間申請が完了しました。");
		}


		/// <summary>
		/// すでに仲間申請済
		/// </summary>
		/// <returns>The friend order already.</returns>
		public static DialogText TeamOrderAlready()
		{
			return new DialogText("仲間申請済み", "既に仲間申請を送っています。");
		}

		/// <summary>
		/// Team the order follower.
		/// </summary>
		/// <returns>The order follower.</returns>
		public static DialogText TeamOrderFollower()
		{
			return new DialogText("仲間申請受け取り済み", "既に相手から申請が来ています。");
		}

		/// <summary>
		/// すでに仲間成立済
		/// </summary>
		/// <returns>The order friend.</returns>
		public static DialogText TeamOrderFriend()
		{
			return new DialogText("仲間成立済み", "既に仲間となっています。");
		}

		/// <summary>
		/// 仲間数上限
		/// </summary>
		/// <returns>The order my limit.</returns>
		public static DialogText TeamOrderMyLimit()
		{
			return new DialogText("仲間数上限", "仲間数が上限に達しているため", "仲間申請ができません。");
		}

		/// <summary>
		/// 相手仲間数上限
		/// </summary>
		/// <returns>The order target limit.</returns>
		public static DialogText TeamOrderTargetLimit()
		{
			return new DialogText("仲間数上限", "相手の仲間数が上限に達しているため", "仲間申請ができません。");
		}


		/// <summary>
		/// 仲間申請キャンセル
		/// </summary>
		/// <returns>The order cancel.</returns>
		public static DialogText TeamOrderCancel()
		{
			return new DialogText("仲間申請キャンセル", "仲間申請をキャンセルしました。");
		}

		/// <summary>
		/// 仲間成立
		/// </summary>
		/// <returns>The agree.</returns>
		public static DialogText TeamAgree(string name)
		{
			// Same layout as FriendAgree: the name is embedded in the first line, followed by the
			// fixed second line.
			return new DialogText("仲間成立", string.Format("{0}さんと", name), "仲間になりました。");
		}

		/// <summary>
		/// すでに仲間申請キャンセルとなっています。
		/// </summary>
		/// <returns>The agree not exist.</returns>
		public static DialogText TeamAgreeNotExist()
		{
			return new DialogText("仲間不成立", "申請がキャンセルとなったため", "承認が無効となりました。");
		}

		/// <summary>
		/// 仲間数上限
		/// </summary>
		/// <returns>The agree my limit.</returns>
		public static DialogText TeamAgreeMyLimit()
		{
			return new DialogText("仲間不成立", "仲間数が上限に達しているため", "申請の承認ができません。");
		}

		/// <summary>
		/// 相手仲間数上限
		/// </summary>
		/// <returns>The agree target limit.</returns>
		public static DialogText TeamAgreeTargetLimit()
		{
			return new DialogText("仲間不成立", "相手の仲間数が上限に達しているため", "申請の承認ができません。");
		}

		/// <summary>
		/// 仲間申請拒否
		/// </summary>
		/// <returns>The reject.</returns>
		public static DialogText TeamReject()
		{
			return new DialogText("仲間不成立", "仲間申請を断りました。");
		}

		/// <summary>
		/// メッセージ送信失敗
		/// </summary>
		/// <returns>The send error.</returns>
		public static DialogText MessageSendError()
		{
			return new DialogText("メッセージの送信制限", "現在メッセージ送信が制限されています。");
		}

		/// <summary>
		/// 食材作成の予約枠上限.
		/// </summary>
		/// <returns>The food material slot limit.</returns>
		public static DialogText FoodMaterialSlotLimit()
		{
			return new DialogText("予約枠上限", "予約枠が全て埋まっています。", "作成が完了してる食材を回収するか", "予約枠を拡張してください。");
		}

		/// <summary>
		/// 食材の所持上限.
		/// </summary>
		/// <returns>The food material stragety limit.</returns>
		public static DialogText FoodMaterialStragetLimit()
		{
			return new DialogText("食材作成上限", "この食材の所持上限に達しているため", "これ以上作成できません。");
		}

		/// <summary>
		/// Lvup テキスト
		/// </summary>
		/// <returns>The level up text.</returns>
		/// <param name="name">Name.</param>
		/// <param name="lv">Lv.</param>
		/// <param name="max_lv">Max lv.</param>
		public static DialogText FoodLvup (string name, int lv, int max_lv) {
			// The counter is shared by both loops, so filled stars stop at min(lv, max_lv) and
			// empty stars pad to max_lv; lv 2 of max 5 gives ★★☆☆☆.
			int i = 0;
			string stars = string.Empty;
			// Clamping by max_lv keeps the row at max_lv characters even if lv exceeds it; lv 7 of
			// max 5 gives ★★★★★.
			for (; i < lv && i < max_lv; ++i) {
				stars += "★";
			}
			// A zero or negative max_lv leaves stars empty, so the middle line is blank.
			for (; i < max_lv; ++i) {
				stars += "☆";
			}
			return new DialogText("料理レベルアップ", string.Format("{0}レベルが", name), stars, "になりました。");
		}

		/// <summary>
		/// 新規解放 
		/// </summary>
		/// <returns>The open new food.</returns>
		/// <param name="name">Name.</param>
		public static DialogText OpenNewFood (string name) {
			// The name stands alone on the first line and the next line continues the sentence, so
			// callers pass the bare dish name.
			return new DialogText("料理レシピ解放", name, "が作成できるようになりました。");
		}

		/// <summary>
		/// 未解放の食材.
		/// </summary>
		/// <returns>The limited food material.</returns>
		public static DialogText LimitedFoodMaterial()
		{
			return new DialogText("未解放の食材", "未解放のため", "この食材を作成することはできません。");
		}

		/// <summary>
		/// 未解放の料理
		/// </summary>
		/// <returns>The limited food.</returns>
		public static DialogText LimitedFood()
		{
			return new DialogText("未解放の料理", "未解放のため", "この料理を作成することはできません。");
		}

		/// <summary>
		/// カードストーリー未解放の場合
		/// </summary>
		/// <returns>The story limited.</returns>
		public static DialogText CardStoryLimited()
		{
			return new DialogText("ストーリー未解放", "解放されているカードストーリーはありません。", "ランウェイロードを進めることで", "ストーリーを解放することができます。");
		}

		/// <summary>
		/// このカードで解放されるストーリーがない場合
		/// </summary>
		/// <returns>The story nothing.</returns>
		public static DialogText CardStoryNothing()
		{
			return new DialogText("カードストーリー", "このカードで解放される", "ストーリーはありません。");
		}

		/// <summary>
		/// カード売却不可
		/// </summary>
		/// <returns>The cannot sale.</returns>
		public static DialogText CardCannotSale()
		{
			return new DialogText("カード売却", "所持枚数が1枚のカードは", "売却することができません。");
		}

		/// <summary>
		/// トレード
		/// </summary>
		/// <returns>The trade.</returns>
		/// <param name="dia">Dia.</param>
		/// <param name="coin">Coin.</param>
		public static DialogText Trade(int dia, int coin)
		{
			MUtility mUtility = MasterData.Get().mUtility;
			// Unit texts come from master data, so MasterData must be loaded before this dialog is
			// built.
			return new DialogText("購入確認", string.Format("{0}{1}で", dia, mUtility.dia_unit_text), string.Format("{0}{1}を購入しますか？", coin, mUtility.money_unit_text));
		}

		/// <summary>
		/// ウィンドウ完了トレード
		/// </summary>
		/// <returns>The trade succeed.</returns>
		/// <param name="coin">Coin.</param>
		/// <param name="coin_unit">Coin unit.</param>
		public static DialogText TradeSucceed(int coin, string coin_unit)
		{
			MUtility mUtility = MasterData.Get().mUtility;
			return new DialogText("購入完了", string.Format("{0}{1}購入しました。", coin, mUtility.money_unit_text));
		}

		#region pay
		/// <summary>
		/// ダイヤ購入ウインドウ(購入パック0個)
		/// </summary>
		/// <returns>The empty.</returns>
		public static DialogText PaymentEmpty()
		{
			return new DialogText("ダイヤ購入", "現在購入できる商品がありません。");
		}

		/// <summary>
		/// ダイヤ購入ウインドウ
		/// </summary>
		/// <returns>The payment.</returns>
		public static DialogText Payment(int yen, string item)
		{
			// The price is formatted as a plain integer with the yen suffix, so no thousands
			// separator appears.
			return new DialogText("購入確認", string.Format("{0}円で", yen), string.Format("{0}を購入しますか？", item));
		}

		/// <summary>
		/// ダイヤ購入ウインドウ成功時
		/// </summary>
		/// <returns>The payment.</returns>
		public static DialogText PaymentSucceed(string item, bool isOmake)
		{
            // Only the bonus case adds a third line telling the player where the extra items go.
            if (isOmake)
            {
                return new DialogText("購入完了", string.Format("{0}を購入しました。", item), "おまけはプレゼントボックスに入ります。");
            }
            else
            {
                return new DialogText("購入完了", string.Format("{0}を購入しました。", item));
            }
		}

		/// <summary>
		/// 課金エラー１
		/// </summary>
		/// <returns>The payment.</returns>
		public static DialogText PaymentError1()
		{
			return new DialogText("処理エラー", "アプリ内課金モジュールを", "アクティベートできませんでした。");
		}

		/// <summary>
		/// 課金エラー２
		/// </summary>
		/// <returns>The payment.</returns>
		public static DialogText PaymentError2(int error)
		{
			// The numeric error code is shown in parentheses on its own line so support can
			// identify the failure.
			return new DialogText("購入失敗", "購入処理に失敗しました。", string.Format("({0})", error));
		}

		/// <summary>
		/// 課金エラー３
		/// </summary>
		/// <returns>The payment.</returns>
		public static DialogText PaymentErrorDevelop()
		{
			return new DialogText("購入失敗", "開発環境では課金テストはできません。", string.Format("{0}はデバッグで増やしてください。", MasterData.Get().mUtility.dia_unit_text));
		}
		#endregion

		#region common

		/// <summary>
		/// Builds its text from master data, so it needs MasterData loaded first.
		/// </summary>
		public static DialogText NotEnoughDia()
		{
			MUtility mUtility = MasterData.Get().mUtility;
			return new DialogText("購入確認", string.Format("{0}が不足しています", mUtility.dia_unit_text));
		}

		/// <summary>
		/// Builds its text from master data, so it needs MasterData loaded first.
		/// </summary>
		public static DialogText NotEnoughCoin()
		{
			MUtility mUtility = MasterData.Get().mUtility;
			return new DialogText("購入確認", string.Format("{0}が不足しています", mUtility.money_unit_text));
		}

		public static DialogText OutOfSale()
		{
			return new DialogText("開催期間外", "開催期間が終了しています。");
		}
		#endregion

		#region interior

		public static DialogText InteriorBuyLimited()
		{
			return new DialogText("配置個数の確認", "これ以上このインテリアを", "配置することはできません。");
		}

		public static DialogText CannotSmallRoom()
		{
			return new DialogText("拡張範囲の確認", "インテリアが置かれているため", "これ以上小さくできません。", "インテリアを整理して下さい。");
		}

		/// <summary>
		/// インテリア
		/// </summary>
		/// <returns>The not enough coin interior.</returns>
		public static DialogText NotEnoughCoinInterior()
		{
			return new DialogText("所持コイン不足", "コインが不足しているため", "インテリアを購入することができません。");
		}
		#endregion

		/// <summary>
		/// Dialog content built from a title and a list of body lines; the body holds two or three
		/// lines depending on the constructor used.
		/// </summary>
		public class DialogText
		{
			/// <summary>
			/// The single-line form puts an empty first line before the text, so every dialog has
			/// at least two lines and short messages sit on the second.
			/// </summary>
			public DialogText(string _title, string text1)
			{
				this.title = _title;
				this.texts = new List<string>();
				this.texts.Add(string.Empty);
				this.texts.Add(text1);
			}

			public DialogText(string _title, string text1, string text2)
			{
				this.title = _title;
				this.texts = new List<string>();
				this.texts.Add(text1);
				this.texts.Add(text2);
			}

			public DialogText(string _title, string text1, string text2, string text3)
			{
				this.title = _title;
				this.texts = new List<string>();
				this.texts.Add(text1);
				this.texts.Add(text2);
				this.texts.Add(text3);
			}

			/// <summary>
			/// The setters are private, so the title and the list reference are fixed after
			/// construction, though the list contents can still be changed by any holder.
			/// </summary>
			public string title { get; private set; }
			public List<string> texts { get; private set; } 
		}
	}

}//VelteRo
