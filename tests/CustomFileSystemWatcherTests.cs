/*
 * Checks that the watcher reports a file created in a fresh temporary folder by its name, and that
 * it can still be disposed after that folder has been deleted.
 */
using System;
using System.IO;
using System.Threading;
using LibUsbDotNet;
using Xunit;

namespace Tests
{
    public class CustomFileSystemWatcherTests
    {
        [Fact]
        public void ReportsACreatedFileAndDisposesWithoutThrowing()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            CustomFileSystemWatcher watcher = new CustomFileSystemWatcher(folder);
            string created = null;
            ManualResetEventSlim seen = new ManualResetEventSlim();
            watcher.Created += (sender, e) => { created = e.Name; seen.Set(); };
            watcher.EnableRaisingEvents = true;

            File.WriteAllText(Path.Combine(folder, "new.txt"), "");

            // The event is awaited through the signal for up to ten seconds, not assumed to have
            // fired once WriteAllText returns.
            Assert.True(seen.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal("new.txt", created);
            Directory.Delete(folder, true);
            watcher.Dispose();
        }
    }
}
