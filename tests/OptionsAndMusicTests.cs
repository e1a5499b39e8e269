/*
 * Reaches the menu on a second boot, then drives the options, colour picker and playlist screens
 * by taps, toggles and touch positions, checking the settings, the player's saved colours, the
 * playing music track and the menu particle systems. ToMenu runs first in each test: it names the
 * player, waits for that name to be saved, and boots again on the same data folder. Music finds
 * the music source by its object name, ClickPlaying looks for a playing tap sound, and Line picks
 * one line out of the harness's screen listing. Settings changed in one boot are read again after
 * a reboot, so what the data folder carries is tested too.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The options screen, the paddle colour picker, the music player and the menu particles that follow the music.
/// </summary>
public class OptionsAndMusicTests
{
    /// <summary>A first start with a name, then a restart, which opens at the menu.</summary>
    static string ToMenu()
    {
        string data = TestGame.NamePlayer("Tester", false);
        bool named = false;
        // The handler ORs in every save request, so named stays true once any request has held the
        // player key; the wait also needs the save controller idle before the reboot.
        EventController.SaveGameRequest += d => named |= d.ContainsKey("player");
        Assert.True(TestGame.RunUntil(() => named && !SaveController.IsSaving, 30), "name not saved");
        TestGame.Boot(data);
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("MenuTitle"), 30), "no menu");
        TestGame.Run(0.5f);
        return data;
    }

    static SoundSource Music()
    {
        GameObject go = Engine.Find("SC_MUSIC_00");
        // Returns null when no music object exists, as after a restart with music off.
        return go == null ? null : go.GetComponent<SoundSource>();
    }

    static bool ClickPlaying()
    {
        // True only if a playing sound source has the ButtonClick sound loaded; sources with no
        // sound info are skipped.
        return System.Array.Exists(Object.FindObjectsOfType<SoundSource>(), s => s.Playing && s.soundInfo != null && s.soundInfo.ID == "ButtonClick");
    }

    static string Line(string prefix)
    {
        // Returns the first line of the screen listing that starts with the prefix, or null if
        // none does; toggles read as the name followed by on or off.
        return Engine.Show().Find(s => s.StartsWith(prefix));
    }

    [Fact]
    public void OptionsShowSavedSettingsAndKeepChanges()
    {
        string data = ToMenu();
        SoundSource music = Music();
        Assert.True(music.Playing);
        // No tap sound plays before the click, so the one found right after it comes from the
        // options button.
        Assert.False(ClickPlaying());
        TestGame.Click("OptionsButton");
        Assert.True(ClickPlaying(), "no tap sound");
        TestGame.Run(0.5f);
        Assert.Equal("Toggle MusicToggle: on", Line("Toggle MusicToggle"));
        Assert.Equal("Toggle SoundToggle: on", Line("Toggle SoundToggle"));
        Assert.Equal("Toggle RepeatToggle: off", Line("Toggle RepeatToggle"));
        Assert.Equal("Toggle TutorialToggle: on", Line("Toggle TutorialToggle"));
        Assert.False(TestGame.Shown("ControlToggle"));
        Assert.True(TestGame.Shown("ControlTapLocked"));
        Assert.False(TestGame.Shown("ControlJoyLocked"));

        // Music off: silent, particles in the idle layout.
        Assert.True(Engine.SetToggle("MusicToggle", false));
        TestGame.Run(0.5f);
        Assert.False(music.Playing);
        ParticleSystem lowest = Engine.Find("Lowest0").GetComponent<ParticleSystem>();
        // The idle layout is the one the MusicController helpers give for a level of 0.005, with 1
        // and 2 as their second arguments, compared to 3 decimal places.
        Assert.Equal(new MusicController().GetDistance(0.005f, 1), lowest.transform.localPosition.x, 3);
        Assert.Equal(MusicController.GetEmission(0.005f, 2), lowest.GetEmissionRate(), 3);

        // Music on again: the saved track, or the first when none is saved.
        string saved = Definitions.Settings.MusicPlaying;
        if (saved == "") saved = "MUS001";
        Assert.True(Engine.SetToggle("MusicToggle", true));
        TestGame.Run(0.5f);
        Assert.True(music.Playing);
        Assert.Equal(saved, music.soundInfo.ID);

        // PlayEffect returns a source while sound is on and null once the sound toggle is off.
        Assert.NotNull(SoundController.PlayEffect("TimerTick"));
        Assert.True(Engine.SetToggle("SoundToggle", false));
        Assert.Null(SoundController.PlayEffect("TimerTick"));
        Assert.True(Engine.SetToggle("RepeatToggle", true));
        Assert.True(Engine.SetToggle("TutorialToggle", false));
        Assert.True(Engine.SetToggle("MusicToggle", false));
        TestGame.Run(0.5f);

        // The reboot on the same folder shows the settings were stored: no music object is made,
        // no tap sound plays, and every toggle reads as it was left.
        TestGame.Boot(data);
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("MenuTitle"), 30), "no menu after restart");
        TestGame.Run(0.5f);
        Assert.Null(Music());
        TestGame.Click("OptionsButton");
        Assert.False(ClickPlaying(), "tap sound with sound off");
        TestGame.Run(0.5f);
        Assert.Equal("Toggle MusicToggle: off", Line("Toggle MusicToggle"));
        Assert.Equal("Toggle SoundToggle: off", Line("Toggle SoundToggle"));
        Assert.Equal("Toggle RepeatToggle: on", Line("Toggle RepeatToggle"));
        Assert.Equal("Toggle TutorialToggle: off", Line("Toggle TutorialToggle"));
        Assert.Null(SoundController.PlayEffect("TimerTick"));
    }

    static Color Preview()
    {
        return Engine.Find("ColorPreview").GetComponent<UnityEngine.UI.Image>().color;
    }

    /// <summary>Presses the region and moves to a screen point; the region spans x 120..520, y 468..868.</summary>
    static void Drag(float x, float y)
    {
        // Sets the touch point, then clicks the region at it, and runs 0.1 so the preview can be
        // read.
        Engine.Touch(x, y);
        TestGame.Click("ColorRegion");
        TestGame.Run(0.1f);
    }

    [Fact]
    public void PickerGivesThePaddleItsColourOnAcceptOnly()
    {
        string data = ToMenu();
        TestGame.Click("OptionsButton");
        TestGame.Run(0.5f);
        TestGame.Click("CenterColorButton");
        TestGame.Run(0.5f);
        Assert.True(TestGame.Shown("ColorPickerTitle"));
        Assert.Equal(GameSave.ShaftColor, Preview());
        // The press at (120, 668) alone gives cyan, as PickerColourAtTheRegionCorners shows;
        // moving the held touch to (130, 700) then sets the colour read as picked.
        Drag(120, 668);
        Engine.Touch(130, 700);
        TestGame.Run(0.1f);
        Color picked = Preview();
        Assert.NotEqual(GameSave.ShaftColor, picked);
        Engine.Release();
        TestGame.Click("ColorAcceptButton");
        TestGame.Run(0.5f);
        Assert.True(TestGame.Shown("OptionsTitle"));
        Assert.Equal(picked, GameSave.ShaftColor);
        Assert.Equal(picked, Engine.Find("CenterColor").GetComponent<UnityEngine.UI.Image>().color);
        Assert.Equal(picked, GameController.GetPlayerA().col_shaft);
        Assert.Contains("custom_color", File.ReadAllText(Path.Combine(data, "analytics.log")));
        Newtonsoft.Json.Linq.JToken saved = null;
        // The JSON path selects the colorShaft data of the player whose name value is Tester; it
        // is polled because the server save follows the accept.
        Assert.True(TestGame.RunUntil(() => (saved = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(data, "playfab-server.json")))
            .SelectToken("Players[?(@.Data.player.Value == 'Tester')].Data.colorShaft")) != null, 10), "colour not saved");
        Assert.True((bool)saved["Public"]);
        // The stored value is text; the green channel formatted to two decimals with the invariant
        // culture must appear in it.
        Assert.Contains(picked.g.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture), (string)saved["Value"]);

        Color sides = GameSave.SideColor;
        TestGame.Click("SidesColorButton");
        TestGame.Run(0.5f);
        Assert.Equal(sides, Preview());
        // A drag to the white corner for the sides, then Cancel, must leave the side colour and
        // the accepted shaft colour both unchanged.
        Drag(520, 868);
        Engine.Release();
        TestGame.Click("ColorCancelButton");
        TestGame.Run(0.5f);
        Assert.True(TestGame.Shown("OptionsTitle"));
        Assert.Equal(sides, GameSave.SideColor);
        Assert.Equal(picked, GameSave.ShaftColor);
    }

    static void Near(Color expected, Color actual)
    {
        // Compares red, green and blue within 0.01 each and ignores alpha.
        Assert.True(Mathf.Abs(expected.r - actual.r) < 0.01f && Mathf.Abs(expected.g - actual.g) < 0.01f && Mathf.Abs(expected.b - actual.b) < 0.01f,
            "expected " + expected + ", got " + actual);
    }

    [Fact]
    public void PickerColourAtTheRegionCorners()
    {
        ToMenu();
        TestGame.Click("OptionsButton");
        TestGame.Run(0.5f);
        TestGame.Click("CenterColorButton");
        TestGame.Run(0.5f);
        // Left: the pure hue, red at both ends of the hue axis; right: white; outside clamps to the corner.
        Drag(120, 868);
        Near(Color.red, Preview());
        Drag(120, 468);
        Near(Color.red, Preview());
        Drag(520, 868);
        Near(Color.white, Preview());
        Drag(520, 468);
        Near(Color.white, Preview());
        Drag(0, 1136);
        Near(Color.red, Preview());
        Drag(120, 668);
        Near(Color.cyan, Preview());
        // y 768 lies (768 - 468) / 400 = 0.75 up the hue axis, 270 degrees, which is (0.5, 0, 1);
        // x 320 is halfway across, so the next case mixes the pure hue half with white.
        Drag(120, 768);
        Near(new Color(0.5f, 0, 1), Preview());
        Drag(320, 668);
        Near(Color.Lerp(Color.cyan, Color.white, 0.5f), Preview());
        Engine.Release();
    }

    static string SongName()
    {
        return Engine.Find("SongName").GetComponent<UnityEngine.UI.Text>().text;
    }

    static void ToPlaylist()
    {
        // Opens options, then the playlist, with half a unit of run time after each tap for the
        // screen to appear.
        TestGame.Click("OptionsButton");
        TestGame.Run(0.5f);
        TestGame.Click("PlaylistButton");
        TestGame.Run(0.5f);
    }

    [Fact]
    public void PlaylistShowsAndChangesTheTrack()
    {
        ToMenu();
        SoundSource music = Music();
        Assert.True(music.Playing);
        ToPlaylist();
        TestGame.Click("NextButton");
        TestGame.Run(0.2f);
        Assert.True(music.Playing);
        // Next must store the new track id in the MusicPlaying setting and show that track's
        // definition name.
        Assert.Equal(Definitions.Settings.MusicPlaying, music.soundInfo.ID);
        Assert.Equal(SoundController.GetDef(music.soundInfo.ID).name, SongName());
    }

    [Fact]
    public void NextPreviousRepeatAndRandomOrder()
    {
        ToMenu();
        SoundSource music = Music();
        ToPlaylist();
        List<SoundDefinition> songs = SoundController.GetMusicDefs();
        int n = songs.Count;
        Assert.True(n > 2);
        Assert.True(Definitions.Settings.MusicRandom);
        HashSet<string> seen = new HashSet<string>();
        for (int i = 0; i < 12; i++)
        {
            TestGame.Click("NextButton");
            TestGame.Run(0.1f);
            // Each Next stores the chosen id in the settings; with random on, more than one
            // distinct id over twelve taps is required.
            Assert.Equal(Definitions.Settings.MusicPlaying, music.soundInfo.ID);
            seen.Add(music.soundInfo.ID);
        }
        Assert.True(seen.Count > 1, "random always picked the same track");
        Assert.False(TestGame.Shown("PrevButton"));

        Assert.True(Engine.SetToggle("PlaylistRandomToggle", false));
        TestGame.Run(0.1f);
        // With random off, Next walks the definition list in order and wraps: the i-th tap from
        // index at lands on (at + i) % n.
        int at = songs.FindIndex(d => d.id == music.soundInfo.ID);
        for (int i = 1; i <= n; i++)
        {
            TestGame.Click("NextButton");
            TestGame.Run(0.1f);
            Assert.Equal(songs[(at + i) % n].id, music.soundInfo.ID);
        }
        for (int i = 1; i <= n; i++)
        {
            TestGame.Click("PrevButton");
            TestGame.Run(0.1f);
            // In C# % can return a negative value, so the index is shifted back into range: at =
            // 0, i = 1, n = 4 gives (-1 % 4 + 4) % 4 = 3.
            Assert.Equal(songs[((at - i) % n + n) % n].id, music.soundInfo.ID);
            Assert.Equal(songs[((at - i) % n + n) % n].name, SongName());
        }

        // A track that ends: the next in order, or the same one again with repeat.
        string id = music.soundInfo.ID;
        at = songs.FindIndex(d => d.id == id);
        // The current track must end within the 6-unit wait, and the one that follows must be the
        // next in list order, wrapping at the end.
        Assert.True(TestGame.RunUntil(() => music.soundInfo.ID != id, 6), "no next track");
        Assert.Equal(songs[(at + 1) % n].id, music.soundInfo.ID);
        Assert.Equal(songs[(at + 1) % n].name, SongName());
        Assert.True(Engine.SetToggle("PlaylistRepeatToggle", true));
        id = music.soundInfo.ID;
        // With repeat on the id stays the same, so the replay shows only through playedAt
        // changing.
        float started = music.playedAt;
        Assert.True(TestGame.RunUntil(() => music.playedAt != started, 6), "track not replayed");
        Assert.Equal(id, music.soundInfo.ID);
        Assert.True(music.Playing);

        // The choice stays in the settings: the screens show it again.
        TestGame.Click("PlaylistBackButton");
        TestGame.Run(0.5f);
        Assert.Equal("Toggle RepeatToggle: on", Line("Toggle RepeatToggle"));
        TestGame.Click("PlaylistButton");
        TestGame.Run(0.5f);
        Assert.Equal("Toggle PlaylistRepeatToggle: on", Line("Toggle PlaylistRepeatToggle"));
        Assert.Equal("Toggle PlaylistRandomToggle: off", Line("Toggle PlaylistRandomToggle"));
        // With random still off, PrevButton shows again.
        Assert.True(TestGame.Shown("PrevButton"));
    }

    [Fact]
    public void MenuParticlesFollowTheMusic()
    {
        ToMenu();
        SoundSource music = Music();
        ParticleSystem beat = Engine.Find("Beat0").GetComponent<ParticleSystem>();
        ParticleSystem[] bands = new ParticleSystem[5];
        string[] names = { "Lowest0", "Low0", "Mid0", "High0", "Highest0" };
        for (int i = 0; i < 5; i++)
        {
            bands[i] = Engine.Find(names[i]).GetComponent<ParticleSystem>();
        }
        // The placeholder tracks are silent: nothing emits.
        TestGame.Run(0.5f);
        // Before the clip is changed, every band's emission rate is 0 and no beat particle exists.
        Assert.All(bands, b => Assert.Equal(0, b.GetEmissionRate()));
        Assert.Equal(0, beat.particleCount);

        // A clip with sound: tones in every band, in bursts of a quarter second.
        AudioClip clip = music.audioSource.clip;
        float[] data = new float[clip.samples];
        float[] tones = { 20, 45, 90, 180, 360 };
        // Writes a test signal into the clip: five sines at 20, 45, 90, 180 and 360, each of
        // amplitude 0.15 so their sum peaks at 0.75, sounding in even quarter-second slots only;
        // at t = 0.3, (int)(1.2) = 1 is odd, so that sample stays silent.
        for (int i = 0; i < data.Length; i++)
        {
            float t = (float)i / clip.frequency;
            if ((int)(t * 4) % 2 == 0)
                foreach (float f in tones) data[i] += 0.15f * Mathf.Sin(2 * Mathf.PI * f * t);
        }
        clip.SetData(data, 0);
        BeatCounter counter = new BeatCounter();
        // Registered as an audio callback so it counts the beats the processor reports.
        music.GetComponent<AudioProcessor>().addAudioCallback(counter);
        // Rewinds the source so the new samples play from the start during the 1.5 run.
        music.audioSource.time = 0;
        TestGame.Run(1.5f);
        Assert.All(bands, b => Assert.True(b.GetEmissionRate() > 0));
        Assert.True(counter.beats > 0, "no beat");
        // The count of live beat particles must equal the number of beats counted.
        Assert.Equal(counter.beats, beat.particleCount);
    }

    /// <summary>
    /// Counts beat callbacks from the processor; the spectrum callback does nothing.
    /// </summary>
    class BeatCounter : AudioProcessor.AudioCallbacks
    {
        public int beats;
        public void onOnbeatDetected() { beats++; }
        public void onSpectrum(float[] spectrum) { }
    }
}
