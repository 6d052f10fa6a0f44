using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using UnityEngine;
using Xunit;

public class UpdateTests
{
    /// <summary>
    /// The printed label path of the dialog button; tests append the expected caption, Update or
    /// Retry.
    /// </summary>
    private const string Button = "[Camera/update/dialog/label_button_beauty] ";

    [Fact]
    public void WithNoNewerPackageTheNewestVersionGoesOnToTheGameAndTheFirstLoginIsCounted()
    {
        using (Play play = new Play())
        {
            play.Serve();
            Play.Zip(play.served + "/1.8.0.zip", "db/a.db", "a");
            // Both runs share one server, whose loginstall call remembers device ids in memory. It
            // answers "0" for the first run and "1" for the second, so isFirstLogin is expected to
            // be true and then false.
            foreach (bool first in new[] { true, false })
            {
                play.Start();
                Assert.Equal("defenders", play.End());
                Assert.Contains("[Camera/update/label_state] This is the newest version", play.Printed);
                Assert.Equal(first, GTLogoAndUpdater.isFirstLogin);
            }
        }
    }

    [Fact]
    public void TwoPackagesAreDownloadedInVersionOrderCheckedExtractedAndRecorded()
    {
        using (Play play = new Play())
        {
            play.Serve();
            Play.Zip(play.served + "/1.8.2.zip", "db/a.db", "a2", "db/c.db", "c2");
            Play.Zip(play.served + "/1.8.1.zip", "db/a.db", "a1", "db/b.db", "b1");
            int size = (int)(new FileInfo(play.served + "/1.8.1.zip").Length + new FileInfo(play.served + "/1.8.2.zip").Length);
            play.Start();
            Assert.True(play.Until(Button + "Update"));
            Assert.Equal(string.Format("Version 1.8.2: {0:0.00}M to download", size / (1024f * 1024f)), play.Label("Camera/update/dialog/label_1"));
            play.Tap();
            Assert.Equal("defenders", play.End());

            Assert.Contains("[Camera/update/label_state] Update done", play.Printed);
            // The server prints each request, so the download order can be read from the log.
            Assert.True(play.Printed.IndexOf("GET /packages/1.8.1.zip") < play.Printed.IndexOf("GET /packages/1.8.2.zip"));
            // a.db comes from 1.8.2 over 1.8.1's copy, b.db stays from 1.8.1 and c.db comes from
            // 1.8.2, so the later package is expected to be extracted last.
            Assert.Equal(new[] { "a2", "b1", "c2" }, new[] { "a", "b", "c" }.Select(n => File.ReadAllText(play.storage + "/db/" + n + ".db")));
            Assert.Equal("1.8.2", File.ReadAllText(play.storage + "/res_version.txt"));
            // No downloaded zip is expected to be left behind in storage.
            Assert.Empty(Directory.GetFiles(play.storage, "*.zip"));

            // A second start in the same Play is expected to ask with the new version, 1.8.2.
            play.Start();
            Assert.Equal("defenders", play.End());
            Assert.Contains("GET /def/res_update.php?version=1.8.2", play.Printed);
        }
    }

    [Fact]
    public void AFullUpdateDeletesThePaksAndFetchesTheFullPackages()
    {
        using (Play play = new Play())
        {
            play.Serve();
            // full.txt makes the reply's update_full true, and full/1.8.1.zip makes the package's
            // full URL point at that copy instead of the update zip. The .pak file is expected to
            // be gone by the time the Update dialog shows, before any tap.
            File.WriteAllText(play.served + "/full.txt", string.Empty);
            Directory.CreateDirectory(play.served + "/full");
            Play.Zip(play.served + "/1.8.1.zip", "db/a.db", "update");
            Play.Zip(play.served + "/full/1.8.1.zip", "db/a.db", "full");
            File.WriteAllText(play.storage + "/UI.pak", "old");
            play.Start();
            Assert.True(play.Until(Button + "Update"));
            Assert.False(File.Exists(play.storage + "/UI.pak"));
            play.Tap();
            Assert.Equal("defenders", play.End());
            Assert.Contains("GET /packages/full/1.8.1.zip", play.Printed);
            Assert.Equal("full", File.ReadAllText(play.storage + "/db/a.db"));
        }
    }

    [Fact]
    public void AProgramUpdateShowsTheNoticeAndItsButtonOpensTheStore()
    {
        using (Play play = new Play())
        {
            play.Serve();
            File.WriteAllText(play.served + "/program.txt", "https://store.example.test/game\n");
            File.WriteAllText(play.served + "/message_11.txt", "Version 2 is out");
            play.Start();
            Assert.True(play.Until("[Camera/update/dialog/label_3] Version 2 is out"));
            Assert.Equal("Update", play.Label("Camera/update/dialog/label_button_beauty"));
            play.Tap();
            Assert.True(play.Until("Application.OpenURL: https://store.example.test/game"));
        }
    }

    [Fact]
    public void AnErrorResultShowsTheRetryDialogWhoseButtonGoesOnToTheGame()
    {
        using (Play play = new Play("1.8.0.1"))
        {
            play.Serve();
            play.Start();
            Assert.True(play.Until(Button + "Retry"));
            Assert.Contains("res version result error:bad version 1.8.0.1", play.Printed);
            play.Tap();
            Assert.Equal("defenders", play.End());
        }
    }

    [Fact]
    public void AReplyThatIsNotJsonShowsTheRetryDialogWhoseButtonAsksAgain()
    {
        using (Play play = new Play())
        {
            // The listener replies with HTML to every path and counts only res_update.php
            // requests. A second request after the tap shows that Retry asks again instead of
            // ending the scene.
            int requests = 0;
            play.Listen(context =>
            {
                if (context.Request.Url.AbsolutePath == "/def/res_update.php")
                {
                    Interlocked.Increment(ref requests);
                }
                Play.Reply(context, "<html>busy</html>");
            });
            play.Start();
            Assert.True(play.Until(Button + "Retry"));
            play.Tap();
            Assert.True(Game.RunUntil(() => requests == 2, 20));
            Assert.False(EngineLoop.ended);
        }
    }

    [Fact]
    public void APackageThatFailsToDownloadToMatchItsMd5OrToOpenShowsTheDownloadErrorDialogWhoseButtonRetries()
    {
        // gone deletes the zip after the reply is sent, so the download gets a 404. md5 swaps in a
        // different zip, so the bytes no longer match the md5 from the reply. not a zip is served
        // from the start, so size and md5 match but the file cannot be opened.
        foreach (string fault in new[] { "gone", "md5", "not a zip" })
        {
            using (Play play = new Play())
            {
                play.Serve();
                Play.Zip(play.served + "/1.8.1.zip", "db/a.db", "a");
                // The original bytes are kept so the retry below can serve the valid package
                // again.
                byte[] package = File.ReadAllBytes(play.served + "/1.8.1.zip");
                if (fault == "not a zip")
                {
                    File.WriteAllText(play.served + "/1.8.1.zip", "not a zip");
                }
                play.Start();
                Assert.True(play.Until(Button + "Update"));
                if (fault != "not a zip")
                {
                    File.Delete(play.served + "/1.8.1.zip");
                }
                if (fault == "md5")
                {
                    Play.Zip(play.served + "/1.8.1.zip", "db/a.db", "changed");
                }
                play.Tap();
                Assert.True(play.Until("[Camera/update/dialog/label_3] The download failed. Check the network and retry."));
                Assert.False(File.Exists(play.storage + "/db/a.db"));
                // A failed package is expected to leave no extracted file and the stored version
                // unchanged.
                Assert.Equal("1.8.0", File.ReadAllText(play.storage + "/res_version.txt"));
                // not a zip is not retried, because the same file would still fail to open.
                if (fault != "not a zip")
                {
                    File.WriteAllBytes(play.served + "/1.8.1.zip", package);
                    play.Tap();
                    Assert.Equal("defenders", play.End());
                    Assert.Equal("a", File.ReadAllText(play.storage + "/db/a.db"));
                    Assert.Equal("1.8.1", File.ReadAllText(play.storage + "/res_version.txt"));
                }
            }
        }
    }

    [Fact]
    public void TheResourcesOfTheReplyFillTheStatics()
    {
        using (Play play = new Play())
        {
            play.Serve();
            File.WriteAllText(play.served + "/resources.json", "{\"senepositonx\":1.5,\"senepositony\":2,\"senepositonz\":-3,\"scenerotationy\":90,\"senename\":\"HD-2\",\"logo\":0,\"role\":\"x\"}");
            play.Start();
            Assert.Equal("defenders", play.End());
            Assert.Equal(new Vector4(1.5f, 2, -3, 90), GTLogoAndUpdater.ScenePos);
            Assert.Equal("HD-2", GTLogoAndUpdater.SceneName);
            Assert.Equal(0, GTLogoAndUpdater.JudgeTypes["logo"]);
            Assert.Equal(1, GTLogoAndUpdater.JudgeTypes["role"]);
            Assert.Equal(12, GTLogoAndUpdater.JudgeTypes.Count);
            Assert.False(GTLogoAndUpdater.IsCamouflageState);

            // An empty object in a later run is expected to reset ScenePos to zero and SceneName
            // to HD-1, so values from the run before do not carry over.
            File.WriteAllText(play.served + "/resources.json", "{}");
            play.Start();
            Assert.Equal("defenders", play.End());
            Assert.Equal(Vector4.zero, GTLogoAndUpdater.ScenePos);
            Assert.Equal("HD-1", GTLogoAndUpdater.SceneName);
        }
    }

    [Fact]
    public void LeavingTheSceneStopsTheDownload()
    {
        using (Play play = new Play())
        {
            ManualResetEventSlim started = new ManualResetEventSlim();
            bool stopped = false;
            play.Listen(context =>
            {
                string path = context.Request.Url.AbsolutePath;
                if (path == "/def/res_update.php")
                {
                    // One package of 100,000,000 bytes at /p.zip; its md5 is never checked,
                    // because the download is cut short.
                    string package = "{\"version\":\"1.8.1\",\"size_update\":100000000,\"md5_update\":\"0\",\"url_update\":\"http://localhost:" + play.port + "/p.zip\"}";
                    Play.Reply(context, "{\"result\":0,\"judge\":0,\"update\":true,\"update_program\":false,\"update_packages\":{\"1.8.1\":" + package + "}}");
                    return;
                }
                if (path != "/p.zip")
                {
                    Play.Reply(context, "0");
                    return;
                }
                // 10,000 writes of 10,000 bytes fill the 100,000,000 announced, with a 2 ms sleep
                // after each, so the transfer takes at least 20 seconds. started is set after the
                // first write.
                context.Response.ContentLength64 = 100000000;
                try
                {
                    for (int i = 0; i < 10000; ++i)
                    {
                        context.Response.OutputStream.Write(new byte[10000], 0, 10000);
                        started.Set();
                        Thread.Sleep(2);
                    }
                }
                catch (Exception)
                {
                    stopped = true;
                }
            });
            play.Start();
            Assert.True(play.Until(Button + "Update"));
            play.Tap();
            Assert.True(Game.RunUntil(() => started.IsSet, 20));
            // Loading another level is expected to drop the connection, which makes the next write
            // throw and sets stopped, without printing OnFileDownloadError.
            Application.LoadLevel("other");
            Assert.True(SpinWait.SpinUntil(() => stopped, 10000));
            Assert.DoesNotContain("OnFileDownloadError", play.Printed);
        }
    }
}
