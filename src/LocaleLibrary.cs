/// <summary>
/// Holds the game's localized interface strings as one tree of nested structs, grouped by area:
/// common texts, alerts, windows, virality, scenes, tutorial, the progress panel and the group
/// stored in client. Every member is either a public string or a nested struct marked
/// [Serializable], so the tree is plain data with no behavior. Serializers that honour
/// [Serializable] fill public fields by name, which makes each field name, not its type name, part
/// of the format of the locale data loaded into this struct.
/// </summary>
[System.Serializable]
public struct LocaleLibrary {
	/// <summary>
	/// As a struct, LocaleLibrary and every nested group are copied on assignment; editing a copied
	/// group changes only the copy, so a changed text must be assigned back along its full field
	/// path to reach the stored library.
	/// </summary>
	public CommonLocale common;
	public AlertsLocale alerts;
	public WindowsLocale windows;
	public ViralityLocale virality;
	public ScenesLocale scenes;
	public TutorialLocale tutorial;
	public ProgressPanelLocale progressPanel;
	/// <summary>
	/// The field is named client although its type is Bulbulator, so the locale data keeps these
	/// strings under a client key.
	/// </summary>
	public Bulbulator client;


	/// <summary>
	/// Declared at library level, yet the only field of this type is windows.achievements, so its
	/// texts are reached through WindowsLocale and not from the library root.
	/// </summary>
	[System.Serializable]
	public struct Achievements {
		public string backBtn;
		public string title;
		public string complete;
	}

	/// <summary>
	/// Unity's serializer skips fields whose struct type lacks [Serializable], leaving them at
	/// default; every nested struct here, this one included, keeps the attribute, and a new one
	/// must too.
	/// </summary>
	[System.Serializable]
	public struct AlertsLocale {
		public NoInternetLocale noInternet;
		public LastQuestLocale lastQuest;
		public EventEndLocale eventEnd;


		/// <summary>
		/// Two outcomes share one struct: success and time-out each get a title and a description,
		/// four strings in all.
		/// </summary>
		[System.Serializable]
		public struct EventEndLocale {
			public string titleSuccess;
			public string titleTimeOut;
			public string descriptionSuccess;
			public string descriptionTimeOut;
		}
		[System.Serializable]
		public struct LastQuestLocale {
			public string title;
			public string description;
		}
		/// <summary>
		/// Same shape as LastQuestLocale, a title and a description, but a distinct type, so the
		/// two can change independently.
		/// </summary>
		[System.Serializable]
		public struct NoInternetLocale {
			public string title;
			public string description;
		}
	}

	/// <summary>
	/// Declared here but used only by windows.autoQuestsCompensation; moving it into WindowsLocale
	/// would change how code names the type but not the data keys.
	/// </summary>
	[System.Serializable]
	public struct AutoQuestsCompensation {
		public string title;
		public string about;
	}

	/// <summary>
	/// Names mix camelCase and underscores, as in bulbPoint4_Text and bulb_letsPlayHint; since
	/// fields are matched by name, the data must use these exact spellings, underscores included.
	/// </summary>
	[System.Serializable]
	public struct Bulbulator {
		/// <summary>
		/// The four numbered points each have a _Name field, but only point 4 has a _Text field.
		/// </summary>
		public string bulbPoint4_Text;
		public string bulb_Title;
		public string bulb_Description;
		public string bulbPoint1_Name;
		public string bulbPoint2_Name;
		public string bulbPoint3_Name;
		public string bulbPoint4_Name;
		public string bulbHint_Description;
		public string bulbDrop_Title;
		public string bulbDrop_Description;
		public string bulbGet_reward;
		public string bulb_letsPlayHint;
	}

	[System.Serializable]
	public struct CommonLocale {
		public string introSkipText;
		/// <summary>
		/// TimeLocale is nested inside CommonLocale, so its labels are reached as
		/// common.time.shortDay and the like, rather than from the root.
		/// </summary>
		public TimeLocale time;
		public string enterGardenSuggestion;
		public string enterHouseSuggestion;
		public string birdInGarden;
		public string cantChangeDecor;

		/// <summary>
		/// Four short unit labels, one each for days, hours, minutes and seconds.
		/// </summary>
		[System.Serializable]
		public struct TimeLocale {
			public string shortDay;
			public string shortHour;
			public string shortMinute;
			public string shortSecond;
		}
	}

	/// <summary>
	/// Reached directly from the root as progressPanel rather than through windows.
	/// </summary>
	[System.Serializable]
	public struct ProgressPanelLocale {
		public string change;
		public string free;
		public string apply;
		public string cancel;
	}

	/// <summary>
	/// Two levels of nesting hold a single string, so the loader text lives at scenes.loader.text.
	/// </summary>
	[System.Serializable]
	public struct ScenesLocale {
		public LoaderLocale loader;

		[System.Serializable]
		public struct LoaderLocale {
			public string text;
		}
	}

	/// <summary>
	/// Besides its location and level groups, TutorialLocale carries tapMessage directly, read as
	/// tutorial.tapMessage.
	/// </summary>
	[System.Serializable]
	public struct TutorialLocale {
		public LocationLocale location;
		public LevelLocale level;
		public string tapMessage;

		/// <summary>
		/// Several steps come in numbered variants, such as matchThreeFruits, matchThreeFruits2 and
		/// matchThreeFruits3; each variant is its own field and key, so another variant needs
		/// another field.
		/// </summary>
		[System.Serializable]
		public struct LevelLocale {
			public string matchThreeFruits;
			public string slingshotBoost;
			public string matchFourFruits;
			public string matchPolosatik;
			public string matchTCombination;
			public string matchBomb;
			public string matchFiveFruits;
			public string matchJamJar;
			public string watergunBoost;
			public string matchBombAndPolosatik;
			public string useJamJar;
			public string useJamJarAndPolosatik;
			public string useBall;
			public string useBird;
			public string destroyShells;
			public string destroyChains;
			public string getMushroomsDown;
			public string matchFiveFruits2;
			public string matchThreeFruits2;
			public string destroyGround;
			public string matchFourFruits2;
			public string matchThreeFruits3;
			public string showIdleBoostPanel;
			public string matchFiveFruits3;
			public string matchJamJar2;
			public string getIdleBoost;
			public string introducePortal;
			public string introduceButterfly;
			public string introduceHamster;
			public string introduceChameleon;
			public string introduceBalloon;
			public string hamsterGemMatch;
			public string introduceTreasure;
		}
		/// <summary>
		/// The greetings corgiGreeting1 to corgiGreeting3 are three separate fields, not an array,
		/// so their count is fixed by the struct.
		/// </summary>
		[System.Serializable]
		public struct LocationLocale {
			public string corgiGreeting1;
			public string corgiGreeting2;
			public string corgiGreeting3;
			public string playToEarnMoney2;
			public string playToEarnMoney3;
			public string helpersIntroduction;
			public string ballHelper;
			public string birdHelper;
			public string jamHelper;
			public string startWithHelpers;
			public string startWithBallHelper;
			public string startWithBirdHelper;
			public string startWithJamHelper;
			public string feedComplete;
			public string feedReminderStep;
			public string changeDecorWindowStep;
			public string changeDecorToOther;
			public string clickToSkinShop;
			public string openFreeChest;
			public string closeSkinShop;
			public string clickToPetPanel;
			public string clickOnNewSkin;
			public string setNewSkin;
			public string closePetPanel;
		}
	}

	/// <summary>
	/// Declared at library level and used only as windows.updateQuestsCompatibility.
	/// </summary>
	[System.Serializable]
    public struct UpdateQuestsCompatibility {
        public string title;
        public string about;
        public string btn;
    }

	/// <summary>
	/// InviteLocale sits one level below, so invite texts are read as virality.invite.message and
	/// virality.invite.askButtonText.
	/// </summary>
	[System.Serializable]
	public struct ViralityLocale {
		public InviteLocale invite;

		[System.Serializable]
		public struct InviteLocale {
			public string message;
			public string askButtonText;
		}
	}

	/// <summary>
	/// One field per window, each typed by its own struct. Several field names differ from their
	/// type names, such as events for EventLocale, moneyBoxOffer for MoneyBoxLocale, ads for
	/// AdvertismentLocale, facebookreward for FacebookRewardLocale and firstwin for FirstWin; the
	/// data keys follow the field names.
	/// </summary>
	[System.Serializable]
	public struct WindowsLocale {
		public SettingsLocale settings;
		public LanguageLocale language;
		public LevelStartLocale levelStart;
		public LevelWinLocale levelWin;
		public LevelFailLocale levelFail;
		public LevelExitLocale levelExit;
		public BombExplosionLocale bombExplosion;
		public BoostBuyLocale boostBuy;
		public GetLivesLocale getLives;
		public OutTurnsLocale outTurns;
		public RenameLocale rename;
		public QuestLocale quest;
		public LetsPlayLocale letsPlay;
		public PetsLocale pets;
		public QuitGameLocale quitGame;
		public PetRenameLocale petRename;
		public RateLocale rate;
		public GameUpdate gameUpdate;
		public BankLocale bank;
		public SpecialOfferLocale specialOffer;
		public FailSpecialOfferLocale failSpecialOffer;
		public BirdSpecialOfferLocale birdSpecialOffer;
		public UpdateQuestsCompatibility updateQuestsCompatibility;
		public AutoQuestsCompensation autoQuestsCompensation;

		public DailyLocale daily;
		public Achievements achievements;
		public LevelConditionLocale levelCondition;
		public LocustFailLocale locustFail;
		/// <summary>
		/// Spelled in lower case as facebookreward, so its data key is facebookreward, not
		/// facebookReward.
		/// </summary>
		public FacebookRewardLocale facebookreward;
		public EventLocale events;
		public AssetDownloadLocale assetDownload;
		public SuperLevelLocale superLevel;
		public MoneyBoxLocale moneyBoxOffer;
		public BoostDropLocale boostDrop;
		public AutoEvent autoEvent;
		public CheckInternetLocale checkInternet;
		public ChangeDecorLocale changeDecor;
		public NewSpecialOffer newSpecialOffer;
		public HardLevelStartLocale hardLevelStart;
		public PetSkinLocale petSkin;
		public SkinChestsLocale skinChests;
		public SkinChestAboutLocale skinChestAbout;
		public AdvertismentLocale ads;
		public FirstWin firstwin;

		public SkinEvent skinEvent;
		public EventSkinOfferWindow eventSkinOffer;
		public CheckInternetSimpleLocale checkInternetSimple;

		/// <summary>
		/// The spelling of the type name has no effect on loading; only the field name ads appears
		/// in the data.
		/// </summary>
		[System.Serializable]
		public struct AdvertismentLocale {
			public string title;
			public string description;
			public string watchBtn;
			public string thanksForWatching;
			public string getRewardButton;
		}
		/// <summary>
		/// Seven strings: title, description and newDescription each pair with an Error variant,
		/// plus btnText.
		/// </summary>
		[System.Serializable]
		public struct AssetDownloadLocale {
			public string title;
			public string titleError;
			public string description;
			public string descriptionError;
			public string btnText;
			public string newDescription;
			public string newDescriptionError;
		}
		/// <summary>
		/// Fields prefixed usual parallel title, description and btnTitle as a separate set of
		/// three, beside timer and two chest info texts.
		/// </summary>
		[System.Serializable]
		public struct AutoEvent {
			public string title;
			public string description;
			public string timer;
			public string btnTitle;
			public string usualTitle;
			public string usualDescription;
			public string usualBtnTitle;
			public string chestInfoAbout1;
			public string chestInfoAbout2;
		}
		[System.Serializable]
		public struct BankLocale {
			public string top;
			public string hit;
			public string backBtn;
			public string moreOffersDescription;
			public string moreOffersButton;
			public string forgottenPurchase;
		}
		/// <summary>
		/// Four animals each get a title and a bubble, eight strings, plus a single completeTitle.
		/// </summary>
		[System.Serializable]
		public struct BirdSpecialOfferLocale {
			public string birdTitle;
			public string birdBubble;
			public string kittyTitle;
			public string kittyBubble;
			public string puppyTitle;
			public string puppyBubble;
			public string rabbitTitle;
			public string rabbitBubble;
			public string completeTitle;
		}
		[System.Serializable]
		public struct BombExplosionLocale {
			public string title;
			public string conditions;
		}
		[System.Serializable]
		public struct BoostBuyLocale {
			public string title;
		}
		[System.Serializable]
		public struct BoostDropLocale {
			public string title;
			public string about;
			public string get;
		}
		[System.Serializable]
		public struct ChangeDecorLocale {
			public string setup;
			public string purchase;
			public string choose;
			public string isPurchased;
			public string backBtnText;
		}
		[System.Serializable]
		public struct CheckInternetLocale {
			public string title;
			public string titleError;
			public string description;
			public string descriptionError;
			public string btnText;
		}
		[System.Serializable]
		public struct CheckInternetSimpleLocale {
			public string title;
			public string description;
			public string btn;
		}
		[System.Serializable]
		public struct DailyLocale {
			public string description;
			public string completeTitle;
			public string backBtn;
		}
		[System.Serializable]
		public struct EventLocale {
			public string timeLeft;
			public string backBtn;
			public string chestWindowTitle;
			public string chestInfoAbout1;
			public string chestInfoAbout2;
		}
		[System.Serializable]
		public struct EventSkinOfferWindow {
			public string title;
			public string buyBtn;
			public string description;
			public string description2;
		}
		[System.Serializable]
		public struct FacebookRewardLocale {
			public string description;
		}
		[System.Serializable]
		public struct FailSpecialOfferLocale {
			public string title;
			public string bubble;
			public string completeTitle;
		}
		/// <summary>
		/// The only struct inside WindowsLocale with nested structs; their field names keyswindow,
		/// firstwinwindow and outturnswindow are all lower case, so a key path reads
		/// windows.firstwin.keyswindow.title.
		/// </summary>
		[System.Serializable]
		public struct FirstWin {
			public KeysWindow keyswindow;
			public FirstWinEventWindow firstwinwindow;
			public OutturnsWindow outturnswindow;
			[System.Serializable]
			public struct FirstWinEventWindow {
				public string title;
				public string description;
			}
			[System.Serializable]
			public struct KeysWindow {
				public string title;
				public string description;
			}
			[System.Serializable]
			public struct OutturnsWindow {
				public string lastChance;
				public string bubble;
			}	
		}
		[System.Serializable]
		public struct GameUpdate {
			public string title;
			public string updateBtn;
			public string bubbleTitle;
			public string bubbleText;
		}
		[System.Serializable]
		public struct GetLivesLocale {
			public string title;
			public string additional;
			public string titleNotFull;
			public string titleFull;
		}
		[System.Serializable]
		public struct HardLevelStartLocale {
			public string conditions;
			public string reward;
		}
		/// <summary>
		/// One string per language code, six in all: ru, en, de, fr, it and es; adding a language
		/// means adding a field here and a matching key in the data.
		/// </summary>
		[System.Serializable]
		public struct LanguageLocale {
			public string title;
			public string ru;
			public string en;
			public string de;
			public string fr;
			public string it;
			public string es;
		}
		[System.Serializable]
		public struct LetsPlayLocale {
			public string title;
			public string description;
			public string superLevelDescription;
			public string playBtn;
		}
		[System.Serializable]
		public struct LevelConditionLocale {
			public string title;
		}
		[System.Serializable]
		public struct LevelExitLocale {
			public string title;
			public string conditions;
		}
		[System.Serializable]
		public struct LevelFailLocale {
			public string title;
			public string conditions;
			public string inviteMessage;
			public string inviteTitle;
			public string buttonTitle;
		}
		[System.Serializable]
		public struct LevelStartLocale {
			public string conditions;
			public string helpers;
			public string level;
		}
		[System.Serializable]
		public struct LevelWinLocale {
			public string title;
			public string shareMessage;
			public string shareBtnLabel;
		}
		[System.Serializable]
		public struct LocustFailLocale {
			public string title;
			public string conditions;
		}
		[System.Serializable]
		public struct MoneyBoxLocale {
			public string titleOnlevel;
			public string title;
			public string firstText;
			public string secondText1;
			public string secondText2;
			public string aboutTitle;
			public string aboutText;
			public string completeTitle;
			public string hintFull;
			public string onLevelFull;
		}
		[System.Serializable]
		public struct NewSpecialOffer {
			public string title;
			public string description;
			public string complete;
		}
		[System.Serializable]
		public struct OutTurnsLocale {
			public string title;
			public string conditions;
			public string continuePlay;
		}
		[System.Serializable]
		public struct PetRenameLocale {
			public string title;
			public string applyBtn;
		}
		[System.Serializable]
		public struct PetSkinLocale {
			public string aquiredStatus;
			public string onPetStatus;
			public string setupBtnTitle;
			public string buyBtnTitle;
			public string canFindIn;
		}
		[System.Serializable]
		public struct PetsLocale {
			public string backBtn;
			public string alert;
			public string likes;
			public string myPetsTitle;
			public string capabilities;
			public string changePetAlert;
		}
		[System.Serializable]
		public struct QuestLocale {
			public string title;
			public string dropBtn;
			public string countTitle;
			public string hintRequired;
			public string completed;
		}
		[System.Serializable]
		public struct QuitGameLocale {
			public string title;
			public string description;
		}
		[System.Serializable]
		public struct RateLocale {
			public string title;
			public string description;
			public string rateBtn;
			public string messagePlaceholder;
		}
		[System.Serializable]
		public struct RenameLocale {
			public string title;
		}
		/// <summary>
		/// Two separate sign-in pairs, login/logout and gpgsLogin/gpgsLogout, sit beside seven
		/// other labels.
		/// </summary>
		[System.Serializable]
		public struct SettingsLocale {
			public string title;
			public string sound;
			public string music;
			public string rateUs;
			public string support;
			public string language;
			public string login;
			public string logout;
			public string like;
			public string gpgsLogin;
			public string gpgsLogout;
		}
		/// <summary>
		/// Four tier labels, simpleSkin, rareSkin, greatSkin and specialSkin, sit beside title,
		/// about and sold.
		/// </summary>
		[System.Serializable]
		public struct SkinChestAboutLocale {
			public string title;
			public string about;
			public string sold;
			public string simpleSkin;
			public string rareSkin;
			public string greatSkin;
			public string specialSkin;
		}
		[System.Serializable]
		public struct SkinChestsLocale {
			public string bubble;
			public string free;
			public string sold;
		}
		/// <summary>
		/// The button text is stored under btnLable, spelled exactly as this field is; renaming the
		/// field needs the same rename in the data.
		/// </summary>
		[System.Serializable]
		public struct SkinEvent {
			public string title;
			public string description;
			public string btnLable;
		}
		[System.Serializable]
		public struct SpecialOfferLocale {
			public string title;
		}
		/// <summary>
		/// failDescription and turnsCollected sit with the start texts in one struct, so all super
		/// level strings share one key prefix, windows.superLevel.
		/// </summary>
		[System.Serializable]
		public struct SuperLevelLocale {
			public string title;
			public string description;
			public string youHave;
			public string failDescription;
			public string turnsCollected;
		}
	}
}
