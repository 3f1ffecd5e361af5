using System;
using System.IO;
using Moq;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Native;

namespace Ralmetra.Tests.Parts.Engine
{
    /// <summary>
    /// The reader engine keeps its databases process-wide; all engine tests share one platform
    /// whose database and file directories are one temporary folder (documents in its docs folder).
    /// </summary>
    internal static class EngineHost
    {
        private static readonly object sync = new object();
        private static string dir;

        public static string Start()
        {
            lock (sync)
            {
                if (dir != null) return dir;
                dir = Path.Combine(Path.GetTempPath(), "engine-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                var native = new Mock<INativeWrapper>();
                native.SetupGet(n => n.DatabaseDirectory).Returns(dir);
                native.SetupGet(n => n.FilesDirectory).Returns(dir);
                native.Setup(n => n.getDeviceCode()).Returns(() => new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
                var platform = new Mock<IPlatform>();
                platform.SetupGet(p => p.NativeLib).Returns(native.Object);
                Platform.Instance = platform.Object;
                Config.Instance.DocumentFolder = Directory.CreateDirectory(Path.Combine(dir, "docs")).FullName;
                return dir;
            }
        }
    }
}
