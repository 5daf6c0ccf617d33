using System;
using System.IO;
using VideoMix.Domain;
using Xunit;

namespace VideoMix.Domain.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void Messages_ReachTheLogThatNLogConfigNames()
        {
            var mark = Guid.NewGuid();
            Logger.Info("info {0}", mark);
            Logger.Debug("debug {0}", mark);
            Logger.Error(new InvalidOperationException("boom"), "error {0}", mark);

            var log = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "video-mix.log"));
            Assert.Contains($"|INFO|VideoMixLogger|info {mark}", log);
            Assert.Contains($"|DEBUG|VideoMixLogger|debug {mark}", log);
            Assert.Contains($"|ERROR|VideoMixLogger|error {mark}", log);
            Assert.Contains("boom", log);
        }
    }
}
