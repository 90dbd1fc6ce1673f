/*
 * Wraps the Stix USB reader for the kiosk. It connects when constructed, reads or rewrites a
 * single tag's EPC for the tag tools, and streams its inventory through NewTagScanned. Each
 * streamed EPC goes through tagScanned, which keeps one stixTag per EPC in a locked dictionary, so
 * repeated sightings carry the same object. stixTagScannedArgs is the event payload that
 * llrpTagCache and Form1 also use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Stix;

namespace PelvoRa
{
    public class stixTagScannedArgs : EventArgs
    {
        public stixTag tag;

        public stixTagScannedArgs(stixTag tag)
        {
            this.tag = tag;
        }
    }

    /// <summary>
    /// The USB Stix reader: reads or rewrites the EPC of the tag in its field, and streams the
    /// tags it sees through NewTagScanned, one stixTag per EPC.
    /// </summary>
    public class usbReader
    {
        public StixDevice stix = new StixDevice();
        /// <summary>
        /// Entries are never removed, so a tag seen once is reused on every later sighting.
        /// </summary>
        private Dictionary<string, stixTag> tags = new Dictionary<string, stixTag>();

        public event EventHandler<stixTagScannedArgs> NewTagScanned;

        public usbReader(Form owner)
        {
            // Connects at construction, so IsConnected can already be true when Form1.startReaders
            // checks it.
            connect();
        }

        public bool IsConnected
        {
            get { return stix.IsConnected; }
        }

        public void connect()
        {
            stix.Connect();
        }

        public void disconnect()
        {
            stix.Disconnect();
        }

        /// <summary>
        /// The EPC of a tag in the field; throws when there is none.
        /// </summary>
        public string scanOneTag()
        {
            // First throws InvalidOperationException when the inventory is empty.
            return stix.Inventory().First();
        }

        public string writeTag(string currentEpc, string newEpc)
        {
            // An absent tag gives a message instead of an attempted write; for example, an empty
            // currentEpc gives "No tag with EPC ''".
            try
            {
                if (!stix.Inventory().Contains(currentEpc))
                {
                    return "No tag with EPC '" + currentEpc + "' in the field";
                }
                if (!stix.WriteEpc(currentEpc, newEpc))
                {
                    return "The Stix refused the new EPC '" + newEpc + "'";
                }
                return "Tag written: " + newEpc;
            }
            catch (InvalidOperationException ex)
            {
                // Only InvalidOperationException becomes the returned text; any other exception
                // reaches the caller.
                return ex.Message;
            }
        }

        public void startScanning()
        {
            // Each EPC that the stream reports goes to tagScanned, on whatever thread the Stix
            // uses for the stream.
            stix.StartInventoryStream(tagScanned);
        }

        public void stopScanning()
        {
            stix.StopInventoryStream();
        }

        private void tagScanned(string epc)
        {
            stixTag tag;
            // The lock covers only the lookup and the insert; the event is raised after the lock
            // is released, so handlers never run while the dictionary is locked.
            lock (tags)
            {
                if (!tags.TryGetValue(epc, out tag))
                {
                    tag = new stixTag(epc);
                    tags.Add(epc, tag);
                }
            }
            NewTagScanned?.Invoke(this, new stixTagScannedArgs(tag));
        }
    }
}
