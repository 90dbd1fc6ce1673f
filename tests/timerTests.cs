/*
 * Checks timing behaviour with real sleeps. flashTimer must raise Flash and Off in strict
 * alternation a set number of times. The scheduler must launch enabled tasks by their frequency in
 * minutes, skip disabled or rarely due tasks, and not start a task again while its earlier process
 * is still alive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace PelvoRa.Tests
{
    public class timerTests : testKiosk
    {
        [Fact]
        public void flashAndOffAlternateRepeatsTimesEach()
        {
            List<string> seen = new List<string>();
            flashTimer timer = new flashTimer(100, 3);
            // The lock is there because the handlers may run off the test thread and List is not
            // thread-safe.
            timer.Flash += (s, e) => { lock (seen) seen.Add("Flash"); };
            timer.Off += (s, e) => { lock (seen) seen.Add("Off"); };
            timer.start();
            // The 1.5 s wait leaves room for all six events, and the exact assertion also shows no
            // further pair fires.
            Thread.Sleep(1500);
            Assert.Equal(new[] { "Flash", "Off", "Flash", "Off", "Flash", "Off" }, seen);
        }

        private string[] launches(string file)
        {
            // A missing file counts as zero launches.
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        [Fact]
        public void enabledTaskStartsEachMinuteUnlessStillRunning()
        {
            // Each launch writes its pid and keeps running; Form1s of other tests tick too, so
            // the count is compared between this scheduler's first and second minute.
            string ran = Path.Combine(dir, "ran.txt"), disabled = Path.Combine(dir, "disabled.txt"), rare = Path.Combine(dir, "rare.txt");
            // `$$` records the shell's pid, and `exec sleep 300` keeps that same pid alive for
            // five minutes.
            kioskSettings.saveScheduledTask(new scheduledTask("", "1", "/bin/sh", "-c \"echo $$ >> " + ran + "; exec sleep 300\"", "True"));
            kioskSettings.saveScheduledTask(new scheduledTask("", "1", "/bin/sh", "-c \"echo $$ >> " + disabled + "\"", "False"));
            kioskSettings.saveScheduledTask(new scheduledTask("", "300", "/bin/sh", "-c \"echo $$ >> " + rare + "\"", "True"));
            // Only the constructor is called to start the scheduler; no reference to it is kept.
            new scheduledTasks();
            try
            {
                Thread.Sleep(65000);
                int first = launches(ran).Length;
                Assert.True(first > 0);
                Thread.Sleep(60000);
                // The count stays the same because the first launch is still running.
                Assert.Equal(first, launches(ran).Length);
                Assert.False(File.Exists(disabled));
                Assert.False(File.Exists(rare));
            }
            finally
            {
                kioskSettings.deleteScheduledTask(kioskSettings.listScheduledTasks()[0].uid);
                foreach (string pid in launches(ran))
                {
                    // Killing the recorded pids stops the sleeping shells from outliving the test.
                    Process.GetProcessById(int.Parse(pid)).Kill();
                }
            }
        }
    }
}
