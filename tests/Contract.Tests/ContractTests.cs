/*
 * Checks two contract behaviours by their results: GameAccess turns its Announcements JSON text
 * into the LOBAnnouncements list, and CanLog accepts only levels at or above its own, where Off
 * neither logs nor is logged.
 */
using Daltetec.Common.Logging;
using Daltetec.Contract.Models;
using Newtonsoft.Json;
using Xunit;

public class ContractTests
{
    [Fact]
    public void AnnouncementsFillLOBAnnouncements()
    {
        // Announcements is a JSON string that itself holds a JSON array, so the inner quotes are
        // escaped twice.
        var access = JsonConvert.DeserializeObject<GameAccess>("{\"Announcements\":\"[{\\\"Content\\\":\\\"http://127.0.0.1/a.png\\\"}]\"}");
        Assert.Equal("http://127.0.0.1/a.png", Assert.Single(access.LOBAnnouncements).Content);

        // Even blank Announcements text yields exactly one entry.
        access.Announcements = " ";
        Assert.Single(access.LOBAnnouncements);
    }

    [Fact]
    public void CanLogAtOrAboveLevel()
    {
        Assert.True(LogLevel.Info.CanLog(LogLevel.Warn));
        Assert.True(LogLevel.Info.CanLog(LogLevel.Info));
        Assert.False(LogLevel.Info.CanLog(LogLevel.Debug));
        Assert.False(LogLevel.Off.CanLog(LogLevel.Fatal));
        Assert.False(LogLevel.Trace.CanLog(LogLevel.Off));
    }
}
