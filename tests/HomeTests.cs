using Xunit;

public class HomeTests
{
    [Fact]
    public void StartLoadsTheLandingPage()
    {
        using var app = new App();
        var output = app.Run("look");
        Assert.StartsWith("scene: Home\npage: file:///android_asset/landing.html\n", output);
        Assert.Contains("  image_Loading [off]", output);
    }
}
