using System.IO;
using UnityEngine;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void GameSettingsWriteSettingsIniAndReadItBack()
    {
        GameHost.StartScreen();
        string file = Path.Combine(GameHost.DataFolder, "Settings.ini");
        Assert.True(File.Exists(file));

        GameSettings.Instance.MusicVolume = 0.25f;
        GameSettings.Instance.TwitchViewerNames = true;
        GameSettings.Instance.SaveSettings();
        GameSettings.Instance.MusicVolume = 1f;
        GameSettings.Instance.TwitchViewerNames = false;
        GameSettings.Instance.LoadSettings();

        Assert.Equal(0.25f, GameSettings.Instance.MusicVolume);
        Assert.True(GameSettings.Instance.TwitchViewerNames);
        Assert.False(Game.Data.FirstTimePlaying);
    }
}
