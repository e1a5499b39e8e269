/*
 * Options screen: on enable, each toggle is set from the saved settings and given a change
 * listener, and on disable those listeners and the MusicChanged subscription are removed so they
 * do not pile up across enables. Each toggle handler compares the new value with the stored one
 * and only writes, saves and raises an event on a real change. The color buttons open the HUD
 * color picker and listen for one ColorPickerReturn, which applies the chosen color unless
 * cancelled.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsController : MonoBehaviour
{
    public Toggle ControlScrollBar;         //!< The control method of the paddle
    public Toggle MusicScrollBar;           //!< If the music volume is enabled
    public Toggle SoundScrollBar;           //!< If the sound volume is enabled
    public Toggle MusicRepeatScrollBar;     //!< If the music should be repeated
    public Toggle TutorialScrollBar;        //!< If the tutorial is enabled
    public Image PlayerCenterColor;         //!< The center color
    public Image PlayerSidesColor;          //!< The two player's color

    [SerializeField] ColorPicker colorPicker;

    public GameObject ControlHolder;        //!< The holder of the paddle option
    public GameObject ControlJoyLocked;     //!< The locked button with the joystick on
    public GameObject ControlTapLocked;     //!< The locked button with the tap on

    private void OnEnable()
    {
        // On for any control type other than CURSOR.
        ControlScrollBar.isOn = Definitions.Settings.PlayerA == PaddleControlType.CURSOR ? false : true;

        // The control option is shown locked: the toggle does not respond, the holder is hidden
        // and the tap lock marker is shown.
        ControlScrollBar.enabled = false;
        ControlJoyLocked.SetActive(false);
        ControlHolder.SetActive(false);
        ControlTapLocked.SetActive(true);

        // isOn is set before AddListener, so this initial sync does not call the handler added
        // next.
        MusicScrollBar.isOn = Definitions.Settings.MusicVolume > 0 ? true : false;
        // With a UnityAction<bool> listener this resolves to the bool overload, not to the
        // MusicChanged(string) one.
        MusicScrollBar.onValueChanged.AddListener(HandleMusicChanged);

        MusicRepeatScrollBar.isOn = Definitions.Settings.MusicRepeat;
        MusicRepeatScrollBar.onValueChanged.AddListener(HandleRepeatChanged);

        SoundScrollBar.isOn = Definitions.Settings.SoundVolume > 0 ? true : false;
        SoundScrollBar.onValueChanged.AddListener(HandleSoundChanged);

        TutorialScrollBar.isOn = Definitions.Settings.Tutorial;
        TutorialScrollBar.onValueChanged.AddListener(HandleTutorialChanged);

        EventController.MusicChanged += HandleMusicChanged;

        PlayerCenterColor.color = GameSave.ShaftColor;
        PlayerSidesColor.color = GameSave.SideColor;
    }

    private void OnDisable()
    {
        // RemoveAllListeners drops only listeners added in code, matching the AddListener calls in
        // OnEnable.
        ControlScrollBar.onValueChanged.RemoveAllListeners();
        MusicScrollBar.onValueChanged.RemoveAllListeners();
        SoundScrollBar.onValueChanged.RemoveAllListeners();
        MusicRepeatScrollBar.onValueChanged.RemoveAllListeners();
        TutorialScrollBar.onValueChanged.RemoveAllListeners();
        EventController.MusicChanged -= HandleMusicChanged;
    }

    public void HandleControlChanged(bool value)
    {
        // true selects TAP and false selects CURSOR.
        PaddleControlType type = value ? PaddleControlType.TAP : PaddleControlType.CURSOR;
        var current = Definitions.Settings.PlayerA;
        if (current != type)
        {
            Definitions.Settings.PlayerA = type;
            Definitions.SaveSettings();
            EventController.OnPlayerControlsUpdated();
        }
    }

    public void HandleMusicChanged(bool value)
    {
        bool current = Definitions.Settings.MusicVolume > 0 ? true : false;
        if (current != value)
        {
            // Volume is stored as on or off only: 1 or 0.
            Definitions.Settings.MusicVolume = value ? 1 : 0;
            Definitions.SaveSettings();
            EventController.OnMusicToggled(value);
        }
    }

    public void HandleSoundChanged(bool value)
    {
        bool current = Definitions.Settings.SoundVolume > 0 ? true : false;
        if (current != value)
        {
            Definitions.Settings.SoundVolume = value ? 1 : 0;
            Definitions.SaveSettings();
            EventController.OnSoundToggled(value);
        }
    }

    public void HandleRepeatChanged(bool value)
    {
        bool current = Definitions.Settings.MusicRepeat;
        if (current != value)
        {
            Definitions.Settings.MusicRepeat = value;
            Definitions.SaveSettings();
            EventController.OnMusicRepeatToggled(Definitions.Settings.MusicRepeat);
        }
    }

    /// <summary>
    /// Keeps the saved track id in step with track changes while the screen is enabled.
    /// </summary>
    void HandleMusicChanged(string id)
    {
        Definitions.Settings.MusicPlaying = id;
        Definitions.SaveSettings();
    }

    void HandleTutorialChanged(bool value)
    {
        bool current = Definitions.Settings.Tutorial;
        if (current != value)
        {
            Definitions.Settings.Tutorial = value;
            Definitions.SaveSettings();
        }
    }

    public void HandleColorCenter()
    {
        // Subscribed on each press and removed on the first return, so repeated opens do not stack
        // handlers.
        EventController.ColorPickerReturn += HandleColorCenterReturn;
        GameController.GetHudController().GotoColorPicker();
        colorPicker.SetColor(GameSave.ShaftColor);
    }

    void HandleColorCenterReturn(Color color, bool cancel)
    {
        EventController.ColorPickerReturn -= HandleColorCenterReturn;

        // A cancelled pick leaves the saved and shown colors unchanged.
        if (cancel) return;

        GameSave.ShaftColor = color;
        PlayerCenterColor.color = color;
        EventController.OnPlayerColorsUpdated();
    }

    public void HandleColorSides()
    {
        EventController.ColorPickerReturn += HandleColorSidesReturn;
        GameController.GetHudController().GotoColorPicker();
        colorPicker.SetColor(GameSave.SideColor);
    }

    void HandleColorSidesReturn(Color color, bool cancel)
    {
        EventController.ColorPickerReturn -= HandleColorSidesReturn;

        if (cancel) return;

        GameSave.SideColor = color;
        PlayerSidesColor.color = color;
        EventController.OnPlayerColorsUpdated();
    }

    /// <summary>
    /// Drops any picker subscription still pending if the screen is destroyed before the picker
    /// returns.
    /// </summary>
    private void OnDestroy()
    {
        EventController.ColorPickerReturn -= HandleColorCenterReturn;
        EventController.ColorPickerReturn -= HandleColorSidesReturn;
    }
}
