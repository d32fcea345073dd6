/*
 * Carries every library section deserialized from the game data, mostly as arrays of items and a
 * few as single objects. Init hands each section to its shared library instance, and Clear empties
 * all of those instances. The order in Init matters where one library's item Init reads another
 * library: generators come before levels, and quests come before global quests. GetAppVersion and
 * GetLocale read straight from the deserialized control and locale sections.
 */
using System;

[System.Serializable]
public class LibraryData
{
	#region Inspector variables

	/// <summary>
	/// [SerializeField] lets Unity serialization fill these private fields, matching each section
	/// in the data by field name.
	/// </summary>
	[UnityEngine.SerializeField]
	LevelLibItem[] level; 

	[UnityEngine.SerializeField]
	BrickLibItem[] gem;

	[UnityEngine.SerializeField]
	CellElementLibItem[] element;

	[UnityEngine.SerializeField]
	SpecialGeneratorLibItem[] generator;

	[UnityEngine.SerializeField]
	BoostLibItem[] boost;

	[UnityEngine.SerializeField]
	ColorLibItem[] color;

	[UnityEngine.SerializeField]
	CurrencyLibItem[] currency;

	[UnityEngine.SerializeField]
	BankLibItem[] bank;

	[UnityEngine.SerializeField]
	AnimationLibItem[] animation;

	/// <summary>
	/// control, locale and canvas are single objects rather than arrays, and they go to non-generic
	/// Init overloads.
	/// </summary>
	[UnityEngine.SerializeField]
	ControlLibrary control;

	[UnityEngine.SerializeField]
	DecorLibItem[] decor;

	[UnityEngine.SerializeField]
	PetLibItem[] pets;

	[UnityEngine.SerializeField]
	PetSkinLibItem[] petSkin;

	[UnityEngine.SerializeField] 
	RarityLibItem[] rarity;

	[UnityEngine.SerializeField] 
	SkinChestLibItem[] chest;

	[UnityEngine.SerializeField]
	MarketLibItem[] market;

	[UnityEngine.SerializeField]
	PhraseLibItem[] phrases;

	[UnityEngine.SerializeField]
	PhraseTriggerLibItem[] phraseTrigger;

	[UnityEngine.SerializeField]
	LocaleLibrary locale;

	[UnityEngine.SerializeField]
	LuckLibItem[] luck;

	[UnityEngine.SerializeField]
	TargetingLibItem[] targeting;

	[UnityEngine.SerializeField]
	NotificationLibItem[] notificationMobile;

	[UnityEngine.SerializeField]
	QuestLibItem[] quest;

	[UnityEngine.SerializeField]
	FeedLibItem[] feed;

	[UnityEngine.SerializeField]
	GlobalQuestLibItem[] globalQuest;

	[UnityEngine.SerializeField]
	SkinLibItem[] skin;

	[UnityEngine.SerializeField]
	DailyItemLibItem[] dailyItem;

	[UnityEngine.SerializeField]
	DailyBonusLibItem[] dailyBonus;

	[UnityEngine.SerializeField]
	AchievementsLibItem[] achievements;

	[UnityEngine.SerializeField]
	EventLibItem[] events;

	[UnityEngine.SerializeField]
	NewsLibItem[] news;

	[UnityEngine.SerializeField] 
	CanvasLibraryItem canvas;

	[UnityEngine.SerializeField]
	PigLibItem[] pig;
	#endregion

	public void Init()
	{
		// Generators are loaded ahead of levels because LevelLibItem.Init resolves its special
		// generators through SpecialGeneratorLibrary.
		SpecialGeneratorLibrary.Instance.Init<SpecialGeneratorLibItem>(generator);
		LevelLibrary.Instance.Init<LevelLibItem>(level);
		BrickLibrary.Instance.Init<BrickLibItem>(gem);
		CellElementLibrary.Instance.Init<CellElementLibItem>(element);
		// Level colors and boost lists are built lazily, so the boost and color libraries only
		// need to be filled before those properties are first read, not before levels are loaded.
		BoostLibrary.Instance.Init<BoostLibItem>(boost);
		ColorLibrary.Instance.Init<ColorLibItem>(color);
		DecorLibrary.Instance.Init<DecorLibItem>(decor);
		CurrencyLibrary.Instance.Init<CurrencyLibItem>(currency);
		BankLibrary.Instance.Init<BankLibItem>(bank);
		AnimationLibrary.Instance.Init<AnimationLibItem>(animation);
		SettingsLibrary.Instance.Init(control);
		PetLibrary.Instance.Init<PetLibItem>(pets);
		MarketLibrary.Instance.Init<MarketLibItem>(market);
		PhraseLibrary.Instance.Init<PhraseLibItem>(phrases);
		PhraseTriggerLibrary.Instance.Init<PhraseTriggerLibItem>(phraseTrigger);
		Localization.Instance.Init(locale);
		LuckLibrary.Instance.Init<LuckLibItem>(luck);
		TargetingLibrary.Instance.Init<TargetingLibItem>(targeting);
		NotificationLibrary.Instance.Init<NotificationLibItem>(notificationMobile);
		QuestLibrary.Instance.Init<QuestLibItem>(quest);
		BrickData.Init();
		FeedLibrary.Instance.Init<FeedLibItem>(feed);
		// This has to follow QuestLibrary, because GlobalQuestLibItem.Init writes GlobalQuest and
		// IsLastForGlobal into quest items fetched from it.
		GlobalQuestLibrary.Instance.Init<GlobalQuestLibItem>(globalQuest);
		SkinLibrary.Instance.Init<SkinLibItem>(skin);
		DailyItemLibrary.Instance.Init<DailyItemLibItem>(dailyItem);
		DailyBonusLibrary.Instance.Init<DailyBonusLibItem>(dailyBonus);
		AchievementsLibrary.Instance.Init<AchievementsLibItem>(achievements);
		EventLibrary.Instance.Init<EventLibItem>(events);
		NewsLibrary.Instance.Init<NewsLibItem>(news);
		CanvasLibrary.Instance.Init(canvas);
		PetSkinLibrary.Instance.Init<PetSkinLibItem>(petSkin);
		RarityLibrary.Instance.Init<RarityLibItem>(rarity);
		SkinChestLibrary.Instance.Init<SkinChestLibItem>(chest);
		PigLibrary.Instance.Init<PigLibItem>(pig);
	}

	/// <summary>
	/// Static, and it clears only the shared library instances, not this object's serialized
	/// fields; GlobalQuestLibrary.Clear also drops its cached sorted list.
	/// </summary>
	public static void Clear()
	{
		SpecialGeneratorLibrary.Instance.Clear();
		LevelLibrary.Instance.Clear();
		BrickLibrary.Instance.Clear();
		CellElementLibrary.Instance.Clear();
		BoostLibrary.Instance.Clear();
		ColorLibrary.Instance.Clear();
		DecorLibrary.Instance.Clear();
		CurrencyLibrary.Instance.Clear();
		BankLibrary.Instance.Clear();
		AnimationLibrary.Instance.Clear();
		SettingsLibrary.Instance.Clear();
		MarketLibrary.Instance.Clear();
		PetLibrary.Instance.Clear();
		PhraseLibrary.Instance.Clear();
		PhraseTriggerLibrary.Instance.Clear();
		Localization.Instance.Clear();
		LuckLibrary.Instance.Clear();
		TargetingLibrary.Instance.Clear();
		NotificationLibrary.Instance.Clear();
		QuestLibrary.Instance.Clear();
		FeedLibrary.Instance.Clear();
		GlobalQuestLibrary.Instance.Clear();
		SkinLibrary.Instance.Clear();
		DailyItemLibrary.Instance.Clear();
		DailyBonusLibrary.Instance.Clear();
		AchievementsLibrary.Instance.Clear();
		EventLibrary.Instance.Clear();
		NewsLibrary.Instance.Clear();
		CanvasLibrary.Instance.Clear();
		PetSkinLibrary.Instance.Clear();
		RarityLibrary.Instance.Clear();
		SkinChestLibrary.Instance.Clear();
		PigLibrary.Instance.Clear();
	}

	public string GetAppVersion()
	{
		// Requires the control section, including its client part, to have been deserialized.
		return control.client.app_version;
	}

	/// <summary>
	/// Returns the same locale object that Init passed to Localization.
	/// </summary>
	public LocaleLibrary GetLocale()
	{
		return this.locale;
	}

}
