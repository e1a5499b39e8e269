/*
 * Runs a first-time name screen where the player either types a name or logs in with Facebook. A
 * typed name is checked against profanity patterns before it is stored and the game starts. On the
 * Facebook path, two one-shot handlers wait for the name result and the user-load event, which may
 * arrive in either order. Two flags record which arrived first, so the game starts only after both
 * have. Every stored name has tabs and line breaks removed.
 */
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.UI;

public class FirstTimeController : MonoBehaviour
{
    [SerializeField] private GameObject                playButton;
    [SerializeField] private HUDController             hudController;
    [SerializeField] private InputField                inputText;
    [SerializeField] private GameObject                holderFBButton;
    [SerializeField] private Text                      textWelcome;

    /// <summary>
    /// Set when the user-load event arrives before an accepted Facebook name.
    /// </summary>
    private bool userLoaded = false;
    /// <summary>
    /// Set when an accepted Facebook name arrives before the user-load event.
    /// </summary>
    private bool nameLoaded = false;

    /// <summary>
    /// Shows the play button only while the text passes IsBadName, so the whole pattern scan runs
    /// on each call.
    /// </summary>
    public void StringUpdated(string text)
    {
        playButton.SetActive(!IsBadName(text));
    }

    public void AcceptButton()
    {
        if (IsBadName(inputText.text))
        {
            AlertPop.ShowAlert(
                            "bad_name", "Bad Name!", "Please pick another name!", null, false, AlertType.NoScroll, 400);
            inputText.text = string.Empty;
            return;
        }

        // Tabs, line feeds and carriage returns are stripped so the stored name stays on one line.
        GameSave.Player = inputText.text.Replace("\t", string.Empty).Replace("\n", string.Empty).Replace("\r", string.Empty);
        hudController.GotoGame();
    }

    /// <summary>
    /// Returns true for null or empty input, for a loose match of any wordOptions entry, or for a
    /// case-insensitive substring match of any wholeString entry.
    /// </summary>
    bool IsBadName(string name)
    {
        if (string.IsNullOrEmpty(name))
            return true;

        string pattern = string.Empty;

        string[] wholeString = {
            "anal",
            "asses",
            "fag"
        };

        string[] wordOptions =
        {
            "4r5e",
            "5h1t",
            "5hit",
            "a55",
            "anus",
            "fuck",
            "fukk",
            "ashole",
            "whore",
            "b!tch",
            "bitch",
            "blowjob",
            "balbag",
            "balsack",
            "bastard",
            "beastial",
            "bestial",
            "biatch",
            "blowjob",
            "bollock",
            "bollok",
            "boner",
            "boob",
            "breasts",
            "butt",
            "cock",
            "c0ck",
            "sucker",
            "cawk",
            "cl1t",
            "clit",
            "cunt",
            "cumshot",
            "dick",
            "d1ck",
            "dildo",
            "d1ld0",
            "dild0",
            "ejaculat",
            "ejakulat",
            "faggot",
            "felching",
            "fellatio",
            "fellate",
            "fook",
            "gangbang",
            "goddamn",
            "god",
            "goatse",
            "gaysex",
            "hotsex",
            "jerkof",
            "jackof",
            "jiz",
            "kock",
            "labia",
            "masterbat",
            "niga",
            "niger",
            "n1g4",
            "n1ger",
            "n1ga",
            "nig4",
            "orgasm",
            "penis",
            "p0rn",
            "pornos",
            "pusy",
            "pussy",
            "pussi",
            "screwing",
            "scrotom",
            "shit",
            "sh!t",
            "sh1t",
            "shat",
            "shet",
            "semen",
            "slut",
            "skank",
            "smut",
            "snatch",
            "turd",
            "tits",
            "tities",
            "t1ts",
            "t1t1es",
            "vagina",
            "viagra",
            "vag1na",
            "v4gina",
            "v4g1na",
            "vag1n4",
            "v4gin4",
            "whore",
            "xxx",
            "xrated",
            "wanker"
        };


        for (int i = 0; i < wordOptions.Length; i++)
        {
            // Each character becomes a repeated group that allows repeats and trailing whitespace.
            // For example, "tits" becomes (?i)(?:t\s*)+(?:i+\s*)+(?:t+\s*)+(?:s+\s*)+, which also
            // matches "T i i t s".
            pattern = string.Concat("(?i)(?:" , wordOptions[i][0] , "\\s*)+(?:");

            // Adds the middle characters, from the second up to the second-to-last; the last one
            // is added after the loop.
            for (int j = 1; j < wordOptions[i].Length - 1; j++)
            {
                pattern = string.Concat(pattern
                    , wordOptions[i][j]
                    , "+\\s*)+(?:");
            }

            pattern = string.Concat(pattern
                , wordOptions[ i ][ wordOptions[ i ].Length - 1 ]
                , "+\\s*)+");
            
            // IsMatch is not anchored, so a match anywhere inside the name counts.
            if (System.Text.RegularExpressions.Regex.IsMatch(name, pattern))
            {
                Debug.LogError("Found swear \"" + wordOptions[i]);
                return true;
            }
        }


        // Joins the wholeString entries into one alternation, (?i)(?:anal|asses|fag), with no
        // whitespace or repeat tolerance.
        pattern = "(?i)(?:";

        for (int i = 0; i < wholeString.Length - 1; i++)
        {
            pattern = pattern + wholeString[i] + "|";
        }

        pattern = pattern + wholeString[wholeString.Length - 1] + ")";

        if (System.Text.RegularExpressions.Regex.IsMatch(name, pattern))
        {
            Debug.LogError("Found whole swear!");
            return true;
        }

        return false;
    }

    /// <summary>
    /// Both handlers are subscribed before Login so that results raised during login reach them.
    /// </summary>
    public void HandleFacebook()
    {
        EventController.FacebookNameResult += HandleFacebookAuthenticated;
        EventController.UserLoaded += HandleGameFirstLoad;
        FacebookController.Login();

        AdPop.Show("Logging in");        
    }

    public void HandleFacebookAuthenticated(string name)
    {
        // The handler removes itself so that a later name result does not run it again.
        EventController.FacebookNameResult -= HandleFacebookAuthenticated;

        // An empty or rejected name falls back to manual entry, and the Facebook button is hidden.
        // The UserLoaded handler stays subscribed.
        if (string.IsNullOrEmpty(name) || IsBadName(name))
        {
            AdPop.Hide();
            textWelcome.text = "Please enter a user name to play!";
            holderFBButton.gameObject.SetActive(false);
        }
        else
        {
            GameSave.Player = name.Replace("\t", string.Empty).Replace("\n", string.Empty).Replace("\r", string.Empty);

            // If the user has already loaded, this is the second event and play can start;
            // otherwise the flag makes HandleGameFirstLoad start it.
            if (userLoaded)
            {
                AdPop.Hide();
                hudController.GotoGame();
            }
            else
            {
                AdPop.Show("Loading user");
                nameLoaded = true;
            }
        }
    }

    void HandleGameFirstLoad()
    {
        EventController.UserLoaded -= HandleGameFirstLoad;

        // If an accepted name has already arrived, this is the second event; otherwise userLoaded
        // lets the name handler start play.
        if (nameLoaded)
        {
            AdPop.Hide();
            hudController.GotoGame();
        }
        else
        {
            userLoaded = true;
        }
    }

    /// <summary>
    /// Both handlers are detached in case the object is destroyed before either event fires;
    /// removing a handler that is not subscribed has no effect.
    /// </summary>
    void OnDestroy()
    {
        EventController.FacebookNameResult -= HandleFacebookAuthenticated;
        EventController.UserLoaded -= HandleGameFirstLoad;
    }

}
