/*
 * Tests llrpReader against llrpPeer, which supplies the lines the reader receives, and tests
 * llrpTagCache on its own with made-up timestamps. The reader helper builds settings for the given
 * antenna digits, loads them and records each tag the cache raises in raised, which reader threads
 * fill under a lock. The reader tests cover antenna filtering, a restart, reconnect checks after a
 * stop, a failed connect and the power tables. The cache tests trace the prefix, the antenna key
 * and the time window.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace PelvoRa.Tests
{
    public class llrpTests : testKiosk
    {
        private List<llrpTag> raised = new List<llrpTag>();

        private llrpReader reader(string antennas)
        {
            Dictionary<string, string> s = new Dictionary<string, string> { { "IPV4", "127.0.0.1" } };
            // Each character enables one antenna; for example, "12" sets ANT1_ON and ANT2_ON.
            foreach (char a in antennas) s.Add("ANT" + a + "_ON", "YES");
            kioskSettings.setLLRPReader(s);
            llrpReader r = new llrpReader("", new llrpTagCache());
            r.loadSettings();
            r.tagCache.NewTagScanned += (o, e) => { lock (raised) raised.Add((llrpTag)e.tag); };
            return r;
        }

        [Fact]
        public void startedReaderReportsTagsOfItsEnabledAntennasOnly()
        {
            using (llrpPeer peer = new llrpPeer())
            {
                llrpReader r = reader("12");
                r.startReader();
                Assert.True(r.isScanning);
                // Antenna 3 is not enabled, so only the antenna-1 tag is raised; the pause gives a
                // wrongly raised tag time to arrive before Single checks.
                peer.send("300833B2DDD9014000000003 3");
                peer.send("300833B2DDD9014000000001 1");
                waitFor(() => raised.Count > 0);
                System.Threading.Thread.Sleep(300);
                llrpTag tag = Assert.Single(raised);
                Assert.Equal("300833B2DDD9014000000001", tag.epc);
                Assert.Equal("1", tag.antennaId);

                // as around the USB Tag Tools: started again, it still reports each tag once
                r.stopReader();
                // After stopReader and a new start, each tag must still be raised once, not once
                // per start.
                r.startReader();
                peer.send("300833B2DDD9014000000002 2");
                waitFor(() => raised.Count > 1);
                System.Threading.Thread.Sleep(300);
                Assert.Equal(2, raised.Count);
                r.disconnect();
            }
        }

        [Fact]
        public void readerStoppedAfterAReconnectStaysStopped()
        {
            llrpReader r = reader("1");
            r.autoReconnect = true;
            using (llrpPeer first = new llrpPeer())
            {
                r.startReader();
                first.send("300833B2DDD9014000000001 1");
            }
            // Disposing the peer drops the connection.
            waitFor(() => !r.reader.IsConnected);
            using (llrpPeer second = new llrpPeer())
            {
                // reconnected and started again by the check 10 s after the start
                waitFor(() => r.reader.IsConnected, 12000);
                Thread.Sleep(1000);
                second.send("300833B2DDD9014000000001 1");
            }
            // The second peer is gone too, and the reader is then stopped while it is
            // disconnected.
            waitFor(() => !r.reader.IsConnected);
            r.stopReader();
            using (new llrpPeer())
            {
                // past the checks of the first and the second start
                Thread.Sleep(11000);
                // Stopping must cancel the pending reconnect checks, so the reader stays
                // disconnected even though a peer is listening again.
                Assert.False(r.reader.IsConnected);
            }
        }

        [Fact]
        public void connectWithNoReaderListeningTellsTheError()
        {
            llrpReader r = reader("1");
            r.connect();
            // No peer is listening, so connect fails and reports the error in connResult.
            Assert.False(r.connOk);
            Assert.StartsWith("Error Connecting", r.connResult);
        }

        [Fact]
        public void powerPercentMapsToTheTableIndexAndBack()
        {
            using (new llrpPeer())
            {
                llrpReader r = reader("1");
                r.connect();
                // LLRPClient answers with ten entries in each capability table.
                Assert.Equal(10, r.TxTable.Count);
                Assert.Equal(10, r.RxTable.Count);
                // 90 percent maps to an index and back to "90".
                Assert.Equal("90", r.getTxTablePctAt(r.getTxTableIndexAt("90")));
                Assert.Equal("90", r.getRxTablePctAt(r.getRxTableIndexAt("90")));
                // 100 percent selects the last transmit index and the first receive index.
                Assert.Equal(10, r.getTxTableIndexAt("100"));
                Assert.Equal(1, r.getRxTableIndexAt("100"));
                r.disconnect();
            }
        }

        /// <summary>
        /// Feeds one sighting at the given second after a fixed time and tells whether the cache
        /// raised it.
        /// </summary>
        private bool add(llrpTagCache cache, string epc, string antenna, int second)
        {
            int before = raised.Count;
            llrpTag tag = new llrpTag(epc, antenna);
            tag.Cached = new DateTime(2026, 1, 1).AddSeconds(second);
            cache.addToCache(tag);
            return raised.Count > before;
        }

        private llrpTagCache cache(bool perAntenna, bool absolute)
        {
            // Every cache test uses prefix E2 and a 10-second window.
            llrpTagCache c = new llrpTagCache { tagPrefix = "E2", cacheTime = 10, cacheAntenna = perAntenna, cacheAbsolute = absolute };
            c.NewTagScanned += (o, e) => raised.Add((llrpTag)e.tag);
            return c;
        }

        [Fact]
        public void cacheDropsOtherPrefixesAndKeysByAntennaWhenAsked()
        {
            llrpTagCache byEpc = cache(false, false);
            // 3008AA lacks the E2 prefix and is dropped; keyed by EPC alone, antenna 2 one second
            // later is a repeat.
            Assert.False(add(byEpc, "3008AA", "1", 0));
            Assert.True(add(byEpc, "E2AA", "1", 0));
            Assert.False(add(byEpc, "E2AA", "2", 1));

            llrpTagCache byAntenna = cache(true, false);
            // Keyed by EPC and antenna, antenna 2 is new, while antenna 1 two seconds later is a
            // repeat.
            Assert.True(add(byAntenna, "E2AA", "1", 0));
            Assert.True(add(byAntenna, "E2AA", "2", 1));
            Assert.False(add(byAntenna, "E2AA", "1", 2));
        }

        [Fact]
        public void cacheTimeSlidesWithEachSightingUnlessAbsolute()
        {
            // Sliding: 6 - 0 = 6 and 12 - 6 = 6 are under 10, and each resets the time, so only
            // second 22 is raised again (22 - 12 = 10, which is not under 10).
            llrpTagCache sliding = cache(false, false);
            Assert.True(add(sliding, "E2AA", "1", 0));
            Assert.False(add(sliding, "E2AA", "1", 6));
            Assert.False(add(sliding, "E2AA", "1", 12));
            Assert.True(add(sliding, "E2AA", "1", 22));

            // Absolute: second 6 does not reset the time, so at second 12 the gap is 12 - 0 = 12
            // and the tag is raised.
            llrpTagCache absolute = cache(false, true);
            Assert.True(add(absolute, "E2AA", "1", 0));
            Assert.False(add(absolute, "E2AA", "1", 6));
            Assert.True(add(absolute, "E2AA", "1", 12));
        }
    }
}
