/*
 * Plays an effect collection through SoundController when a chosen lifecycle or UI event occurs,
 * and stops the last started sound on another event. Each Unity callback checks trigger to call
 * Play and then stopTrigger to call Stop. OnEnable hooks a Button click or a Toggle change on the
 * same object, and OnDisable unhooks it. justEnabled makes UI events be ignored for a short time
 * after the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Attaching this on a GameObject lets you use its methods to play and stop sounds
/// </summary>
[ExecuteInEditMode]
public class SoundPlayer : MonoBehaviour {
    public enum Trigger
    {
        OnAwake,
        OnEnable,
        OnDisable,
        OnDestroy,
        OnTap,
        OnUITap,
        None
    }

    /// <summary>
    /// The Trigger that causes the sound to play.
    /// </summary>
    public Trigger trigger;
    /// <summary>
    /// The effect collection to use when playing.
    /// </summary>
    public string EffectCollection;
    /// <summary>
    /// The trigger that causes the sound to stop.
    /// </summary>
    public Trigger stopTrigger = Trigger.OnDestroy;
    public string EffectSecondaryCollection;
    public bool WorldSound;
    public bool KeepUpdated;
    public GameObject Listener;
    public float Panning;
    public float Volume = 1, Pitch = 1;

    Button _button;
    Toggle _toggle;
    /// <summary>
    /// One flag serves both UI hooks, so only one listener is added. When the object has both a
    /// Button and a Toggle, the Button is hooked and the Toggle is not.
    /// </summary>
    bool added;
    SoundSource source;

    public void Play(string collection = "")
    {
        if(string.IsNullOrEmpty(collection))
            collection = EffectCollection;
        // World sounds pass the object's position, Listener and KeepUpdated so the source can
        // scale its output by distance. The returned source is kept for Stop.
        if (!WorldSound)
        {
            source = SoundController.PlayEffect(collection, Volume, Panning, Pitch);
        }
        else
        {
            source = SoundController.PlayEffect(collection, transform.position, Listener, KeepUpdated, Volume, Panning, Pitch);
        }
    }

    public void Stop()
    {
        // Stops only while the last returned source still reports Playing; if Play was never
        // called, nothing happens.
        if(source != null && source.Playing)
        {
            source.Stop();
        }
    }

    /// <summary>
    /// Frames left in which UI taps are ignored. OnEnable sets it to 2 and each Update takes one
    /// away, so a tap or toggle change within the first two frames plays nothing.
    /// </summary>
    int justEnabled = 2;
    void Update()
    {
        if (justEnabled > 0)
            justEnabled--;
    }

    // Use this for initialization
    void Awake()
    {
        if(trigger == Trigger.OnAwake)
        {
            Play();
        }
        if (stopTrigger == Trigger.OnAwake)
        {
            Stop();
        }
    }
    void OnEnable()
    {
        justEnabled = 2;
        if (_button == null)
        {
            _button = GetComponent<Button>();
            if (_button != null && !added)
            {
                added = true;
                _button.onClick.AddListener(HandleUITap);
            }
        }
        if (_toggle == null)
        {
            _toggle = GetComponent<Toggle>();
            if (_toggle != null && !added)
            {
                added = true;
                _toggle.onValueChanged.AddListener(HandleUIToggled);
            }
        }
        if (trigger == Trigger.OnEnable)
        {
            Play();
        }
        if (stopTrigger == Trigger.OnEnable)
        {
            Stop();
        }
    }

    void OnDisable()
    {
        if (_button != null)
        {
            if (added)
            {
                _button.onClick.RemoveListener(HandleUITap);
                added = false;
            }
            // Dropping the cached component makes the next OnEnable look it up and hook it again.
            _button = null;
        }
        if (_toggle != null)
        {
            if (added)
            {
                _toggle.onValueChanged.RemoveListener(HandleUIToggled);
                added = false;
            }
            _toggle = null;
        }
        if (trigger == Trigger.OnDisable)
        {
            Play();
        }
        if (stopTrigger == Trigger.OnDisable)
        {
            Stop();
        }
    }

    void OnDestroy()
    {
        if (trigger == Trigger.OnDestroy)
        {
            Play();
        }
        if (stopTrigger == Trigger.OnDestroy)
        {
            Stop();
        }
    }

    void HandleMouseUp()
    {
        if (trigger == Trigger.OnTap)
        {
            Play();
        }
        if (stopTrigger == Trigger.OnTap)
        {
            Stop();
        }
    }

    void HandleUITap()
    {
        if (justEnabled > 0)
            return;

        //Not worth doing checks, stop won't do anything anyway.
        if (trigger == Trigger.OnUITap)
        {
            Play();
        }
        if (stopTrigger == Trigger.OnUITap)
        {
            Stop();
        }
    }

    void HandleUIToggled(bool value)
    {
        if (justEnabled > 0)
            return;
        //Not worth doing checks, stop won't do anything anyway.
        if (trigger == Trigger.OnUITap)
        {
            // Turning the toggle on plays EffectCollection and turning it off plays
            // EffectSecondaryCollection. An empty secondary collection falls back to
            // EffectCollection inside Play.
            if (value)
                Play();
            else
                Play(EffectSecondaryCollection);
        }
        if (stopTrigger == Trigger.OnUITap)
        {
            Stop();
        }
    }
}
