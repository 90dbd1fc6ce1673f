/*
 * Tests the static kioskSettings store, each test starting from the empty working directory and
 * freshly loaded settings set up by testKiosk. Most tests change values, call loadkioskSettings to
 * read them back from disk, then assert that the values, their order and their uids survived. The
 * areas covered are plain settings, favourites, exit tags, scheduled tasks, blink sticks, the two
 * reader dictionaries and the debug log switch.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace PelvoRa.Tests
{
    public class settingsTests : testKiosk
    {
        [Fact]
        public void settingsAreSavedAndReloaded()
        {
            // With nothing stored yet, getSetting falls back to the supplied default.
            Assert.Equal("6", kioskSettings.getSetting("phpThreads", "6"));
            kioskSettings.setSetting("phpThreads", "2");
            // The second set replaces the first rather than adding a duplicate, so after the save
            // and reload only "3" comes back.
            kioskSettings.setSetting("phpThreads", "3");
            kioskSettings.saveSettings();
            kioskSettings.loadkioskSettings();
            Assert.Equal("3", kioskSettings.getSetting("phpThreads", "6"));
            // The file lands in dir because the base constructor made dir the current directory.
            Assert.True(File.Exists(Path.Combine(dir, "kioskSettings.xml")));
        }

        [Fact]
        public void favouritesAreAddedUpdatedMovedUpAndDeleted()
        {
            // An empty uid marks a new favourite, and saveFavourite gives it a uid that the later
            // move and delete calls rely on.
            kioskSettings.saveFavourite(new favourite { uid = "", label = "Home", url = "http://localhost:8000/" });
            kioskSettings.saveFavourite(new favourite { uid = "", label = "A label longer than twenty", url = "http://b/" });
            List<favourite> favs = kioskSettings.listFavourites();
            // The listing pads the label to 20 characters and then adds " - " and the URL, so
            // "Home" is followed by 16 padding spaces and one separator space; the 26-character
            // label on the next line is kept whole.
            Assert.Equal("Home                 - http://localhost:8000/", favs[0].listing);
            Assert.Equal("A label longer than twenty - http://b/", favs[1].listing);

            favs[1].label = "Second";
            // Saving with an existing uid updates that entry in place.
            kioskSettings.saveFavourite(favs[1]);
            // Moving "Second" up puts it ahead of "Home", and the reload shows the new order was
            // saved.
            kioskSettings.moveFavourite(favs[1].uid);
            kioskSettings.loadkioskSettings();
            Assert.Equal(new[] { "Second", "Home" }, kioskSettings.listFavourites().Select(f => f.label));

            kioskSettings.deleteFavourite(favs[1].uid);
            Assert.Equal(new[] { "Home" }, kioskSettings.listFavourites().Select(f => f.label));
        }

        [Fact]
        public void exitKioskTagsAreAddedListedAndDeleted()
        {
            kioskSettings.addExitKioskTag("E2001111");
            kioskSettings.addExitKioskTag("E2002222");
            kioskSettings.loadkioskSettings();
            // exitKioskTags gives bare EPC strings in insertion order, while listExitKioskTags
            // gives objects that carry the uid needed for deletion.
            Assert.Equal(new[] { "E2001111", "E2002222" }, kioskSettings.exitKioskTags());
            exitKioskTag first = kioskSettings.listExitKioskTags()[0];
            kioskSettings.deleteExitKioskTag(first.uid);
            Assert.Equal(new[] { "E2002222" }, kioskSettings.listExitKioskTags().Select(t => t.epc));
        }

        [Fact]
        public void scheduledTasksAreSavedListedAndDeleted()
        {
            // In the stored command $PATH$ stays literal, ucmd swaps it for the working directory,
            // and "False" shows as "(Disabled)".
            kioskSettings.saveScheduledTask(new scheduledTask("", "5", "$PATH$/backup.sh", "-q", "False"));
            scheduledTask task = kioskSettings.listScheduledTasks().Single();
            Assert.Equal(dir + "/backup.sh", task.ucmd);
            Assert.Equal("(Disabled)   Every 5 Minutes Runs    $PATH$/backup.sh -q", task.ToString());

            task.freq = "10";
            // Single() after the reload proves that re-saving the same uid did not create a second
            // task.
            kioskSettings.saveScheduledTask(task);
            kioskSettings.loadkioskSettings();
            Assert.Equal("10", kioskSettings.listScheduledTasks().Single().freq);
            kioskSettings.deleteScheduledTask(task.uid);
            Assert.Empty(kioskSettings.listScheduledTasks());
        }

        [Fact]
        public void blinkSticksAreSavedFoundByNumberAndDeleted()
        {
            kioskSettings.saveBlinkStick(new bStick("", "BS001", "1"));
            kioskSettings.saveBlinkStick(new bStick("", "BS002", "2"));
            bStick two = kioskSettings.getBlinkSticksByNum("2").Single();
            Assert.Equal("BS002", two.serial);

            // Numbers need not be unique, so after renumbering both sticks match "1".
            two.num = "1";
            kioskSettings.saveBlinkStick(two);
            Assert.Equal(2, kioskSettings.getBlinkSticksByNum("1").Count);
            kioskSettings.deleteBlinkStick(two);
            Assert.Equal(new[] { "BS001" }, kioskSettings.listBlinkSticks().Select(b => b.serial));
        }

        [Fact]
        public void readerSettingsAreSetAndRead()
        {
            kioskSettings.setLLRPReader(new Dictionary<string, string> { { "IPV4", "127.0.0.1" }, { "ANT1_TX", "80" } });
            // The second call merges into the stored reader settings: it changes ANT1_TX and
            // leaves IPV4 in place.
            kioskSettings.setLLRPReader(new Dictionary<string, string> { { "ANT1_TX", "90" } });
            kioskSettings.setSTIXReader(new Dictionary<string, string> { { "PORT", "USB1" } });
            Dictionary<string, string> llrp = kioskSettings.getLLRPReader();
            Assert.Equal("127.0.0.1", kioskSettings.getDS(llrp, "IPV4"));
            Assert.Equal("90", kioskSettings.getDS(llrp, "ANT1_TX", "100"));
            // getDS returns its default for a missing key and the stored value when the key
            // exists.
            Assert.Equal("100", kioskSettings.getDS(llrp, "ANT2_TX", "100"));
            Assert.Equal("USB1", kioskSettings.getSTIXReader()["PORT"]);
        }

        [Fact]
        public void debugLogIsWrittenOnlyWhenSwitchedOn()
        {
            // While DEBUGLOG is unset, writeDebug creates no log file at all.
            kioskSettings.writeDebug("not written");
            Assert.Empty(Directory.GetFiles(dir, "debugLog*.txt"));
            kioskSettings.setSetting("DEBUGLOG", "Yes");
            kioskSettings.writeDebug("Reader Config Response.", "<xml/>");
            Assert.Contains("Reader Config Response.", File.ReadAllText(Directory.GetFiles(dir, "debugLog*.txt").Single()));
        }
    }
}
