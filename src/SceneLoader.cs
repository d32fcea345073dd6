/*
 * Runs each screen change behind a loading screen as a chain of coroutines on MainBehavior. A
 * guarded public Load method does nothing while isLoadingNow is set; otherwise it sets the flag
 * and starts LoadLoaderEnumerator. That coroutine shows the Loader scene and hands
 * LoaderScene.StartLoad a continuation that starts the destination coroutine. The destination
 * coroutine unloads the previous active scene, loads its target scenes additively and calls
 * EndLoad on the loader, whose callback removes Loader, notifies the new screen, restores
 * background loading priority and clears isLoadingNow. Location loads wait for LocationScene to
 * report all loaded before calling EndLoad.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader
{
	/// <summary>
	/// Remembers which location was opened last so LoadLocation can return to it; only the garden
	/// and house loaders set it.
	/// </summary>
	private static ScenesInfo.Names.NamesEnum _lastLocationScene;
	/// <summary>
	/// A single instance is reused for every frame wait in this class, so no wait object is created
	/// per yield.
	/// </summary>
	private static WaitForEndOfFrame _waitForFrame = new WaitForEndOfFrame();
	/// <summary>
	/// Stays true from the start of a guarded load until the destination's EndLoad callback clears
	/// it, and any guarded Load call made in that time is dropped without running its callback.
	/// ShowLoader and HideLoader neither read nor change it.
	/// </summary>
	public static bool isLoadingNow { get; private set; }

	public static void LoadEvent(EventDataItem dataItem)
	{
		if(isLoadingNow)
		{
			return;
		}
		isLoadingNow = true;

		// Event data is loaded before the loader appears so that the event coroutine can read
		// CurrentEvent.SceneName.
		ActiveEventData.Instance.Load(dataItem);

		MainBehavior.Instance.StartCoroutine(LoadLoaderEnumerator(() => { MainBehavior.Instance.StartCoroutine(LoadEventEnumerator()); }));
	}
	private static IEnumerator LoadEventEnumerator()
	{
		// Loading Loader additively does not change the active scene, so this is still the
		// previous screen and not the loader.
		Scene scene = SceneManager.GetActiveScene();
		SceneManager.UnloadSceneAsync(scene);

		UnloadAdditionalsScenes();

		AsyncOperation ao = SceneManager.LoadSceneAsync(ActiveEventData.Instance.CurrentEvent.SceneName, LoadSceneMode.Additive);

		// While activation is held back, Unity stops progress at 0.9 once the data is ready. The
		// first loop waits for that point and the second waits for activation to finish; every
		// load in this class uses this two-step wait.
		ao.allowSceneActivation = false;
		while (ao.progress < 0.9f)
		{
			yield return _waitForFrame;
		}
		ao.allowSceneActivation = true;

		while (!ao.isDone)
		{
			yield return _waitForFrame;
		}

		// This is the LoaderScene that LoadLoaderEnumerator opened; on this path isLoadingNow is
		// cleared only inside its EndLoad callback.
		LoaderScene loader = GameObject.FindObjectOfType<LoaderScene>();

		loader.EndLoad(() =>
		{
			if (SceneManager.GetSceneByName("Loader").isLoaded)
			{
				SceneManager.UnloadSceneAsync("Loader");
			}
			GameObject.FindObjectOfType<EventUI>().OnLoaderClose();
			Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;
			isLoadingNow = false;
		});
	}

	public static void LoadDailyBonus()
	{
		if (isLoadingNow)
		{
			return;
		}
		isLoadingNow = true;

		MainBehavior.Instance.StartCoroutine(LoadLoaderEnumerator(() => { MainBehavior.Instance.StartCoroutine(LoadDailyBonusEnumerator()); }));
	}
	private static IEnumerator LoadDailyBonusEnumerator()
	{
		Scene scene = SceneManager.GetActiveScene();
		SceneManager.UnloadSceneAsync(scene);

		UnloadAdditionalsScenes();

		AsyncOperation ao = SceneManager.LoadSceneAsync("DailyBonus", LoadSceneMode.Additive);

		ao.allowSceneActivation = false;
		while (ao.progress < 0.9f)
		{
			yield return _waitForFrame;
		}
		ao.allowSceneActivation = true;

		while (!ao.isDone)
		{
			yield return _waitForFrame;
		}

		LoaderScene loader = GameObject.FindObjectOfType<LoaderScene>();

		loader.EndLoad(() =>
		{
			if (SceneManager.GetSceneByName("Loader").isLoaded)
			{
				SceneManager.UnloadSceneAsync("Loader");
			}
			Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;
			isLoadingNow = false;
		});
	}

	public static void LoadNews(NewsLibItem newsData)
	{
		if (isLoadingNow)
		{
			return;
		}
		isLoadingNow = true;

		MainBehavior.Instance.StartCoroutine(LoadLoaderEnumerator(() => { MainBehavior.Instance.StartCoroutine(LoadNewsEnumerator(newsData)); }));
	}
	private static IEnumerator LoadNewsEnumerator(NewsLibItem newsData)
	{
		Scene scene = SceneManager.GetActiveScene();
		SceneManager.UnloadSceneAsync(scene);

		// Unlike the event and location loads, news and intro do not call UnloadAdditionalsScenes,
		// so a loaded level_bg or location scene stays loaded.
		AsyncOperation ao = SceneManager.LoadSceneAsync("news", LoadSceneMode.Additive);

		ao.allowSceneActivation = false;
		while (ao.progress < 0.9f)
		{
			yield return _waitForFrame;
		}
		ao.allowSceneActivation = true;

		while (!ao.isDone)
		{
			yield return _waitForFrame;
		}
		// NewsUI receives its data before EndLoad is called on the loader.
		GameObject.FindObjectOfType<NewsUI>().Load(newsData);

		LoaderScene loader = GameObject.FindObjectOfType<LoaderScene>();
		loader.EndLoad(() =>
		{
			if (SceneManager.GetSceneByName("Loader").isLoaded)
			{
				SceneManager.UnloadSceneAsync("Loader");
			}
			Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;
			isLoadingNow = false;
		});
	}

	/// <summary>
	/// The switch runs inside the callback passed to CheckForNewDecors. ID 1 opens the garden and 2
	/// the house; any other ID loads nothing and callback is not called. Event data is not cleared
	/// here, unlike LoadLocation.
	/// </summary>
	public static void LoadLocationByID(int locationID, System.Action callback = null)
	{
		LocationScene.Instance.CheckForNewDecors(() =>
		{
			switch (locationID)
			{
				case 1: { LoadLocationGarden(callback); } break;
				case 2: { LoadLocationHouse(callback); } break;
				default: break;
			}
		});
	}

	/// <summary>
	/// Clears the event data, then reopens the last location. If _lastLocationScene matches neither
	/// location, nothing loads and callback is not called.
	/// </summary>
	public static void LoadLocation(System.Action callback = null)
	{
		ActiveEventData.Instance.Clear();

		if(_lastLocationScene == ScenesInfo.Names.NamesEnum.LocationGarden)
		{
			LoadLocationGarden(callback);
		}
		else if(_lastLocationScene == ScenesInfo.Names.NamesEnum.LocationHouse)
		{
			LoadLocationHouse(callback);
		}
	}

	public static void LoadLocationGarden(System.Action callback = null)
	{
		if (isLoadingNow)
		{
			return;
		}
		isLoadingNow = true;

		// This is recorded before loading starts, so a location load still in progress already
		// counts as the last location.
		_lastLocationScene = ScenesInfo.Names.NamesEnum.LocationGarden;

		MainBehavior.Instance.StartCoroutine(LoadLoaderEnumerator(() => { MainBehavior.Instance.StartCoroutine(LoadLocationGardenEnumerator(callback)); }));
	}
	private static IEnumerator LoadLocationGardenEnumerator(System.Action callback = null)
	{
		Scene scene = SceneManager.GetActiveScene();
		SceneManager.UnloadSceneAsync(scene);

		UnloadAdditionalsScenes();

		AsyncOperation ao = SceneManager.LoadSceneAsync("LocationUI", LoadSceneMode.Additive);

		ao.allowSceneActivation = false;
		while (ao.progress < 0.9f)
		{
			yield return _waitForFrame;
		}
		ao.allowSceneActivation = true;

		while (!ao.isDone)
		{
			yield return _waitForFrame;
		}

		// Making LocationUI active means the next transition's GetActiveScene unloads LocationUI,
		// while UnloadAdditionalsScenes removes LocationGarden. It also sets which scene newly
		// created objects are placed in.
		SceneManager.SetActiveScene(SceneManager.GetSceneByName("LocationUI"));

		ao = SceneManager.LoadSceneAsync("LocationGarden", LoadSceneMode.Additive);

		ao.allowSceneActivation = false;
		while (ao.progress < 0.9f)
		{
			yield return _waitForFrame;
		}
		ao.allowSceneActivation = true;

		while (!ao.isDone)
		{
			yield return _waitForFrame;
		}
		yield return _waitForFrame;
		// Subscribing before Load means an OnAllLoaded raised during Load still reaches
		// OnLocationLoaded. The caller's callback runs right after Load returns, while the loader
		// is still shown.
		LocationScene.OnAllLoaded += OnLocationLoaded;
		LocationScene.Instance.Load();
		
		if(callback != null)
		{
			callback();
		}
	}

	public static void LoadLocationHouse(System.Action callback = null)
	{
		if (isLoadingNow)
		{
			return;
		}
		isLoadingNow = true;

		_lastLocationScene = ScenesInfo.Names.NamesEnum.LocationHouse;

		MainBehavior.Instance.StartCoroutine(LoadLoaderEnumerator(() => { MainBehavior.Instance.StartCoroutine(LoadLocationHouseEnumerator(callback)); }));
	}

	/// <summary>
	/// Follows the same steps as the garden coroutine, with LocationHouse as the content scene.
	/// </summary>
	private static IEnumerator LoadLocationHouseEnumerator(System.Action callback = null)
	{
		Scene scene = SceneManager.GetActiveScene();
		SceneManager.UnloadSceneAsync(scene);

		UnloadAdditionalsScenes();

		AsyncOperation ao = SceneManager.LoadSceneAsync("LocationUI", LoadSceneMode.Additive);

		ao.allowSceneActivation = false;
		while (ao.progress < 0.9f)
		{
			yield return _waitForFrame;
		}
		ao.allowSceneActivation = true;

		while (!ao.isDone)
		{
			yield return _waitForFrame;
		}

		SceneManager.SetActiveScene(SceneManager.GetSceneByName("LocationUI"));

		ao = SceneManager.LoadSceneAsync("LocationHouse", LoadSceneMode.Additive);

		ao.allowSceneActivation = false;
		while (ao.progress < 0.9f)
		{
			yield return _waitForFrame;
		}
		ao.allowSceneActivation = true;

		while (!ao.isDone)
		{
			yield return _waitForFrame;
		}
		yield return _waitForFrame;
		LocationScene.OnAllLoaded += OnLocationLoaded;
		LocationScene.Instance.Load();

		if (callback != null)
		{
			callback();
		}
	}

	private static void OnLocationLoaded()
	{
		// The event is static, so removing the handler here stops each location load from adding
		// another one that would close the loader again on later OnAllLoaded events.
		LocationScene.OnAllLoaded -= OnLocationLoaded;

		LoaderScene loader = GameObject.FindObjectOfType<LoaderScene>();

		loader.EndLoad(() =>
		{
			if (SceneManager.GetSceneByName("Loader").isLoaded)
			{
				SceneManager.UnloadSceneAsync("Loader");
			}
			GameObject.FindObjectOfType<LocationUI>().OnLoaderClose();
			Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;
			isLoadingNow = false;
		});
	}


	public static void LoadLevel()
	{
		if (isLoadingNow)
		{
			return;
		}
		isLoadingNow = true;

		MainBehavior.Instance.StartCoroutine(LoadLoaderEnumerator(() => { MainBehavior.Instance.StartCoroutine(LoadLevelEnumerator()); }));
	}

	private static IEnumerator LoadLevelEnumerator()
	{
		Scene scene = SceneManager.GetActiveScene();
		SceneManager.UnloadSceneAsync(scene);

		UnloadAdditionalsScenes();

		AsyncOperation ao = SceneManager.LoadSceneAsync("Level", LoadSceneMode.Additive);

		ao.allowSceneActivation = false;
		while (ao.progress < 0.9f)
		{
			yield return _waitForFrame;
		}
		ao.allowSceneActivation = true;

		while (!ao.isDone)
		{
			yield return _waitForFrame;
		}

		// Level is made active so that the next transition unloads it through GetActiveScene,
		// while UnloadAdditionalsScenes removes level_bg.
		SceneManager.SetActiveScene(SceneManager.GetSceneByName("Level"));

		ao = SceneManager.LoadSceneAsync("level_bg", LoadSceneMode.Additive);

		ao.allowSceneActivation = false;
		while (ao.progress < 0.9f)
		{
			yield return _waitForFrame;
		}
		ao.allowSceneActivation = true;

		while (!ao.isDone)
		{
			yield return _waitForFrame;
		}
		yield return _waitForFrame;

		LoaderScene loader = GameObject.FindObjectOfType<LoaderScene>();

		loader.EndLoad(() =>
		{
			SceneManager.UnloadSceneAsync("Loader");
			
			// The level UI is shown only after the loader has finished closing.
			GameObject.FindObjectOfType<LevelScreen>().ShowUI(true);

			Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;
			isLoadingNow = false;
		});
	}


	public static void LoadIntro(System.Action action)
	{
		if (isLoadingNow)
		{
			return;
		}
		isLoadingNow = true;

		MainBehavior.Instance.StartCoroutine(LoadLoaderEnumerator(() => { MainBehavior.Instance.StartCoroutine(LoadIntroEnumerator(action)); }));
	}

	private static IEnumerator LoadIntroEnumerator(System.Action action)
	{
		Scene scene = SceneManager.GetActiveScene();
		SceneManager.UnloadSceneAsync(scene);

		AsyncOperation ao = SceneManager.LoadSceneAsync("Intro", LoadSceneMode.Additive);

		ao.allowSceneActivation = false;
		while (ao.progress < 0.9f)
		{
			yield return _waitForFrame;
		}
		ao.allowSceneActivation = true;

		while (!ao.isDone)
		{
			yield return _waitForFrame;
		}

		LoaderScene loader = GameObject.FindObjectOfType<LoaderScene>();

		loader.EndLoad(() =>
		{
			SceneManager.UnloadSceneAsync("Loader");

			// IntroScene receives the caller's action only after the loader ends; LoadIntro itself
			// never calls it.
			GameObject.FindObjectOfType<IntroScene>().SetCallback(action);

			Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;
			isLoadingNow = false;
		});
	}

	/// <summary>
	/// Uses the IntroLoader scene and IntroLoaderScene instead of Loader, and loads only
	/// LocationGarden, without LocationUI and without recording _lastLocationScene.
	/// </summary>
	public static void LoadIntroLoader()
	{
		if (isLoadingNow)
		{
			return;
		}
		isLoadingNow = true;

		MainBehavior.Instance.StartCoroutine(LoadIntroLoaderEnumerator(() =>
		{
			MainBehavior.Instance.StartCoroutine(LoadIntroLocationEnumerator());
		}));
	}

	/// <summary>
	/// Mirrors LoadLoaderEnumerator, but after waiting for any LoaderScene to disappear it shows
	/// IntroLoader and gives IntroLoaderScene.StartLoad the continuation.
	/// </summary>
	private static IEnumerator LoadIntroLoaderEnumerator(System.Action action)
	{
		while (LoaderIsEnable()) yield return _waitForFrame;

		Main.SetCloseOnBackKeyState(true);
		yield return _waitForFrame;

		Application.backgroundLoadingPriority = ThreadPriority.Low;

		AsyncOperation ao = SceneManager.LoadSceneAsync("IntroLoader", LoadSceneMode.Additive);

		ao.allowSceneActivation = false;
		while (ao.progress < 0.9f)
		{
			yield return _waitForFrame;
		}
		ao.allowSceneActivation = true;

		while (!ao.isDone)
		{
			yield return _waitForFrame;
		}

		IntroLoaderScene loader = GameObject.FindObjectOfType<IntroLoaderScene>();
		loader.StartLoad(action);
	}

	private static IEnumerator LoadIntroLocationEnumerator()
	{
		Scene scene = SceneManager.GetActiveScene();
		SceneManager.UnloadSceneAsync(scene);

		AsyncOperation ao = SceneManager.LoadSceneAsync("LocationGarden", LoadSceneMode.Additive);

		ao.allowSceneActivation = false;
		while (ao.progress < 0.9f)
		{
			yield return _waitForFrame;
		}
		ao.allowSceneActivation = true;

		while (!ao.isDone)
		{
			yield return _waitForFrame;
		}

		IntroLoaderScene loader = GameObject.FindObjectOfType<IntroLoaderScene>();

		loader.EndLoad(() =>
		{
			if (SceneManager.GetSceneByName("IntroLoader").isLoaded)
			{
				SceneManager.UnloadSceneAsync("IntroLoader");
			}
			GameObject.FindObjectOfType<LocationUI>().OnLoaderClose();
			Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;
			isLoadingNow = false;
		});
	}

	/// <summary>
	/// needUnloadResources is passed straight on to StartLoad. Every guarded Load uses the default
	/// of true, and only ShowLoader can pass false.
	/// </summary>
	private static IEnumerator LoadLoaderEnumerator(System.Action action, bool needUnloadResources = true)
	{
		// While a loader already exists, wait for it to close before showing a new one.
		while(LoaderIsEnable())
		{
			yield return _waitForFrame;
		}

		Main.SetCloseOnBackKeyState(true);
		yield return _waitForFrame;

		// Low priority limits how much frame time Unity spends on async loading, so the loader
		// keeps animating; the EndLoad callbacks set it back to BelowNormal.
		Application.backgroundLoadingPriority = ThreadPriority.Low;

		AsyncOperation ao = SceneManager.LoadSceneAsync("Loader", LoadSceneMode.Additive);

		ao.allowSceneActivation = false;
		while (ao.progress < 0.9f)
		{
			yield return _waitForFrame;
		}
		ao.allowSceneActivation = true;

		while (!ao.isDone)
		{
			yield return _waitForFrame;
		}

		LoaderScene loader = GameObject.FindObjectOfType<LoaderScene>();
		
		// The action is the continuation that starts the destination coroutine, and LoaderScene
		// decides when StartLoad runs it.
		loader.StartLoad(action, needUnloadResources);
	}

	/// <summary>
	/// Returns true while any active LoaderScene object exists; it does not look for
	/// IntroLoaderScene.
	/// </summary>
	private static bool LoaderIsEnable()
	{
		LoaderScene loader = GameObject.FindObjectOfType<LoaderScene>();
		return loader != null;
	}

	/// <summary>
	/// Shows the loader without the isLoadingNow guard; HideLoader can close it.
	/// </summary>
	public static void ShowLoader(System.Action action, bool needUnloadResources)
	{
		MainBehavior.Instance.StartCoroutine(LoadLoaderEnumerator(action, needUnloadResources));
	}

	public static void HideLoader(System.Action action)
	{
		// If no loader is open, returns at once and action is never called.
		LoaderScene loader = GameObject.FindObjectOfType<LoaderScene>();

		if(loader == null)
		{
			return;
		}

		loader.EndLoad(() =>
		{
			SceneManager.UnloadSceneAsync("Loader");
			if(action != null)
			{
				action();
			}
		});
	}

	/// <summary>
	/// Removes the content scenes that loads add beside the active one, unloading each only if it
	/// is currently loaded.
	/// </summary>
	private static void UnloadAdditionalsScenes()
	{
		Scene bgScene = SceneManager.GetSceneByName("level_bg");
		if (bgScene.isLoaded)
		{
			SceneManager.UnloadSceneAsync(bgScene);
		}
		Scene gardenScene = SceneManager.GetSceneByName("LocationGarden");
		if (gardenScene.isLoaded)
		{
			SceneManager.UnloadSceneAsync(gardenScene);
		}
		Scene houseScene = SceneManager.GetSceneByName("LocationHouse");
		if (houseScene.isLoaded)
		{
			SceneManager.UnloadSceneAsync(houseScene);
		}
	}
}
