/*
 * Sends game analytics events to the AppsFlyer SDK. TryInitialize asks SharedPrefs for a unique id
 * and passes Initialize as the callback, which configures and starts the SDK and sets the flag
 * exposed by Enable. Each Log method returns early until that flag is set. Otherwise it builds a
 * string dictionary of event values, sends it through trackRichEvent and writes a line to the
 * Unity console. The bank, offer and ads methods also read the current level and a money count
 * from UserData.Instance, and SendRevenue needs a three-letter currency stored earlier through
 * SetCurrency.
 */
using System.Collections.Generic;
using System.Globalization;
using Garmerel.Native.Crossplatform;
using UnityEngine;

public class AppsFlyerHelper
{
	/// <summary>
	/// Currency code attached to purchase events; it is written by SetCurrency and read by
	/// SendRevenue, which accepts only three-character values.
	/// </summary>
	public static string currency;

	private static bool _isInited;

	public static void TryInitialize()
	{
		if (!_isInited)
		{
			// Initialization runs in the callback rather than here, so Enable stays false until
			// GenerateUniqueId invokes Initialize.
			SharedPrefs.GenerateUniqueId(string.Empty, Initialize);
		}
	}

	private static void Initialize()
	{
		// Once one callback has set the flag, any later callback returns here without touching the
		// SDK again.
		if (_isInited)
		{
			return;
		}

		// An empty id leaves the flag unset, so a later TryInitialize call can try again.
		if (string.IsNullOrEmpty(SharedPrefs.UniqueId))
		{
			Debug.Log("AppsFlyer SharedPrefs.UniqueId is empty!");
			return;
		}

		Debug.Log("Start AppsFlyer initialization");
		// Setting the flag here turns on every Log method from this point.
		_isInited = true;
		AppsFlyer.setIsDebug(Debug.isDebugBuild);
		// The customer user id is the same SharedPrefs id that was checked for emptiness above.
		AppsFlyer.setCustomerUserID(SharedPrefs.UniqueId);
		Debug.Log($"AppsFlyer CustomerUserID = {SharedPrefs.UniqueId}");
		Debug.Log($"AppsFlyer unique install ID = {AppsFlyer.getAppsFlyerId()}");
		AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY", "AppsFlyerTrackerCallbacks");
		AppsFlyer.setAppID("YOUR_APP_ID");
		AppsFlyer.setGCMProjectNumber("YOUR_GCM_PROJECT_NUMBER");
		AppsFlyer.trackAppLaunch();
	}

    /// <summary>
    /// Read-only view of the initialization flag; each event method checks it first.
    /// </summary>
    public static bool Enable {
        get {
            return _isInited;
        }
    }

	public static void LogFirstTutorStepFinished()
	{
		if (!Enable)
		{
			return;
		}

		var evenValues = new Dictionary<string, string>
		{
			{"success", "true"}
		};
		AppsFlyer.trackRichEvent("first_tutor_step_finished", evenValues);
		Debug.Log("AppsFlyer log event: LogFirstTutorStepFinished");
	}
	
	public static void LogTutorialCompleted(bool isSuccess, int levelOrder)
	{
		if (!Enable)
		{
			return;
		}

		// bool.ToString produces "True" or "False", unlike the lowercase literal "true" sent by
		// LogFirstTutorStepFinished.
		var evenValues = new Dictionary<string, string>
		{
			{"success", isSuccess.ToString()},
			{"levelOrder", levelOrder.ToString()}
		};
		AppsFlyer.trackRichEvent("tutor_completed", evenValues);
		Debug.Log("AppsFlyer log event: LogTutorialCompleted");
	}

	public static void LogLevelAchieved(int levelOrder, int leftMoves, int totalHardSpend)
	{
		if (!Enable)
		{
			return;
		}

		// These are the same three keys LogLevelFail sends; only the event name differs.
		var evenValues = new Dictionary<string, string>
		{
			{"af_level", levelOrder.ToString()},
			{"leftMoves", leftMoves.ToString()},
			{"totalHardSpend", totalHardSpend.ToString()}
		};
		AppsFlyer.trackRichEvent("af_level_achieved", evenValues);
		Debug.Log("AppsFlyer log event: LogLevelAchieved");
	}

	public static void LogUnlockedAchievementEvent(string description)
	{
		if (!Enable)
		{
			return;
		}

		var evenValues = new Dictionary<string, string>
		{
			{"description", description}
		};
		AppsFlyer.trackRichEvent("achievement_unlocked", evenValues);
		Debug.Log("AppsFlyer log event: LogUnlockedAchievementEvent");
	}

	public static void LogSoftMoneySpent(int itemId, string itemType, float moneyAmount)
	{
		if (!Enable)
		{
			return;
		}

		// Invariant culture keeps a dot separator, so 2.5f is sent as "2.5" even where the device
		// culture would write "2,5".
		var evenValues = new Dictionary<string, string>
		{
			{"itemId", itemId.ToString()},
			{"itemType", itemType},
			{"moneyAmount", moneyAmount.ToString(CultureInfo.InvariantCulture)}
		};
		AppsFlyer.trackRichEvent("softMoney_spent", evenValues);
		Debug.Log("AppsFlyer log event: LogSoftMoneySpent");
	}
	
	public static void LogLevelFail(int levelOrder, int leftMoves, int totalHardSpend)
	{
		if (!Enable)
		{
			return;
		}

		var evenValues = new Dictionary<string, string>
		{
			{"af_level", levelOrder.ToString()},
			{"leftMoves", leftMoves.ToString()},
			{"totalHardSpend", totalHardSpend.ToString()}
		};
		AppsFlyer.trackRichEvent("level_fail", evenValues);
		Debug.Log("AppsFlyer log event: LogLevelFail");
	}

	public static void LogLevelCompletePublish(int levelOrder)
	{
		if (!Enable)
		{
			return;
		}

		var evenValues = new Dictionary<string, string>
		{
			{"af_level", levelOrder.ToString()}
		};
		AppsFlyer.trackRichEvent("level_completePublish", evenValues);
		Debug.Log("AppsFlyer log event: LogLevelCompletePublish");
	}

	public static void LogBankOpen(bool manual)
	{
		if (!Enable)
		{
			return;
		}

		// Requires UserData.Instance and its current level to be available; level.order becomes
		// the af_level value.
		var level = UserData.Instance.levelProgress.GetCurrentLevel();
		var hard = UserData.Instance.money.GetCount(2);

		var evenValues = new Dictionary<string, string>
		{
			{"af_level", level.order.ToString()},
			{"hard", hard.ToString()},
			{"manual", manual.ToString()}
		};
		AppsFlyer.trackRichEvent("bank_open", evenValues);
		Debug.Log("AppsFlyer log event: LogBankOpen");
	}

	public static void LogSpecialOfferOpen(string offerType, bool manual)
	{
		if (!Enable)
		{
			return;
		}

		var level = UserData.Instance.levelProgress.GetCurrentLevel();
		var hard = UserData.Instance.money.GetCount(2);

		var evenValues = new Dictionary<string, string>
		{
			{"offerType", offerType},
			{"af_level", level.order.ToString()},
			{"hard", hard.ToString()},
			{"manual", manual.ToString()}
		};
		AppsFlyer.trackRichEvent("specialOffer_open", evenValues);
		Debug.Log("AppsFlyer log event: LogSpecialOfferOpen");
	}

	public static void LogAdsOpen()
	{
		if (!Enable)
		{
			return;
		}

		var level = UserData.Instance.levelProgress.GetCurrentLevel();
		var hard = UserData.Instance.money.GetCount(2);

		var evenValues = new Dictionary<string, string>
		{
			{"af_level", level.order.ToString()},
			{"hard", hard.ToString()},
		};
		AppsFlyer.trackRichEvent("ads_open", evenValues);
		Debug.Log("AppsFlyer log event: LogAdsOpen");
	}

	public static void LogAdsView(string status)
	{
		if (!Enable)
		{
			return;
		}

		var level = UserData.Instance.levelProgress.GetCurrentLevel();
		var hard = UserData.Instance.money.GetCount(2);

		var evenValues = new Dictionary<string, string>
		{
			{"status", status},
			{"af_level", level.order.ToString()},
			{"hard", hard.ToString()},
		};
		AppsFlyer.trackRichEvent("ads_view", evenValues);
		Debug.Log("AppsFlyer log event: LogAdsView");
	}

	public static void SendRevenue(string price, string id)
	{
		if (!Enable)
		{
			return;
		}

		// Only a three-character code passes, for example "USD"; null or "US" skips the event and
		// logs a message instead.
		if (currency != null && currency.Length == 3)
		{
			// The price string is forwarded unchanged, and the quantity is fixed at one.
			var evenValues = new Dictionary<string, string>
			{
				{"af_currency", currency},
				{"af_revenue", price},
				{"af_quantity", "1"},
				{"af_content_id", id}
			};

			AppsFlyer.trackRichEvent("af_purchase", evenValues);

			Debug.Log($"af_purchase: {price} {currency} {id}");
		}
		else
		{
			Debug.Log("Currency is not in a legal format");
		}
	}
	
	public static void LogFirstPayment(string price, string storeId)
	{
		if (!Enable)
		{
			return;
		}

		// Reports only while PaidCount is zero, so this must run before the purchase is added to
		// that count, or the event is never sent.
		if (UserData.Instance.PaidCount > 0)
		{
			return;
		}

		var evenValues = new Dictionary<string, string>
		{
			{"af_revenue", price},
			{"af_content_id", storeId}
		};

		AppsFlyer.trackRichEvent("first_payment", evenValues);

		Debug.Log("AppsFlyer log event: LogFirstPayment");
	}
	
	
	public static void SetCurrency(string cur)
	{
		// The first valid three-character code sticks: after SetCurrency("EUR"), a later
		// SetCurrency("USD") is ignored, while an empty or malformed stored value is overwritten,
		// even by another malformed one.
		if (string.IsNullOrEmpty(currency) || currency.Length != 3)
		{
			currency = cur;
			Debug.Log("AppsFlyerHelper.currency = " + currency);
		}
	}

    private static System.Action asl;
}
