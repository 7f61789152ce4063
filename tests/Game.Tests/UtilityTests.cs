/*
 * Tests the shared utilities through their public calls: image filters, stored values, the object
 * container, the extension methods, the skin, sprites, sounds and downloads. Each test calls
 * Engine.Boot first, and a second Boot with sameData set acts as a restart that keeps the stored
 * values, so anything read after it must have been written to storage. The download test runs a
 * local server over a temporary folder and later reads the stored copies after that server is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The utilities: images, the serializer and storage, the container, the extensions, skin, sprites, sounds, downloads.</summary>
public class UtilityTests
{
  [Fact]
  public void ImagesTurnGrayPosterizeAndResize()
  {
    // The loop fills the 4x4 texture row by row, with x = i % 4 and y = i / 4. Rows y = 0 and 1 (i
    // below 8) get (1, 0.5, 0.2), and rows y = 2 and 3 get (0, 0, 0.2), so every assertion below
    // can be traced to one of these two colors.
    Texture2D source = new Texture2D(4, 4);
    for (int i = 0; i < 16; i++)
      source.SetPixel(i % 4, i / 4, new Color(i < 8 ? 1f : 0f, i < 8 ? 0.5f : 0f, 0.2f));

    Assert.Equal(new Color(0.5f, 0.5f, 0.5f), ImageProcessor.GrayScale(source).GetPixel(0, 0));
    Texture2D poster = ImageProcessor.Posterize(source, 2, true, 2);
    Assert.Equal(2, poster.width);
    Assert.Equal(0.65f, poster.GetPixel(0, 0).g, 3);
    // With Average at 2x2, output pixel (1, 0) covers source x 2..3 and y 0..1. All four of those
    // pixels are (1, 0.5, 0.2), so the average is that same color.
    Texture2D half = ImageProcessor.ResizeTexture(source, ImageProcessor.ImageFilterMode.Average, 2, 2);
    Assert.Equal(new Color(1f, 0.5f, 0.2f), half.GetPixel(1, 0));
    // Nearest pixel (0, 1) maps into source rows 2..3, which hold only the bottom color. The
    // Biliner case at (1, 1) samples that same region.
    Assert.Equal(new Color(0f, 0f, 0.2f), ImageProcessor.ResizeTexture(source, ImageProcessor.ImageFilterMode.Nearest, 2, 2).GetPixel(0, 1));
    Assert.Equal(new Color(0f, 0f, 0.2f), ImageProcessor.ResizeTexture(source, ImageProcessor.ImageFilterMode.Biliner, 2, 2).GetPixel(1, 1));
    // Larger than the source: the last row and column stay on the source's edge.
    Assert.Equal(new Color(0f, 0f, 0.2f), ImageProcessor.ResizeTexture(source, ImageProcessor.ImageFilterMode.Biliner, 8, 8).GetPixel(7, 7));
    Assert.Equal(new Color(0f, 0f, 0.2f), ImageProcessor.ResizeTexture(source, ImageProcessor.ImageFilterMode.Nearest, 8, 8).GetPixel(7, 7));
  }

  [Fact]
  public void StoredValuesAndSerializedObjectsSurviveARestart()
  {
    // Storage starts empty here. The restart below keeps it, so the reads that follow show what
    // survives a restart.
    Engine.Boot(0.5f);
    PlayerPrefsSerializer.SetObject("SCORES", new List<int> { 3, 5 });
    // An empty string is accepted as a key and is stored and read back like any other key.
    PlayerPrefsSerializer.SetObject("", new[] { "empty", "key" });
    StorageManager.SetFloat("VOLUME", 0.25f);
    StorageManager.SetString("NAME", "Ann");

    Engine.Boot(0.5f, sameData: true);

    Assert.Equal(new List<int> { 3, 5 }, PlayerPrefsSerializer.GetObject<List<int>>("SCORES"));
    Assert.Equal(new[] { "empty", "key" }, PlayerPrefsSerializer.GetObject<string[]>(""));
    // A key that was never set gives null, not an exception.
    Assert.Null(PlayerPrefsSerializer.GetObject<string[]>("MISSING"));
    Assert.Equal(0.25f, StorageManager.GetFloat("VOLUME"));
    StorageManager.DeleteKey("NAME");
    Assert.False(StorageManager.HasKey("NAME"));
  }

  [Fact]
  public void TheContainerFindsObjectsByTypeAndName()
  {
    Engine.Boot(0.1f);
    // The object is inactive while Container is assigned and is only then activated. The list
    // mixes a null entry and a GameObject in with the textures.
    GameObject go = new GameObject("Container");
    go.SetActive(false);
    ObjectContainer container = go.AddComponent<ObjectContainer>();
    container.Container = new UnityEngine.Object[] { new Texture2D(1, 1) { name = "a" }, null, new GameObject("b"), new Texture2D(2, 2) { name = "c" } };
    go.SetActive(true);

    // With no name given, the first Texture2D in the list, "a", is returned.
    Assert.Equal("a", container.Get<Texture2D>().name);
    Assert.Equal(2, container.Get<Texture2D>("c").width);
    Assert.Equal("b", container.Get("b").name);
    Assert.Null(container.Get<Font>());
    // "b" exists but is a GameObject, so a typed lookup needs both the type and the name to match.
    Assert.Null(container.Get<Texture2D>("b"));
  }

  [Fact]
  public void ExtensionsMoveParseClampAndLocalize()
  {
    Engine.Boot(1f);

    // Push(2) grows the rect by 2 in total on each axis, centred. x and y drop by 1 and width and
    // height rise by 2.
    Assert.Equal(new Rect(9, 19, 32, 42), new Rect(10, 20, 30, 40).Push(2));
    Assert.Equal(new Rect(11, 18, 30, 40), new Rect(10, 20, 30, 40).Move(new Vector2(1, -2)));
    // FromString trims spaces and takes either ';' or ',' as the separator.
    Assert.Equal(new Vector2(3, 4), Vector2Extension.FromString(" 3;4 "));
    Assert.Equal(new Vector2(1.5f, -2.25f), Vector2Extension.FromString("1.5,-2.25"));
    Assert.Equal(new Vector3(1, 0, 5), new Vector3(2, -1, 9).Clamp(Vector3.zero, new Vector3(1, 1, 5)));
    // ScalarProduct multiplies component by component: 2*1, 1*-3, 4*2.
    Assert.Equal(new Vector3(2, -3, 8), new Vector3(2, 1, 4).ScalarProduct(new Vector3(1, -3, 2)));
    Assert.True(new Vector3(1, 1, 1).IsAlmost(new Vector3(1.005f, 1, 1)));
    // Angles wrap into the range -180..180: 370 becomes 10, -190 becomes 170 and 200 becomes -160.
    Assert.Equal(new Vector3(10, 170, -160), new Vector3(370, -190, 200).NormalizeRotation());
    Assert.Equal(64f, new Texture2D(64, 32).ToSprite().rect.width);
    Assert.Null(((Texture2D)null).ToSprite());

    Assert.Equal("Quit", "TXT_TITLE_QUIT".L());
    // A string marked with NL() comes back from L() unchanged rather than being treated as a key.
    Assert.Equal("as is", "as is".NL().L());
    Assert.Equal("a\nb", "a|b".Convert());
    Assert.Equal("a b", "a\nb".NoReturns());
    Assert.True("golf duel".ContainsAll(new[] { "golf", "duel" }));
    // ToVector2 gives a Vector3 whose z is 0.
    Assert.Equal(new Vector3(1, 2, 0), "1,2".ToVector2());
    Assert.Equal(new Vector3(1, 2, 3), "1,2,3".ToVector3());
  }

  [Fact]
  public void TheSkinGivesVarsColorsAndTexturesAndNullForAMissingTexture()
  {
    Engine.Boot(1f);
    // These two checks read the default skin, before any skin is loaded.
    Assert.Equal("100", SkinManager.GetVar("STARTING_COINS"));
    Assert.Equal(SkinManager.PlatformType.Mobile, SkinManager.Platform);

    ToolTests.LoadSkin("<var ID=\"Platform\">pc</var><var ID=\"Features\">PUSHNOTIFICATIONS</var>", "icon0", "icon1");

    Assert.Equal(SkinManager.PlatformType.PC, SkinManager.Platform);
    Assert.True(SkinManager.HasFeature("PUSHNOTIFICATIONS"));
    // After LoadSkin, a var that only the default skin had is no longer found, so loading replaces
    // the vars rather than merging them.
    Assert.Null(SkinManager.GetVar("STARTING_COINS"));
    Assert.Equal(new Color(0f, 3 / 255f, 41 / 255f), SkinManager.GetColor("BK", 0));
    Assert.False(SkinManager.HasColor("BK", 1));
    Assert.Equal(300, SkinManager.GetTexture("icon1").width);
    // GetAllSprites matches by prefix, so "icon" finds both icon0 and icon1.
    Assert.Equal(2, SkinManager.GetAllSprites("icon").Count);
    Assert.False(SkinManager.HasTexture("splash"));
    Assert.Null(SkinManager.GetTexture("splash"));
  }

  [Fact]
  public void SpritesLoadFromResourcesAndCallBack()
  {
    Engine.Boot(1f);
    int loaded = 0;

    SpriteManager.GetInstance().LoadSprite("hats/locked.png", () => loaded++);
    SpriteManager.GetInstance().LoadSprite("hats/missing", () => loaded++);

    // Only the existing sprite calls back, and the count is checked with no frames run, so that
    // callback happens during LoadSprite itself. The ".png" suffix is dropped from the sprite's
    // name.
    Assert.Equal(1, loaded);
    Assert.Equal("hats/locked", SpriteManager.GetInstance().GetSprite("hats/locked.png").name);
    Assert.False(SpriteManager.GetInstance().IsSpriteLoaded("hats/missing"));
  }

  [Fact]
  public void SoundsAndMusicPlayAndKeepTheMuteFlagsThroughFocusAndRestart()
  {
    Engine.Boot(5f);
    SoundManager sound = SoundManager.GetInstance();
    Assert.True(sound.IsMusicPlaying());
    Assert.NotNull(sound.PlaySound("snd_buttonclick"));

    sound.SetMusicMuted(true);
    sound.SetSoundsMuted(true);
    // Losing and regaining focus must not reset either mute flag.
    sound.SendMessage("OnApplicationFocus", false);
    sound.SendMessage("OnApplicationFocus", true);

    Assert.True(sound.IsMusicMuted());
    // While sounds are muted, PlaySound returns null instead of a source.
    Assert.Null(sound.PlaySound("snd_buttonclick"));
    Engine.Boot(1f, sameData: true);
    Assert.True(SoundManager.GetInstance().IsMusicMuted());
    // The sounds flag is stored as the int 1 under SOUNDS_MUTED_TAG.
    Assert.Equal(1, StorageManager.GetInt(SoundManager.SOUNDS_MUTED_TAG));
  }

  [Fact]
  public void TheMuteKeepsMusicSilentThroughUnmutingMusicAndARestartAndStartsNoCyclicSound()
  {
    Engine.Boot(5f);
    SoundManager sound = SoundManager.GetInstance();
    // SetMute overrides the music flag, so unmuting music alone leaves the volume at 0.
    sound.SetMute(true);
    sound.SetMusicMuted(true);
    sound.SetMusicMuted(false);
    Assert.Equal(0f, sound.GetComponent<AudioSource>().volume);

    // Cyclic playback is started while muted and run for half a unit. The check is that no error
    // mentioning SoundManager gets logged.
    sound.PlayCyclic("snd_buttonclick", "snd_buttonclick", "snd_buttonclick");
    Player.Run(0.5f);
    sound.StopCyclic("snd_buttonclick");
    Assert.DoesNotContain(Player.Errors, e => e.Contains("SoundManager"));

    Engine.Boot(5f, sameData: true);
    // After the restart the music is reported as playing but stays at volume 0, so the global mute
    // was stored too.
    Assert.True(SoundManager.GetInstance().IsMusicPlaying());
    Assert.Equal(0f, SoundManager.GetInstance().GetComponent<AudioSource>().volume);
  }

  [Fact]
  public void DownloadsComeFromTheServerAndStoredCopiesServeOffline()
  {
    // A fresh temporary folder is created and copied into for each run, and the server shares this
    // folder.
    string files = Path.Combine(Path.GetTempPath(), "game-files-" + Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(files);
    foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "GameFS")))
      File.Copy(file, Path.Combine(files, Path.GetFileName(file)));
    // The skin archive and a 30x20 PNG are added so that the zip and texture calls have files to
    // fetch.
    File.Copy(Path.Combine(UnityEngine.Resources.Root, "Skins", "skin.bytes"), Path.Combine(files, "skin.zip"));
    File.WriteAllBytes(Path.Combine(files, "badge.png"), new Texture2D(30, 20).EncodeToPNG());
    var got = new Dictionary<string, object>();
    var textures = new Dictionary<string, Texture2D>();
    ConnectionManager connection;
    string http;

    using (var server = new Engine.Server(files))
    {
      Engine.Boot(0.5f, server.Address);
      connection = ConnectionManager.GetInstance();
      http = "http://127.0.0.1:" + (int.Parse(server.Address.Split(':')[1]) + 1);
      connection.GetFile(http + "/bgsettings.txt", www => got["file"] = www.text);
      connection.GetFile(http + "/missing.txt", www => got["missing"] = www);
      connection.GetTexturesFromZip(http + "/skin.zip", textures, () => got["zip"] = textures.Count);
      connection.GetTextureWithStorage(http, "art/", "badge", ".png", file => got["texture"] = file);
      connection.GetTextWithStorage(http, "text/", "bgsettings", ".txt", file => got["text"] = file);
      connection.PostForm(http + "/upload", new byte[] { 1, 2 }, "file", "a.bin", "application/octet-stream", www => got["post"] = www);
      // Each of the six calls writes one entry, so the count reaches 6 only after every callback
      // has run.
      Assert.True(Engine.RunUntil(() => got.Count == 6));
    }

    Assert.Contains("COINS_AI_WIN=10", (string)got["file"]);
    // A missing file and the upload both report null to their callbacks.
    Assert.Null(got["missing"]);
    Assert.Equal(3, got["zip"]);
    Assert.True(textures.ContainsKey("splash.png"));
    Assert.Equal(30, ((Texture2D)got["texture"]).width);
    Assert.Equal(got["file"], got["text"]);
    Assert.Null(got["post"]);

    got.Clear();
    // The server has been disposed by now, so these two reads can only come from the copies stored
    // by the first pass. The height of 20 shows that it is the same badge.
    connection.GetTextWithStorage(http, "text/", "bgsettings", ".txt", file => got["text"] = file);
    connection.GetTextureWithStorage(http, "art/", "badge", ".png", file => got["texture"] = file);
    Assert.True(Engine.RunUntil(() => got.Count == 2));
    Assert.Contains("COINS_AI_WIN=10", (string)got["text"]);
    Assert.Equal(20, ((Texture2D)got["texture"]).height);
  }
}
