/*
 * Facebook manager for the Gameroom build, built on the Facebook Unity SDK. Initialize starts the
 * SDK if needed, activates the app and logs in with read permissions, repeating the login until a
 * token arrives. It then stores the user id, loads profile fields through the Graph API and only
 * then calls the init callback. Buy opens a Canvas pay dialog and reports the outcome through
 * IAPManager.
 */
using System.Collections.Generic;
using Facebook.Unity;
using Garmerel.Native.Crossplatform;
using UnityEngine;

public sealed class GameroomFacebookManager : BaseFacebookManager
{
    private System.Action _onInitDone;

	public override void LogInWithReadPermissions(System.Action onSuccess = null, System.Action onFail = null)
	{
		// When already logged in, success is reported at once and no dialog opens.
		if (FB.IsLoggedIn) {
			if (onSuccess != null)
				onSuccess();
			return;
		}

		FB.LogInWithReadPermissions(READ_PERMISSIONS, result => {

			Debug.Log("LoginCallback");
			if (FB.IsLoggedIn)
			{
                if (onSuccess != null)
				    onSuccess();
				Debug.Log("Logged in with ID: " + AccessToken.CurrentAccessToken.UserId + 
				          "\nGranted Permissions: " + Facebook.Unity.Utilities.ToCommaSeparateList(AccessToken.CurrentAccessToken.Permissions));
			}
			else
			{
				if (result.Error != null)
				{
					Debug.LogError(result.Error);
				}
				Debug.Log("Not Logged In");
                if (onFail != null)
                    onFail();
			}
			
		});
	}

	/// <summary>
	/// finalResult is set only inside the pay callback, so the return value reflects the payment
	/// only if that callback ran before Pay returned; OnPurchaseProcessed carries the outcome in
	/// every case.
	/// </summary>
	public override bool Buy(string storeId, int bankId)
	{
		var url = string.Format("https://store.example/game-fbgr/platform.fbProduct/?id={0}&locale=en", bankId);
		var finalResult = false;
		FB.Canvas.Pay(url, "purchaseitem", 1, null, null, null, null, null, result => {
			Debug.Log("PayCallback");
			if (result.Error != null) {
				Debug.LogError("Error " + result.Error);
				OnBuyCallback(bankId, storeId, PurchaseResult.failure);
				return;
			}
			
			
			Debug.Log("RAW " + result.RawResult);
			object lObj;
			// With a status key, success is reported only for the value "completed", and failure
			// is reported for a null value.
			if (result.ResultDictionary.TryGetValue("status", out lObj))
			{
				if (lObj!=null)
				{
					string sStatusId = lObj.ToString();
					Debug.Log("Payment complete");
					Debug.Log("Status id:" + sStatusId);
					if (sStatusId == "completed")
					{
						finalResult = true;
						OnBuyCallback(bankId, storeId, PurchaseResult.success);
					}
				}
				else
				{
					Debug.Log("Payment error");
					OnBuyCallback(bankId, storeId, PurchaseResult.failure);
				}
				
			}
			else if (result.ResultDictionary.TryGetValue("did_complete", out lObj))
			{
				if (lObj!=null)
				{
					string sStatusId = lObj.ToString();
					Debug.Log("Payment complete");
					Debug.Log("Status id:" + sStatusId);
					// "True" is what bool.ToString gives for true.
					if (sStatusId == "True")
					{
						finalResult = true;
						OnBuyCallback(bankId, storeId, PurchaseResult.success);
					}
				}
			}
			else if (result.Cancelled)
			{
				Debug.Log("Payment cancel");
				OnBuyCallback(bankId, storeId, PurchaseResult.cancel);

			}
			else
			{
				Debug.Log("Payment error");
				OnBuyCallback(bankId, storeId, PurchaseResult.failure);

			}
			
		});
		return finalResult;
	}

	/// <summary>
	/// Calls IAPManager's listener if one is set, and calls LogFbPurchase only on success.
	/// </summary>
	private void OnBuyCallback(int bankId, string storeId, PurchaseResult result)
	{
		if (IAPManager.Instance.OnPurchaseProcessed != null)
			IAPManager.Instance.OnPurchaseProcessed(bankId, storeId, result);
		if (result == PurchaseResult.success)	
			IAPManager.Instance.LogFbPurchase(storeId);
	}

	public override void GetPlayerInfo(System.Action callback)
	{
		// The callback is held in a shared field, so a second call made before the reply replaces
		// the first callback.
		playerInfoCallback = callback;
		FB.API("/me?fields=id,first_name,picture.width(128).height(128),gender,birthday,location", HttpMethod.GET, GetPlayerInfoCallback);
    }

	protected override void GetPlayerInfoCallback(IGraphResult result)
    {
		Debug.Log("GetPlayerInfoCallback");
		// On error the callback is still called once and cleared, so Initialize keeps going with
		// the profile fields unset.
		if (result.Error != null)
		{
			Debug.LogError(result.Error);
			if (playerInfoCallback != null)
			{
				playerInfoCallback();
				playerInfoCallback = null;
			}
			return;
		}

		Debug.Log(result.RawResult);
		if (Facebook.Unity.Utilities.TryGetValue(result.ResultDictionary, "first_name", out string name)) {
			Debug.Log("User first_name: " + name);
			Username = name;
		}

		if (Facebook.Unity.Utilities.TryGetValue(result.ResultDictionary, "gender", out string gender))
		{
			Debug.Log("User gender: " + gender);
			Gender = gender;
		}

		if (Facebook.Unity.Utilities.TryGetValue(result.ResultDictionary, "birthday", out string birthday))
        {
            Debug.Log("User birthday: " + birthday);
            Birthday = birthday;
        }

		// location is a nested object; only its name field is stored.
		if (result.ResultDictionary.TryGetValue("location", out object locationObj)) { 
		    if (locationObj is Dictionary<string, object> && 
		        Facebook.Unity.Utilities.TryGetValue((Dictionary<string, object>) locationObj, "name", out string location))
		    {
		        Debug.Log("User location: " + location);
		        Location = location;
		    }
		}
		
		if (playerInfoCallback != null)
		{
			playerInfoCallback();
            playerInfoCallback = null;
        }
    }

	public override void Initialize(System.Action onInitDone)
	{
		_onInitDone = onInitDone;
		if (FB.IsInitialized) {
			// Already initialized, signal an app activation App Event
			OnFbInitComplete();
		} else {
			// Initialize the Facebook SDK
			FB.Init(OnFbInitComplete);
		}
	}
		
    private void OnFbInitComplete()
    {
		FB.ActivateApp();
		FB.LogInWithReadPermissions(READ_PERMISSIONS, OnFbLoginDone);
    }

	private void OnFbLoginDone(ILoginResult result)
	{
		Debug.Log("FB.IsLoggedIn: " + FB.IsLoggedIn);
		// Any result without a login and a token starts the login again, so _onInitDone waits
		// until a login succeeds.
		if (!FB.IsLoggedIn || (result == null || result.AccessToken == null))
		{
			FB.LogInWithReadPermissions(READ_PERMISSIONS, OnFbLoginDone);
			return;
		}		

		Debug.Log("FB.AccessToken.UserId: " + result.AccessToken.UserId);

		UserId = result.AccessToken.UserId;
		// The Facebook user id also becomes the shared unique id.
		SharedPrefs.UniqueId = result.AccessToken.UserId;

	    Debug.Log("FB.GetUserInfo");
	    GetPlayerInfo(() =>
	    {
	        Debug.Log("FB.GetUserInfo: done");
	        if (_onInitDone != null) _onInitDone();
	    });
	    // This is logged right after the profile request is sent, not when it returns.
	    FacebookEventManager.LogCompletedRegistrationEvent("OnInitialize FbGameroom");
	}
}
