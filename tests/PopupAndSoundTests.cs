/*
 * Checks three pieces of behaviour through the running game: the sound controller, the tutorial
 * pop-up and the screen transition. Each test boots a fresh game with TestGame.Boot and uses
 * RunUntil to wait until the piece under test is ready. It then drives that piece through static
 * calls and events, and asserts on the returned sources or on the ids that the event handlers
 * record. Settings are written to Definitions.Settings before the matching toggle event is raised,
 * so the controller sees the new value when it handles the event.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The sound controller's answers and settings, the tutorial pop-up's once-only rule, and the screen
/// transition's order.
/// </summary>
public class PopupAndSoundTests
{
    [Fact]
    public void SoundFollowsDefinitionsAndSettings()
    {
        TestGame.Boot();
        // The first effect request also serves as a readiness probe. It returns null until the
        // sound controller can play, so the test polls for up to 30 seconds of game time.
        Assert.True(TestGame.RunUntil(() => SoundController.PlayEffect("TimerTick") != null, 30), "sound controller never ready");

        // Unknown ids give null, not an exception, for effects, for music and for definition
        // lookup alike.
        Assert.Null(SoundController.PlayEffect("NoSuchSound"));
        Assert.Null(SoundController.PlayMusic("NoSuchTrack"));
        Assert.Null(SoundController.GetDef("NoSuchTrack"));
        List<SoundDefinition> songs = SoundController.GetMusicDefs();
        Assert.NotEmpty(songs);
        Assert.All(songs, s => Assert.True(s.Music));

        SoundSource effect = SoundController.PlayEffect("PlayerAScore");
        Assert.True(effect.Playing);
        // Its clip is now loaded: played at a place in the world, it plays at once.
        Assert.True(SoundController.PlayEffect("PlayerAScore", Vector3.zero, null).audioSource.isPlaying);
        // The volume is zeroed before the toggle event is raised. Once the event is handled, the
        // source that is already playing stops and new effect requests return null.
        Definitions.Settings.SoundVolume = 0;
        EventController.OnSoundToggled(false);
        Assert.False(effect.Playing);
        Assert.Null(SoundController.PlayEffect("PlayerAScore"));

        Definitions.Settings.MusicVolume = 1;
        SoundController.PrematurelySetMusic(true);
        SoundSource music = SoundController.PlayMusic(songs[0].id);
        // Asking again for the track that is already playing returns the same source and does not
        // start a second one.
        Assert.Same(music, SoundController.PlayMusic(songs[0].id));
        Definitions.Settings.MusicVolume = 0;
        EventController.OnMusicToggled(false);
        Assert.False(music.Playing);
        Assert.Null(SoundController.PlayMusic(songs[0].id));
    }

    [Fact]
    public void TutorialShowsOnceOnlyWhenOnAndKeepsShowingsMatched()
    {
        TestGame.Boot();
        // The test waits for a save as well as the pop-up, because finished tutorials are recorded
        // in GameSave.TutorialDone.
        Assert.True(TestGame.RunUntil(() => Object.FindObjectOfType(typeof(TutorialPop)) != null && GameSave.Exists(), 30), "no tutorial pop-up");
        List<string> shown = new List<string>();
        List<string> dismissed = new List<string>();
        EventController.TutorialShowing += id => shown.Add(id);
        EventController.TutorialDismissed += id => dismissed.Add(id);

        Definitions.Settings.Tutorial = false;
        // With tutorials off in the settings, Show raises no TutorialShowing event at all.
        TutorialPop.Show("TapToMove", null);
        Assert.Empty(shown);

        Definitions.Settings.Tutorial = true;
        // Only the first of these three calls shows at once: PlayerScored waits behind it and the
        // unknown id is dropped, so shown holds a single id.
        TutorialPop.Show("TapToMove", null);
        TutorialPop.Show("PlayerScored", null);
        TutorialPop.Show("NoSuchTutorial", null);
        Assert.Equal(new[] { "TapToMove" }, shown);

        // Each message of the first tutorial is dismissed in turn; the queued one follows.
        for (int i = 0; i < Definitions.GetTutorial("TapToMove").message.Count; i++)
        {
            TestGame.Click("TutorialNextButton");
        }
        Assert.Equal(new[] { "TapToMove" }, dismissed);
        Assert.Contains("TapToMove", GameSave.TutorialDone);
        Assert.Equal(new[] { "TapToMove", "PlayerScored" }, shown);

        // Forced away, it is neither counted as viewed nor left unmatched.
        TutorialPop.ForceHide();
        Assert.Equal(new[] { "TapToMove", "PlayerScored" }, dismissed);
        Assert.DoesNotContain("PlayerScored", GameSave.TutorialDone);

        // TapToMove is already in TutorialDone, so showing it again raises nothing and the count
        // stays at two.
        TutorialPop.Show("TapToMove", null);
        Assert.Equal(2, shown.Count);
    }

    [Fact]
    public void TransitionRunsActionsLaterInCallOrder()
    {
        TestGame.Boot();
        List<int> order = new List<int>();
        // Do does not run the action at once; one second of game time later, both actions have run
        // in call order.
        Transition.Do(() => order.Add(1));
        Transition.Do(() => order.Add(2));
        Assert.Empty(order);
        TestGame.Run(1);
        Assert.Equal(new[] { 1, 2 }, order);
    }
}
