using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The framework's screens, overlays, minigames and player character, each in its scene.</summary>
public class FrameworkTests
{
    static void Open(string scene, float seconds = 1f)
    {
        SceneManager.LoadScene(scene);
        Player.Run(seconds);
    }

    static string State() { return NavManager.GetInstance().GetCurrentState().Id; }
    static bool Shown(string text) { return Player.Drawn.Any(d => d.Text == text); }

    /// <summary>Writes a text asset for one test beside the game's own.</summary>
    static void Asset(string path, string text)
    {
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
    }

    #region MovieScreen
    [Fact]
    public void TheMoviePlaysItsFramesSkipsToTheNextAndEnds()
    {
        Engine.Boot();
        StorageManager.SetInt("INTRO_PLAYED", 1);
        Open("MovieScreen", 3f);
        Assert.True(Shown("One more round on the hill? "));
        Assert.NotNull(GameObject.Find("intro_1"));

        Player.Key(KeyCode.Return);
        Player.Run(0.5f);
        Assert.Null(GameObject.Find("intro_1"));
        Assert.True(Shown("And so the duel began. "));

        Player.Run(6f);
        Assert.Equal("MainScreen", SceneManager.GetActiveScene().name);

        Engine.Boot();
        Open("MovieScreen", 1f);
        ScreenItem skip = Player.Drawn.Single(d => d.Kind == "button");
        Player.Click(skip.Rect.center.x, skip.Rect.center.y);
        Player.Run(0.5f);
        Player.Click(skip.Rect.center.x, skip.Rect.center.y);
        Player.Run(0.5f);
        Assert.Equal("Tutorial", State());
        Assert.Equal(1, StorageManager.GetInt("INTRO_PLAYED"));
    }

    [Fact]
    public void TheMovieGoesBackToTheMapAndDoesNotStartOnAMalformedLine()
    {
        Engine.Boot();
        Open("MovieScreen");
        ScreenManager.GetInstance().GoBack();
        Player.Run(2f);
        Assert.Equal("MapScreen", SceneManager.GetActiveScene().name);

        Asset("movies/Malformed", "*frame 60\r\n*texture\r\nintro_1 0 0 1\r\n#texture\r\n*dialog\r\n60 NOBODY Hello\r\n#dialog\r\n#frame\r\n");
        MovieScreen.CurrentMoviePath = "Malformed";
        Open("MovieScreen", 2f);
        MovieScreen.CurrentMoviePath = "Intro";
        Assert.Contains(Player.Errors, e => e.Contains("NOBODY"));
        Assert.DoesNotContain(Player.Drawn, d => d.Kind == "label");
        Assert.Equal("MainScreen", State());
    }
    #endregion
}
