using System;
using System.IO;
using VideoMix.Domain;
using Xunit;

namespace VideoMix.Domain.Tests
{
    public class TempFileTests
    {
        [Fact]
        public void Dispose_DeletesOnlyAfterSetDeleteOnDispose()
        {
            var kept = new TempFile();
            var path = kept.Path;
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VideoMixTmp"), Path.GetDirectoryName(path));
            kept.Dispose();
            Assert.True(File.Exists(path));

            var deleted = new TempFile(path);
            deleted.SetDeleteOnDispose(true);
            deleted.Dispose();
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void CopyWithExtension_CopiesToNewPathAndKeepsSource()
        {
            var source = new TempFile();
            File.WriteAllText(source.Path, "frame");
            var copy = source.CopyWithExtension("jpg");

            Assert.Equal(".jpg", Path.GetExtension(copy.Path));
            Assert.False(File.Exists(Path.ChangeExtension(copy.Path, null)));
            Assert.Equal("frame", File.ReadAllText(copy.Path));
            Assert.Equal("frame", File.ReadAllText(source.Path));
            File.Delete(source.Path);
            File.Delete(copy.Path);
        }
    }
}
