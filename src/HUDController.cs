/*
 * Switches the game's screens by keeping a current and a previous scene and raising
 * EventController.OnSceneChanged. This class also listens to that event and answers it by turning
 * on only the HUD object for the new scene. Most Goto methods make their change inside a
 * Transition.Do callback. originalScene is set only when entering the playlist or color picker, so
 * GoBack from those screens returns one step and also restores that screen's own back target.
 */
using UnityEngine;

public class HUDController : MonoBehaviour {

	public GameScenes GetCurrentScene() {
		return this.currentScene;
	}

	[SerializeField] GameObject MenuHUD;
	[SerializeField] GameObject GameHUD;
	[SerializeField] GameObject OptionHUD;
	[SerializeField] GameObject HelpHUD;
	[SerializeField] GameObject LeaderboardHUD;
	[SerializeField] GameObject StoreHUD;
	[SerializeField] GameObject LosingHUD;
	[SerializeField] GameObject PauseHUD;
    [SerializeField] GameObject FirstTimeHUD;
    [SerializeField] GameObject MediaHUD;
    [SerializeField] GameObject SocialCenterHUD;
    [SerializeField] GameObject PlaylistHUD;
    [SerializeField] GameObject ColorPickerHUD;

    /// <summary>
    /// Previous scene saved on entering the playlist or color picker, NONE otherwise; GoBack uses
    /// it to restore lastScene.
    /// </summary>
    GameScenes originalScene = GameScenes.NONE;
	/// <summary>
	/// Stays NONE until the first scene change, which GotoMenu relies on to skip the transition.
	/// </summary>
	GameScenes lastScene = GameScenes.NONE;
	GameScenes currentScene;

	/// <summary>
	/// Subscriptions made here are removed in OnDestroy, so a destroyed HUD no longer receives
	/// scene events.
	/// </summary>
	void Start () {
		EventController.SceneChanged += HandleGameSceneChanged;
		EventController.MenuLoaded += HandleMenuLoaded;
	}

	void OnDestroy () {
		EventController.SceneChanged  -= HandleGameSceneChanged;
		EventController.MenuLoaded -= HandleMenuLoaded;
	}

	/// <summary>
	/// Every HUD whose scene differs is turned off, so a scene with no HUD here, such as NONE,
	/// leaves all of them off; old_scene is not read.
	/// </summary>
	void HandleGameSceneChanged (GameScenes new_scene, GameScenes old_scene){
		MenuHUD.SetActive (new_scene == GameScenes.MENU);
		GameHUD.SetActive (new_scene == GameScenes.GAME);
		OptionHUD.SetActive (new_scene == GameScenes.OPTIONS);
		HelpHUD.SetActive (new_scene == GameScenes.HELP);
		LeaderboardHUD.SetActive (new_scene == GameScenes.LEADERBOARD);
		StoreHUD.SetActive (new_scene == GameScenes.STORE);
		LosingHUD.SetActive (new_scene == GameScenes.LOSING);
		PauseHUD.SetActive (new_scene == GameScenes.PAUSE);
        FirstTimeHUD.SetActive(new_scene == GameScenes.FIRSTTIME);
        MediaHUD.SetActive(new_scene == GameScenes.MEDIA);
        SocialCenterHUD.SetActive(new_scene == GameScenes.SOCIAL);
        PlaylistHUD.SetActive(new_scene == GameScenes.PLAYLIST);
        ColorPickerHUD.SetActive(new_scene == GameScenes.COLORPICK);
    }

	void HandleMenuLoaded(){
        // A null or empty saved player name sends the player to the first-time screen instead of
        // the menu.
        if (string.IsNullOrEmpty(GameSave.Player))
        {
            GotoFirstTime();
        }
        else
        {
            GotoMenu();
        }
	}

	public void GotoMenu(){
        // The first scene change, while lastScene is still NONE, applies at once without a
        // transition.
        if (lastScene == GameScenes.NONE)
        {
            lastScene = currentScene;
            currentScene = GameScenes.MENU;
            EventController.OnSceneChanged(currentScene, lastScene);
        }
        else
        {
            // State changes only inside the callback, so currentScene keeps its old value until
            // Transition.Do invokes it.
            Transition.Do(() =>
            {
                lastScene = currentScene;
                currentScene = GameScenes.MENU;
                EventController.OnSceneChanged(currentScene, lastScene);
            });
        }
	}

	public void GotoGame(){
		Transition.Do (() => {
			lastScene = currentScene;
			currentScene = GameScenes.GAME;
			EventController.OnSceneChanged(currentScene, lastScene);
		});
	}

	public void GotoOptions(){
		Transition.Do (() => {
			lastScene = currentScene;
			currentScene = GameScenes.OPTIONS;
			EventController.OnSceneChanged(currentScene, lastScene);
		});
	}

	public void GotoHelp(){
		Transition.Do (() => {
			lastScene = currentScene;
			currentScene = GameScenes.HELP;
			EventController.OnSceneChanged(currentScene, lastScene);
		});
	}

	public void GotoLeaderboard(){
		Transition.Do (() => {
			lastScene = currentScene;
			currentScene = GameScenes.LEADERBOARD;
			EventController.OnSceneChanged(currentScene, lastScene);
		});
	}

	public void GotoStore(){
		Transition.Do (() => {
			lastScene = currentScene;
			currentScene = GameScenes.STORE;
			EventController.OnSceneChanged(currentScene, lastScene);
		});
	}

	public void GotoLosing(){
		Transition.Do (() => {
			lastScene = currentScene;
			currentScene = GameScenes.LOSING;
			EventController.OnSceneChanged(currentScene, lastScene);
		});
	}

    public void GotoFirstTime()
    {
        Transition.Do(() => {
            lastScene = currentScene;
            currentScene = GameScenes.FIRSTTIME;
            EventController.OnSceneChanged(currentScene, lastScene);
        });
    }

	public void GotoPause(){
		Transition.Do (() => {
			lastScene = currentScene;
			currentScene = GameScenes.PAUSE;
			EventController.OnSceneChanged(currentScene, lastScene);
		});
	}

    public void GotoMedia()
    {
        Transition.Do(() =>
        {
            lastScene = currentScene;
            currentScene = GameScenes.MEDIA;
            EventController.OnSceneChanged(currentScene, lastScene);
        });
    }

    public void GotoSocial()
    {
        Transition.Do(() =>
        {
            lastScene = currentScene;
            currentScene = GameScenes.SOCIAL;
            EventController.OnSceneChanged(currentScene, lastScene);
        });
    }

    public void GotoPlaylist()
    {
        Transition.Do(() =>
        {
            // Keeps the scene the current one would return to, so GoBack from the playlist lands
            // back two steps correctly.
            originalScene = lastScene;

            lastScene = currentScene;
            currentScene = GameScenes.PLAYLIST;
            EventController.OnSceneChanged(currentScene, lastScene);
        });
    }

    public void GotoColorPicker()
    {
        Transition.Do(() =>
        {
            originalScene = lastScene;

            lastScene = currentScene;
            currentScene = GameScenes.COLORPICK;
            EventController.OnSceneChanged(currentScene, lastScene);
        });
    }

    /// <summary>
    /// Example: MENU, then OPTIONS, then PLAYLIST leaves original MENU, last OPTIONS and current
    /// PLAYLIST; GoBack makes current OPTIONS, last MENU and original NONE. Without originalScene
    /// it swaps current and last, so two GoBacks in a row return to where they started.
    /// </summary>
    public void GoBack()
    {
        Transition.Do(() =>
        {
            if (originalScene != GameScenes.NONE)
            {
                currentScene = lastScene;
                lastScene = originalScene;
                originalScene = GameScenes.NONE;
            }
            else
            {
                GameScenes temp = currentScene;
                currentScene = lastScene;
                lastScene = temp;
            }

            EventController.OnSceneChanged(currentScene, lastScene);
        });
    }

    /// <summary>
    /// Quitting happens inside the callback, only when Transition.Do invokes it.
    /// </summary>
    public void Quit(){
		//exit
		Transition.Do (() => {
			Application.Quit();
		});
	}
}
