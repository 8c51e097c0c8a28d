/*
 * Wraps Unity's in-app purchasing. RequestInitialize starts the store, and the store answers
 * through OnInitialized or OnInitializeFailed, which report to onIAPInitialize. RequestPurchase
 * starts a purchase, and ProcessPurchase leaves it pending while the Verify coroutine posts the
 * receipt to Url, signed with HMAC-SHA256 over Uid and the receipt. Only a reply whose result is 0
 * confirms the purchase. controller_ must be set by a successful initialization before any
 * purchase can start, and purchasing_ allows one purchase at a time; Purchased clears it on every
 * outcome that reaches onPurchased.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;
using jp_co_norterix_data;

namespace Norterix.YT.Iap
{
	/// <summary>
	/// IAPManager クラス.
	/// </summary>
	/// <remarks>
	/// ストアの初期化と購入を行い、購入のレシートを課金サーバ(Url)で検証してから結果を onPurchased で返す.
	/// </remarks>
	public class IAPManager : MonoBehaviour, IStoreListener
	{
		/// <summary>購入結果. Succeeded 以外はストアの失敗理由か、検証の失敗.</summary>
		public enum PurchaseResult
		{
			/// <summary>
			/// OnPurchaseFailed converts a store failure reason to this type by its name, so the
			/// members from PurchasingUnavailable to Unknown must keep the store's reason names;
			/// Succeeded and VerificationFailed come only from Verify.
			/// </summary>
			Succeeded,
			PurchasingUnavailable,
			ExistingPurchasePending,
			ProductUnavailable,
			SignatureInvalid,
			UserCancelled,
			PaymentDeclined,
			DuplicateTransaction,
			Unknown,
			VerificationFailed,
		}

		/// <summary>購入要求の結果.</summary>
		public enum RequestPurchaseResult
		{
			Succeeded,
			NotInitialized,
			ProductNotFound,
			Purchasing,
		}

		/// <summary>課金サーバに送るユーザID.</summary>
		public string Uid;
		/// <summary>課金サーバへの要求の署名(HMAC-SHA256)に使う鍵.</summary>
		public byte[] SecurityKey;
		/// <summary>レシートを検証する課金サーバのURL.</summary>
		public string Url;

		public Action<bool> onIAPInitialize;
		public Action<PurchaseResult, int, int> onPurchased;

		/// <summary>
		/// Set only in OnInitialized; while it is null, RequestPurchase returns NotInitialized.
		/// </summary>
		private IStoreController controller_;
		/// <summary>
		/// True from InitiatePurchase until Purchased runs; while it is set, RequestPurchase
		/// returns Purchasing.
		/// </summary>
		private bool purchasing_;

		/// <summary>
		/// ストアを初期化する. 結果は onIAPInitialize で返る.
		/// </summary>
		public void RequestInitialize( ConfigurationBuilder builder )
		{
			// The result comes later, through OnInitialized or OnInitializeFailed.
			UnityPurchasing.Initialize( this, builder );
		}

		/// <summary>
		/// 購入を要求する. 購入の結果は onPurchased で返る.
		/// </summary>
		public RequestPurchaseResult RequestPurchase( string productId )
		{
			if( controller_ == null ) {
				return RequestPurchaseResult.NotInitialized;
			}
			if( purchasing_ ) {
				return RequestPurchaseResult.Purchasing;
			}
			Product product = controller_.products.WithID( productId );
			// An id missing from the catalog, or a product that can't be bought now, is refused
			// before purchasing_ is touched.
			if( product == null || !product.availableToPurchase ) {
				return RequestPurchaseResult.ProductNotFound;
			}
			// Set before InitiatePurchase so that a second request made during the store's own
			// flow is refused.
			purchasing_ = true;
			controller_.InitiatePurchase( product );
			return RequestPurchaseResult.Succeeded;
		}

		public void OnInitialized( IStoreController controller, IExtensionProvider extensions )
		{
			controller_ = controller;
			if( onIAPInitialize != null ) { onIAPInitialize( true ); }
		}

		public void OnInitializeFailed( InitializationFailureReason error )
		{
			if( onIAPInitialize != null ) { onIAPInitialize( false ); }
		}

		public void OnPurchaseFailed( Product product, PurchaseFailureReason reason )
		{
			// The reason is mapped by name, so UserCancelled becomes PurchaseResult.UserCancelled;
			// money and worth are 0 on failure.
			Purchased( (PurchaseResult)Enum.Parse( typeof(PurchaseResult), reason.ToString() ), 0, 0 );
		}

		/// <summary>
		/// レシートを課金サーバで検証し終えるまで、購入は Pending のままにする.
		/// </summary>
		public PurchaseProcessingResult ProcessPurchase( PurchaseEventArgs e )
		{
			// Returning Pending keeps the transaction open; only a successful Verify calls
			// ConfirmPendingPurchase.
			StartCoroutine( Verify( e.purchasedProduct ) );
			return PurchaseProcessingResult.Pending;
		}

		/// <summary>
		/// uid, receipt と、その署名 sign を課金サーバに送る. 返答は {"result":0,"money":…,"worth":…}.
		/// </summary>
		private IEnumerator Verify( Product product )
		{
			string sign;
			// sign is HMAC-SHA256 over the UTF-8 bytes of Uid followed by the receipt;
			// BitConverter gives "AB-CD-…", and Replace and ToLower make it "abcd…", 64 hex
			// digits.
			using( HMACSHA256 hmac = new HMACSHA256( SecurityKey ) ) {
				sign = BitConverter.ToString( hmac.ComputeHash( Encoding.UTF8.GetBytes( Uid + product.receipt ) ) ).Replace( "-", "" ).ToLower();
			}
			WWWForm form = new WWWForm();
			form.AddField( "uid", Uid );
			form.AddField( "receipt", product.receipt );
			form.AddField( "sign", sign );
			WWW www = new WWW( Url, form );
			// The coroutine resumes on a later frame, after the POST has finished.
			yield return www;

			// On a network error the object is empty, so getInt falls back to -1 and the check
			// below reports VerificationFailed.
			JSON2Object reply = string.IsNullOrEmpty( www.error ) ? JSON2Parser.parseObject( www.text ) : new JSON2Object();
			if( reply.getInt( "result", -1 ) != 0 ) {
				Purchased( PurchaseResult.VerificationFailed, 0, 0 );
				yield break;
			}
			// The purchase is confirmed only after the server returned result 0; money and worth
			// are then read from the same reply.
			controller_.ConfirmPendingPurchase( product );
			Purchased( PurchaseResult.Succeeded, reply.getInt( "money" ), reply.getInt( "worth" ) );
		}

		private void Purchased( PurchaseResult result, int money, int worth )
		{
			// Cleared before the callback, so the handler can call RequestPurchase again at once.
			purchasing_ = false;
			if( onPurchased != null ) { onPurchased( result, money, worth ); }
		}
	}
}
