using System.IO;
using System.Linq;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstStartShowsBackdropAndSplashAndWritesDefaultSettings()
    {
        GameHarness first = new GameHarness();
        Assert.True(first.RunUntil(() => first.Screens.Length >= 2, 120));

        Assert.IsType<BackdropScreen>(first.Screens[0]);
        Assert.IsType<SplashScreen2>(first.Screens[1]);
        string file = Directory.GetFiles(first.SaveDirectory, "settings.cfg", SearchOption.AllDirectories).Single();
        // Line index 9 of settings.cfg holds the resolution as "width,height"; a fresh save
        // directory gets 1280,720.
        Assert.Equal("1280,720", File.ReadAllLines(file)[9]);

        // A second start reads the file back instead of writing the defaults again.
        string[] lines = File.ReadAllLines(file);
        lines[9] = "1024,576";
        File.WriteAllLines(file, lines);
        // Reusing the first save directory is what lets the second start find the edited file.
        GameHarness second = new GameHarness(first.SaveDirectory);
        Assert.True(second.RunUntil(() => second.Screens.Length >= 2, 120));
        Assert.Equal(1024, SettingsStorage.Settings.Resolution.X);
    }
}
