using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    [Collection("engine")]
    public class SaveSyncJobsTests
    {
        readonly ITestOutputHelper output;
        public SaveSyncJobsTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void Explore()
        {
            using (Play p = Play.NewGame("J7B EXPLORE"))
            {
                string cache = Path.Combine(p.DataDir, "cache");
                string[] gone = { "flagssmall-gfx", "teamjerseys-gfx", "careersteps-gfx", "weekly-event-jerseys-lv-gfx" };
                foreach (string f in gone) File.Delete(Path.Combine(cache, f));
                output.WriteLine(p.Do("call FENVALINScreenManager.ToTeam 1"));
                System.Threading.Thread.Sleep(500);
                p.StopServer();
                for (int i = 0; i < 10; i++)
                {
                    p.Host.Frame();
                    System.Threading.Thread.Sleep(15);
                    output.WriteLine(i + " " + Play.IsActive("DownloadAssetsModal") + " " + string.Join(",", gone.Where(f => File.Exists(Path.Combine(cache, f)))));
                }
                p.StartServer();
                output.WriteLine(p.Do("tap DownloadAssetsModal/confirmButton"));
                output.WriteLine(p.Do("tap DownloadAllAssetsButton"));
                for (int i = 0; i < 10; i++)
                {
                    p.Host.Frame();
                    System.Threading.Thread.Sleep(15);
                    output.WriteLine(i + " " + Play.IsActive("DownloadAssetsModal") + " " + string.Join(",", gone.Where(f => File.Exists(Path.Combine(cache, f)))));
                }
                output.WriteLine(p.Screen());
            }
        }
    }
}
