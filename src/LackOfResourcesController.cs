/*
 * Checks a Transaction before the caller performs it and reports through an OnProcessDone callback
 * whether it may go ahead. There are three outcomes. If premium currency must be converted into
 * resources, a conversion popup is queued. If resources already suffice, the callback runs at once
 * with true. Otherwise a buy-premium popup is queued. The transaction and callback are kept in
 * fields so that the popup handlers can report the result later, which means a new
 * ProcessTransaction call replaces any pending one. Cameras are switched off while a popup is up
 * and switched back on when it closes, unless restoreCams has been cleared.
 */
using UnityEngine;

public class LackOfResourcesController
{
	/// <summary>
	/// Receives the processed transaction and whether the caller should go on to perform it; false
	/// means the player closed the popup without a successful conversion.
	/// </summary>
	public delegate void OnProcessDone ( Transaction _transaction, bool _success );			

	private Transaction			transaction;
	private OnProcessDone		onProcessDone;

	private Popup				popup;

	/// <summary>
	/// Set only after an accepted conversion has already reported success, so that the popup's
	/// later close does not also report failure.
	/// </summary>
	private bool 				acceptConversion;
	/// <summary>
	/// Read by OnPopupClosed to decide whether UI cameras come back; it is cleared when the flow
	/// moves on to the shop.
	/// </summary>
	private bool				restoreCams = true;

	/// <summary>
	/// Clears the stored references, so a popup event that arrives later finds no callback and
	/// reports nothing.
	/// </summary>
	public void Destroy()
	{
		transaction = null;
		onProcessDone = null;
		popup = null;
	}

	public void ProcessTransaction( Transaction _transaction, OnProcessDone _onProcessDone, MetricsManager.ESpentCurrency spentCurrency = MetricsManager.ESpentCurrency.other, string itemSkuBough = "" )
	{
		// Both flags are reset on every call because one controller instance is reused across
		// transactions.
		restoreCams = true;
		acceptConversion = false;

		if( _transaction.NeedsToConvertPCIntoResources() )
		{
			if( _transaction.GetConversionSoftCurrency() > 0 )
			{
				// Spending amounts are negative in transactions (callers build them with -price),
				// so negating the original soft currency gives the positive amount the player was
				// short of.
				InstanceManager.MetricsManager.NotifyNotEnoughtResources( false, -( _transaction.GetOriginalSoftCurrency() ), _transaction.GetConversionSoftCurrency(), spentCurrency, itemSkuBough );
			}

			transaction = _transaction;
			onProcessDone = _onProcessDone;

			PopupBuySC conversionPopup = null;

			// The variant that also shows resources is used only when at least one of the three
			// resource conversions is non-zero.
			if( transaction.GetConversionR1Currency() != 0 ||
			    transaction.GetConversionR2Currency() != 0 ||
			    transaction.GetConversionR3Currency() != 0 )
			{
				conversionPopup = InstanceManager.PopupFactory.GetPopupBuySCAndResources();
			}
			else
			{
				conversionPopup = InstanceManager.PopupFactory.GetPopupBuySC();
			}

			SSString text = SSString.GetSSStringTemp();
			text.Tid = "TID_NOT_ENOUGH_RESOURCES";

			// The premium conversion is negated so the popup receives a positive cost.
			conversionPopup.Setup( 	text, 
			                      	-_transaction.GetConversionPremiumCurrency(),
			                      	transaction.GetConversionSoftCurrency(), 
			                      	transaction.GetConversionR1Currency(), 
			                      	transaction.GetConversionR2Currency(), 
			                      	transaction.GetConversionR3Currency() );
			conversionPopup.onResponseBuy += OnConversionAccepted;

			// Stored so that OnConversionAccepted can close it, and so that the close event routes
			// back here to report the result.
			popup = conversionPopup;
			popup.onClosed += OnPopupClosed;

			// Hide everything behind the popup.
			UISceneController.Instance.SwitchCameras( false );

			InstanceManager.PopupManager.EnqueuePopup( popup );
		}
		else
		if( _transaction.HasEnoughResources() )
		{
			if( _onProcessDone != null )
			{
				_onProcessDone.Invoke( _transaction, true );
			}
		}
		else	// Not enough resources. Can't convert. Show buy PC popup!!!
		{
			PopupBuyPC insufficientFundsPopup = InstanceManager.PopupFactory.GetPopupBuyPC();

			transaction = _transaction;
			onProcessDone = _onProcessDone;

			// Example: a final premium amount of -50 with a balance of 20 gives 50 - 20 = 30
			// missing.
			long missing = - _transaction.GetFinalPremiumCurrency() - InstanceManager.MyUserData.premiumCurrency;
			SSString text = SSString.GetSSStringTemp();
			text.Tid = "TID_IU_POPUP_NOT_ENOUGH_PC_B_DESC";
			text.SetTagParamTid( "%U0", missing.ToString() );
			insufficientFundsPopup.Setup( 	text, missing );
			insufficientFundsPopup.onClosed += OnPopupClosed;
			popup = insufficientFundsPopup;

			// Hide everything behind the popup.
			UISceneController.Instance.SwitchCameras( false );

			InstanceManager.PopupManager.EnqueuePopup( insufficientFundsPopup );

			// If the store is not initialized, cameras stay off when this popup closes.
			restoreCams = InstanceManager.StoreManager.Initialized; // we want to restore cams in other secene        
		}
	}

	/// <summary>
	/// Reuses a ShopUI if one already exists in the scene; otherwise it opens one and listens for
	/// its close, so the pending callback is resolved only when the shop goes away.
	/// </summary>
	private void OpenShop()
	{
		// We want to show the shop popup
		ShopUI shopUI = Object.FindObjectOfType( typeof(ShopUI) ) as ShopUI;
		if( shopUI == null )
		{
			ShopUI newShopUI = InstanceManager.PopupManager.OpenShop( "shop_category_1", ShopUI.ShopType.Whole, false );
			newShopUI.onClosed += OnCloseShop;
		}
		else
		{
			shopUI.CloseInfoPopup ();
			shopUI.OpenShopCategory( null );
		}
	}

	private void OnConversionAccepted()
	{
		bool allOK = true;

		// The final premium amount is negative for a cost; for example, -40 against a balance of
		// 25 sends the player to the shop instead of succeeding.
		long finalPremiumCurrency = transaction.GetFinalPremiumCurrency();
		if( finalPremiumCurrency < 0 )
		{
			finalPremiumCurrency = -finalPremiumCurrency;
			if( finalPremiumCurrency > InstanceManager.MyUserData.premiumCurrency )
			{
				// The user doesn't have enough PC to convert.
				restoreCams = false;
				if( popup != null )
				{
					popup.Close( true );	// Close the conversion popup without viewing the fade.
				}

				OpenShop();

				allOK = false;
			}
		}

		if( allOK && 
		    onProcessDone != null )
		{
			// Must be set before the callback so that the popup's close handler skips its failure
			// report.
			acceptConversion = true;

			onProcessDone.Invoke( transaction, true );

			InstanceManager.MetricsManager.PlayerSpentCurrency(true, (long)Mathf.Abs(transaction.GetConversionPremiumCurrency()), transaction.metricsSpentItemSkuBought, MetricsManager.ESpentCurrency.nec_popup);
		}
	}

	private void OnConversionRejected()
	{
		if( onProcessDone != null )
		{
			onProcessDone.Invoke( transaction, false );
		}
	}

	private void OnPopupClosed( Popup _popup )
	{
		if( !acceptConversion &&
		    onProcessDone != null )
		{
			// The callback is cleared before it is invoked, so a second close event cannot report
			// failure twice.
			OnProcessDone callback = onProcessDone;
			onProcessDone = null;
			callback.Invoke( transaction, false );
		}

		// Restore UI cameras
		if( UISceneController.Instance != null )
		{
			// Evaluates to restoreCams.
			UISceneController.Instance.SwitchCameras( true && restoreCams ); // Restore cameras
		}
	}

	private void OnCloseShop( Popup _popup )
	{
		// Closing the shop always brings cameras back, even when the conversion path cleared the
		// flag.
		restoreCams = true;

		OnPopupClosed( _popup );
	}
}
