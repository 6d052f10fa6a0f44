/*
 * Drives the first scene through launch cases that need no update packages: no server, no storage,
 * a licence key that waits for the expansion file, the progress bar for each nation, camera
 * scaling for each screen shape, and the version and background-address helpers. Each case uses
 * its own Play and checks printed label lines, scene objects or statics. The Play constructor does
 * not reset VRMode or the screen size, so the test that sets them puts them back itself.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class LaunchTests
{
    [Fact]
    public void LaunchWithoutServerShowsRetryDialogAndItsButtonGoesOnToTheGame()
    {
        using (Play play = new Play())
        {
            // Play picked a free port and nothing serves it here, so the version request fails and
            // the Retry dialog is expected.
            play.Start();
            Assert.True(play.Until("[Camera/update/dialog/label_button_beauty] Retry"));
            Assert.Contains("[Camera/update/label_state] Checking the version...", play.Printed);
            Assert.Equal("Could not reach the update server. Check the network and retry.", play.Label("Camera/update/dialog/label_3"));

            GameObject button = play.scene.transform.Find("Camera/update/dialog/button").gameObject;
            // OnPress is sent straight to the button to check that it swaps to the pressed texture
            // and back again.
            button.SendMessage("OnPress", true);
            Assert.Equal("ui/update/button_press", button.GetComponent<UITexture>().mainTexture.name);
            button.SendMessage("OnPress", false);
            Assert.Equal("ui/update/button", button.GetComponent<UITexture>().mainTexture.name);

            // Tapping Retry with no server is still expected to go on to the game, showing the
            // newest-version label.
            play.Tap();
            Assert.Equal("defenders", play.End());
            Assert.Contains("[Camera/update/label_state] This is the newest version", play.Printed);
        }
    }

    [Fact]
    public void WithoutStorageANativeDialogShowsAndItsButtonQuits()
    {
        using (Play play = new Play())
        {
            // withStorage false hands the scene an empty storage path, which is expected to bring
            // up the native dialog instead of the update screen.
            play.Start(null, false);
            Assert.True(Game.RunUntil(() => UnityPlayerActivity.dialogListener != null, 20));
            Assert.Contains("检测不到SD卡", play.Printed);
            play.Tap();
            // The native dialog's button is expected to quit the engine with no level loaded.
            Assert.True(EngineLoop.ended);
            Assert.Null(Application.loadedLevelName);
            Assert.Contains("Application.Quit", play.Printed);
        }
    }

    [Fact]
    public void WithALicenceKeyTheMainExpansionFileIsAwaited()
    {
        using (Play play = new Play())
        {
            // This is set after the Play constructor, which clears lvlKey. With a key set, the
            // version check is expected to wait: nothing for two seconds, then the check once
            // main.<versionCode>.<packageName>.obb exists under Android/obb in storage.
            UnityPlayerActivity.lvlKey = "licence-key";
            play.Start();
            Assert.False(play.Until("Checking the version", 2));
            string obb = play.storage + "/Android/obb/" + UnityPlayerActivity.packageName;
            Directory.CreateDirectory(obb);
            File.WriteAllText(obb + "/main." + UnityPlayerActivity.versionCode + "." + UnityPlayerActivity.packageName + ".obb", "obb");
            Assert.True(play.Until("Checking the version"));
        }
    }

    [Fact]
    public void MalaysiaAndAfricaChooseTheProgressBarOfTheSelectedLanguage()
    {
        foreach (Language.Nation nation in new[] { Language.Nation.Malaysia, Language.Nation.Africa })
        {
            using (Play play = new Play())
            {
                // This is set after the constructor, which resets the nation to China and deletes
                // LanguageSelect. Malaysia with LanguageSelect 0 expects
                // malaysia_chinese_progress, Africa with no selection expects
                // malaysia_english_progress, and the plain progress bar stays hidden in both
                // cases.
                Language.nation = nation;
                if (nation == Language.Nation.Malaysia)
                {
                    PlayerPrefs.SetInt("LanguageSelect", 0);
                }
                play.Start();
                Assert.True(play.Until("Checking the version"));
                Transform progress = play.scene.transform.Find("Camera/update/progress");
                Assert.Equal(nation == Language.Nation.Malaysia, progress.Find("malaysia_chinese_progress").gameObject.activeInHierarchy);
                Assert.Equal(nation == Language.Nation.Africa, progress.Find("malaysia_english_progress").gameObject.activeInHierarchy);
                Assert.False(progress.Find("progress").gameObject.activeInHierarchy);
            }
        }
    }

    [Fact]
    public void TheUICameraIsScaledForNormalWideAndIPhoneXScreens()
    {
        int[][] screens = { new[] { 1280, 720 }, new[] { 2560, 1280 }, new[] { 2436, 1125 } };
        // Expected orthographic sizes, read after one frame and compared to four decimal places:
        // 1280x720 gives 0.8875 × 2 = 1.775, 2560x1280 gives 0.5916 × 1080 / 1280 ≈ 0.49916, and
        // 2436x1125 gives 0.5916.
        float[] scales = { 0.8875f * 2, 0.5916f * 1080 / 1280, 0.5916f };
        // VRMode 1 holds for every screen in the loop; it goes back to 0, with the screen back at
        // 1280x720, after the loop.
        PlayerPrefs.SetInt("VRMode", 1);
        for (int i = 0; i < screens.Length; ++i)
        {
            using (Play play = new Play())
            {
                Screen.width = screens[i][0];
                Screen.height = screens[i][1];
                play.Start();
                EngineLoop.Frame();
                Assert.Equal(scales[i], play.scene.transform.GetComponentInChildren<Camera>().orthographicSize, 4);
            }
        }
        PlayerPrefs.SetInt("VRMode", 0);
        Screen.width = 1280;
        Screen.height = 720;
    }

    [Fact]
    public void VersionsAndTheBackgroundServerAddress()
    {
        using (Play play = new Play("1.8.1"))
        {
            play.Start();
            EngineLoop.Frame();
            // The expected numbers put major, minor and patch in groups of three digits: 2.3.4
            // gives 2,003,004, the stored 1.8.1 gives 1,008,001 and the program's 1.8.0 gives
            // 1,008,000.
            Assert.Equal(2003004, GTLogoAndUpdater.ConvertVersion("2.3.4"));
            Assert.Equal("1.8.1", GTLogoAndUpdater.GetResVersionString());
            Assert.Equal(1008001, GTLogoAndUpdater.GetResVersion());
            Assert.Equal(1008000, GTLogoAndUpdater.GetProgramVersion());

            FieldInfo cached = typeof(GTLogoAndUpdater).GetField("s_GameBackGroundIp", BindingFlags.Static | BindingFlags.NonPublic);
            // Emptying the private cache s_GameBackGroundIp is expected to make the next read of
            // m_back_ground_ip look the address up again. With no zeroip.txt in storage the result
            // should be Hosts.backGroundServer; with the file present it should be the file's
            // first line.
            cached.SetValue(null, string.Empty);
            Assert.Equal(Hosts.backGroundServer, GTLogoAndUpdater.m_back_ground_ip);
            cached.SetValue(null, string.Empty);
            File.WriteAllLines(play.storage + "/zeroip.txt", new[] { "files.example.test", "second line" });
            Assert.Equal("files.example.test", GTLogoAndUpdater.m_back_ground_ip);
        }
    }
}
