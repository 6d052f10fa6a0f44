/*
 * Tests the first-run copy of APK resources into storage. Apk packs a temporary APK from the
 * localization bundle plus the given name and text pairs, each test starts a Play run on it, and
 * the test then inspects the storage folder. One test starts with no res_version.txt and a served
 * folder. The other starts from an older stored version with no server, so the Retry dialog marks
 * that extraction is over.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public class ExtractionTests
{
    // an APK with the texts' bundle and the given entries and texts
    private static string Apk(params string[] namesAndTexts)
    {
        // Every APK made here gets this bundle as its first entry, its text read from Play.Assets,
        // ahead of the pairs passed in.
        string bundle = "InterAssetBundles/Android/3d8d32f52957c85c3365ec4da9c587df/Localization.txt";
        string apk = Path.Combine(Path.GetTempPath(), "gt_" + Guid.NewGuid().ToString("N") + ".apk");
        // Play.Zip reads the array as name, text, name, text, so namesAndTexts needs an even
        // length.
        Play.Zip(apk, new[] { "assets/" + bundle, File.ReadAllText(Path.Combine(Play.Assets, bundle)) }.Concat(namesAndTexts).ToArray());
        return apk;
    }

    [Fact]
    public void TheFirstRunExtractsTheApkResourcesIntoTheStorageFolderThenAsksForTheVersion()
    {
        using (Play play = new Play(null))
        {
            play.Serve();
            string escaped = Path.GetFileName(play.storage) + "_escaped.txt";
            // Only the db and ui entries are expected in storage. lib.so, packVersion and the
            // entry climbing out with ../ must not be written; the last would otherwise land in
            // the temp folder as the storage folder's name plus _escaped.txt, which is where the
            // assertion below looks.
            play.Start(Apk("assets/db/a.db", "db", "assets/ui/x/b.txt", "ui", "assets/bin/lib.so", "bin", "assets/packVersion", "1", "assets/../" + escaped, "out"));
            Assert.Equal("defenders", play.End());

            Assert.Equal("db", File.ReadAllText(play.storage + "/db/a.db"));
            Assert.Equal("ui", File.ReadAllText(play.storage + "/ui/x/b.txt"));
            Assert.Equal(new[] { "db", "ui" }, Directory.GetDirectories(play.storage).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "res_version.txt" }, Directory.GetFiles(play.storage).Select(Path.GetFileName));
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), escaped)));
            // No version file existed, so the stored version is expected to be the program's own
            // 1.8.0, the same version the update request then carries.
            Assert.Equal("1.8.0", File.ReadAllText(play.storage + "/res_version.txt"));
            Assert.Contains("[Camera/update/progress/label_ver_progress] 100%", play.Printed);
            Assert.Contains("GET /def/res_update.php?version=1.8.0", play.Printed);
        }
    }

    [Fact]
    public void AnOlderResourceVersionThanTheProgramsExtractsAgain()
    {
        using (Play play = new Play("1.7.9"))
        {
            Directory.CreateDirectory(play.storage + "/db");
            File.WriteAllText(play.storage + "/db/a.db", "old");
            // stale.db is not in the new APK, and the test expects it gone, so the db folder is
            // expected to be replaced, not merged.
            File.WriteAllText(play.storage + "/db/stale.db", "old");
            play.Start(Apk("assets/db/a.db", "new"));
            Assert.True(play.Until("[Camera/update/dialog/label_button_beauty] Retry"));
            Assert.Equal(new[] { "a.db" }, Directory.GetFiles(play.storage + "/db").Select(Path.GetFileName));
            Assert.Equal("new", File.ReadAllText(play.storage + "/db/a.db"));
            Assert.Equal("1.8.0", File.ReadAllText(play.storage + "/res_version.txt"));
        }
    }
}
