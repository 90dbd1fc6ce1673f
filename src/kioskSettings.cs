/*
 * Keeps the kiosk's settings in one XML file in the current working directory and exposes typed
 * read and write helpers over it. loadkioskSettings must run first: it creates the file if needed
 * and fills the shared in-memory document that every other method queries and edits. Named values,
 * exit-kiosk tags, favourites, reader settings, scheduled tasks and blink-stick entries each live
 * under their own child element of the SETTINGS root, and that child element is created the first
 * time something is written to it. List-style save and delete helpers write the file at once,
 * while setSetting and the two reader setters only change memory until saveSettings is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System.Xml;
using System.IO;

namespace PelvoRa
{
    /// <summary>
    /// Describes one blink-stick entry as stored under BLINKS/BLINK, with all values kept as
    /// strings.
    /// </summary>
    public class bStick
    {
        public string serial;
        public string num;
        public string uid;
        /// <summary>
        /// No method in this file stores or fills this field, so it stays null unless a caller sets
        /// it.
        /// </summary>
        public string connected;

        public bStick( string uid="", string serial = "", string num = "")
        {
            this.uid = uid;
            this.serial = serial;
            this.num = num;
        }

        /// <summary>
        /// A null connected adds nothing to the joined text, so an entry read by listBlinkSticks
        /// shows only its serial and number.
        /// </summary>
        public override string ToString() { return serial + "   " + num + "   " + connected; }
    }

    /// <summary>
    /// Describes one stored TASK element. ok and show hold the text "True" or "False" rather than
    /// booleans.
    /// </summary>
    public class scheduledTask
    {
        public string cmd;
        public string args;
        /// <summary>
        /// Treated as a number of minutes by the ToString text. The value is never parsed here.
        /// </summary>
        public string freq;
        public string ok;
        public string show;
        public string uid;

        /// <summary>
        /// Replaces every $PATH$ token with the working directory at the time of reading. For
        /// example, with cmd "$PATH$\run.bat" and the directory C:\kiosk, the result is
        /// "C:\kiosk\run.bat".
        /// </summary>
        public string ucmd { get { return cmd.Replace("$PATH$", Environment.CurrentDirectory); } }
        public string uargs { get { return args.Replace("$PATH$", Environment.CurrentDirectory); } }

        public scheduledTask(string uid="",string freq = "", string cmd = "", string args = "", string ok = "",string show="False")
        {
            this.uid = uid;
            this.freq = freq;
            this.cmd = cmd;
            this.args = args;
            this.ok = ok;
            this.show = show;
        }

        public override string ToString()
        {
            // Only the exact text "True" shows as enabled, so "true" or an empty value reads as
            // disabled. With freq "5", it gives "(Enabled)   Every 5 Minutes Runs    cmd args".
            return (ok=="True" ? "(Enabled) " : "(Disabled) ") + "  Every " + freq + " Minutes Runs    " + cmd + " " + args;
        }

    }

    public static class kioskSettings
    {

        /// <summary>
        /// This is the one document that all methods share. It stays null until loadkioskSettings
        /// runs, and any call made before that throws.
        /// </summary>
        public static XmlDocument sxdoc;
        /// <summary>
        /// Set by loadkioskSettings and reused by saveSettings, so the file is saved to the same
        /// path it was loaded from even if the working directory changes later.
        /// </summary>
        public static string sPath;

        public static void loadkioskSettings()
        {
            // Load the settings from the XML .
            sPath = Environment.CurrentDirectory + "\\kioskSettings.xml";

            // A missing file is seeded with an empty SETTINGS root, so the queries that follow
            // always have a DocumentElement to start from.
            if (!File.Exists(sPath)) { File.WriteAllText(sPath, "<?xml version='1.0' ?><SETTINGS></SETTINGS>"); }

            sxdoc = new XmlDocument();
            sxdoc.Load(sPath);
        }

        public static void saveSettings()
        {
            // Save the settings back to the disk.
            sxdoc.Save(sPath);

        }

        /// <summary>
        /// The first SETTING element with a matching NAME anywhere in the document gets a new VAL.
        /// If none exists, one is appended to the root. The change is not saved here.
        /// </summary>
        public static void setSetting(string settingName, string settingValue)
        {
            XmlElement n = (XmlElement)sxdoc.DocumentElement.SelectSingleNode("//SETTING[@NAME='" + settingName + "']");
            if (n == null)
            {
                n = sxdoc.CreateElement("SETTING");
                n.SetAttribute("NAME", settingName);
                sxdoc.DocumentElement.AppendChild(n);
            }
            n.SetAttribute("VAL", settingValue);

        }

        /// <summary>
        /// Returns defaultValue both when no SETTING has that name and when the element has no VAL
        /// attribute.
        /// </summary>
        public static string getSetting(string settingName, string defaultValue = "")
        {
            XmlElement n = (XmlElement)sxdoc.DocumentElement.SelectSingleNode("//SETTING[@NAME='" + settingName + "']");
            if (n != null)
            {
                if (n.HasAttribute("VAL"))
                    return n.GetAttribute("VAL");
                else
                    return defaultValue;
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Appends a new tag with a fresh 32-character hex UID and saves straight away. Adding the
        /// same EPC twice gives two separate entries.
        /// </summary>
        public static void addExitKioskTag(string epc)
        {

            XmlElement parent = (XmlElement)
                   sxdoc.DocumentElement.SelectSingleNode("//SETTINGS/EXITKIOSKTAGS");

            if (parent == null)
            {
                parent = sxdoc.CreateElement("EXITKIOSKTAGS");
                sxdoc.DocumentElement.AppendChild(parent);
            }

            XmlElement e = sxdoc.CreateElement("EXITKIOSKTAG");
            e.SetAttribute("UID", Guid.NewGuid().ToString("N"));
            e.SetAttribute("EPC", epc);

            parent.AppendChild(e);

            saveSettings();
        }

        /// <summary>
        /// Saves only when an element with that UID was found and removed.
        /// </summary>
        public static void deleteExitKioskTag(string uid)
        {

            XmlElement fav = (XmlElement)
                           sxdoc.DocumentElement.SelectSingleNode("//SETTINGS/EXITKIOSKTAGS/EXITKIOSKTAG[@UID='" + uid + "']");

            if (fav != null)
            {
                fav.ParentNode.RemoveChild(fav);
                saveSettings();
            }
        }

        /// <summary>
        /// Each EXITKIOSKTAG must carry both UID and EPC. If one is missing, the indexer returns
        /// null and the .Value access throws.
        /// </summary>
        public static List<exitKioskTag> listExitKioskTags()
        {

            List<exitKioskTag> ret = new List<exitKioskTag>();

            XmlNodeList tags = sxdoc.DocumentElement.SelectNodes("//SETTINGS/EXITKIOSKTAGS/EXITKIOSKTAG");
            foreach (XmlNode tag in tags)
            {
                ret.Add(new exitKioskTag(tag.Attributes["UID"].Value, tag.Attributes["EPC"].Value));
            }

            return ret;
        }

        /// <summary>
        /// Returns just the EPC values, in document order, for callers that only need to match a
        /// scanned tag.
        /// </summary>
        public static string[] exitKioskTags()
        {

            List<string> ret = new List<string>();

            XmlNodeList tags = sxdoc.DocumentElement.SelectNodes("//SETTINGS/EXITKIOSKTAGS/EXITKIOSKTAG");
            foreach (XmlNode tag in tags)
            {
                ret.Add(tag.Attributes["EPC"].Value);
            }

            return ret.ToArray();
        }

        /// <summary>
        /// A non-empty uid means an update. If no element has that UID, nothing changes, although
        /// the file is still saved. An empty uid appends a new element, and its generated UID is
        /// not copied back into f.
        /// </summary>
        public static void saveFavourite(favourite f)
        {

            XmlElement parent = (XmlElement)sxdoc.DocumentElement.SelectSingleNode("//SETTINGS/FAVOURITES");
            if (parent == null)
            {
                parent = sxdoc.CreateElement("FAVOURITES");
                sxdoc.DocumentElement.AppendChild(parent);
            }

            // A null uid also passes this check and is then used in the UID lookup.
            if (f.uid != "")
            {
                // update it

                XmlElement fav = (XmlElement)sxdoc.DocumentElement.SelectSingleNode("//SETTINGS/FAVOURITES/FAVOURITE[@UID='" + f.uid + "']");

                if (fav != null)
                {
                    // already exists update it
                    fav.SetAttribute("LABEL", f.label);
                    fav.SetAttribute("URL", f.url);
                }
            }
            else
            {
                // new

                XmlElement fav = sxdoc.CreateElement("FAVOURITE");
                fav.SetAttribute("UID", Guid.NewGuid().ToString("N"));
                fav.SetAttribute("LABEL", f.label);
                fav.SetAttribute("URL", f.url);
                parent.AppendChild(fav);
            }
            saveSettings();

        }
        public static void deleteFavourite(string uid)
        {

            // get the favourite
            XmlElement fav = (XmlElement)
                           sxdoc.DocumentElement.SelectSingleNode("//SETTINGS/FAVOURITES/FAVOURITE[@UID='" + uid + "']");

            if (fav != null)
            {
                fav.ParentNode.RemoveChild(fav);
                saveSettings();
            }
        }

        /// <summary>
        /// Entries are returned in document order, which is the order moveFavourite changes. Each
        /// element needs UID, LABEL and URL.
        /// </summary>
        public static List<favourite> listFavourites()
        {

            List<favourite> ret = new List<favourite>();

            XmlNodeList favs = sxdoc.DocumentElement.SelectNodes("//SETTINGS/FAVOURITES/FAVOURITE");
            foreach (XmlNode fav in favs)
            {
                favourite f = new favourite();
                f.uid = fav.Attributes["UID"].Value;
                f.label = fav.Attributes["LABEL"].Value;
                f.url = fav.Attributes["URL"].Value;
                ret.Add(f);
            }

            return ret;
        }

        /// <summary>
        /// Moves the favourite up one place by swapping it with its previous sibling. For example,
        /// A,B,C becomes A,C,B when C is moved. The first entry stays put, but the file is still
        /// saved.
        /// </summary>
        public static void moveFavourite(string uid)
        {
            // get the favourite
            XmlElement fav = (XmlElement)
                           sxdoc.DocumentElement.SelectSingleNode("//SETTINGS/FAVOURITES/FAVOURITE[@UID='" + uid + "']");

            if (fav != null)
            {
                XmlNode prev = fav.PreviousSibling;

                if (prev != null)
                {
                    // RemoveChild returns the detached node, and InsertBefore puts it back in
                    // front of the node that came before it.
                    fav.ParentNode.InsertBefore(fav.ParentNode.RemoveChild(fav), prev);
                }
                saveSettings();
            }

        }

        /// <summary>
        /// Only the first LLRPREADER is used, and it is created with a UID when absent. Each key
        /// becomes an attribute name, so keys must be valid XML names. Nothing is saved until
        /// saveSettings.
        /// </summary>
        public static void setLLRPReader(Dictionary<string, string> settings)
        {
            XmlElement reader = (XmlElement)
                   sxdoc.DocumentElement.SelectSingleNode("//SETTINGS/LLRPREADERS/LLRPREADER");
            if (reader == null)
            {
                XmlElement parent = (XmlElement)sxdoc.DocumentElement.SelectSingleNode("//SETTINGS/LLRPREADERS");
                if (parent == null)
                {
                    parent = sxdoc.CreateElement("LLRPREADERS");
                    sxdoc.DocumentElement.AppendChild(parent);
                }

                reader = sxdoc.CreateElement("LLRPREADER");
                reader.SetAttribute("UID", Guid.NewGuid().ToString("N"));
                parent.AppendChild(reader);

            }


            foreach (KeyValuePair<string, string> kv in settings)
            {
                reader.SetAttribute(kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// Copies every attribute, the generated UID included, into the dictionary. An element's
        /// attribute names are unique, so Add cannot hit a duplicate key. If there is no reader,
        /// the dictionary is empty.
        /// </summary>
        public static Dictionary<string, string> getLLRPReader()
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();

            XmlElement reader = (XmlElement)
                   sxdoc.DocumentElement.SelectSingleNode("//SETTINGS/LLRPREADERS/LLRPREADER");
            if (reader != null)
            {
                foreach (XmlAttribute t in reader.Attributes)
                {
                    ret.Add(t.Name, t.Value);
                }
            }

            return ret;

        }

        /// <summary>
        /// Works like setLLRPReader, but on the first STIXREADER under USBREADERS. It also needs a
        /// later saveSettings call.
        /// </summary>
        public static void setSTIXReader(Dictionary<string, string> settings)
        {
            XmlElement reader = (XmlElement)
                   sxdoc.DocumentElement.SelectSingleNode("//SETTINGS/USBREADERS/STIXREADER");
            if (reader == null)
            {
                XmlElement parent = (XmlElement)sxdoc.DocumentElement.SelectSingleNode("//SETTINGS/USBREADERS");
                if (parent == null)
                {
                    parent = sxdoc.CreateElement("USBREADERS");
                    sxdoc.DocumentElement.AppendChild(parent);
                }

                reader = sxdoc.CreateElement("STIXREADER");
                reader.SetAttribute("UID", Guid.NewGuid().ToString("N"));
                parent.AppendChild(reader);

            }


            foreach (KeyValuePair<string, string> kv in settings)
            {
                reader.SetAttribute(kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// Returns every attribute of the first STIXREADER, UID included, or an empty dictionary
        /// when none exists.
        /// </summary>
        public static Dictionary<string, string> getSTIXReader()
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();

            XmlElement reader = (XmlElement)
                   sxdoc.DocumentElement.SelectSingleNode("//SETTINGS/USBREADERS/STIXREADER");
            if (reader != null)
            {
                foreach (XmlAttribute t in reader.Attributes)
                {
                    ret.Add(t.Name, t.Value);
                }
            }

            return ret;

        }

        /// <summary>
        /// Falls back to defaultValue when the key is missing, null or empty. For example,
        /// {"PORT":""} with default "5084" gives "5084", and {"PORT":"23"} gives "23".
        /// </summary>
        public static string getDS(Dictionary<string, string> settings, string name, string defaultValue = "")
        {
            string val = null;
            string ret = defaultValue;

            if (settings.TryGetValue(name, out val))
            {
                if (val != null)
                {
                    if (val != "")
                    {
                        ret = val;
                    }
                }
            }

            return ret;

        }

        /// <summary>
        /// Follows the same rules as saveFavourite. A non-empty uid overwrites all five fields of
        /// the matching TASK, or does nothing if there is no match. An empty uid appends a new TASK
        /// with a fresh UID, and the file is saved either way.
        /// </summary>
        public static void saveScheduledTask(scheduledTask tsk)
        {

            XmlElement parent = (XmlElement)sxdoc.DocumentElement.SelectSingleNode("//SETTINGS/TASKS");
            if (parent == null)
            {
                parent = sxdoc.CreateElement("TASKS");
                sxdoc.DocumentElement.AppendChild(parent);
            }

            if (tsk.uid != "")
            {
                // update it

                XmlElement uptsk = (XmlElement)sxdoc.DocumentElement.SelectSingleNode("//SETTINGS/TASKS/TASK[@UID='" + tsk.uid + "']");

                if (uptsk != null)
                {
                    // already exists update it
                    uptsk.SetAttribute("FREQ", tsk.freq);
                    uptsk.SetAttribute("CMD", tsk.cmd);
                    uptsk.SetAttribute("ARGS", tsk.args);
                    uptsk.SetAttribute("OK", tsk.ok);
                    uptsk.SetAttribute("SHOW", tsk.show);

                }
            }
            else
            {
                // new

                XmlElement newtsk = sxdoc.CreateElement("TASK");
                newtsk.SetAttribute("UID", Guid.NewGuid().ToString("N"));
                newtsk.SetAttribute("FREQ", tsk.freq);
                newtsk.SetAttribute("CMD", tsk.cmd);
                newtsk.SetAttribute("ARGS", tsk.args);
                newtsk.SetAttribute("OK", tsk.ok);
                newtsk.SetAttribute("SHOW", tsk.show);

                parent.AppendChild(newtsk);
            }
            saveSettings();

        }

        /// <summary>
        /// All six attributes must be present on every TASK, or reading .Value throws. The returned
        /// objects are new copies, so editing them changes nothing until they are passed back to
        /// saveScheduledTask.
        /// </summary>
        public static List<scheduledTask> listScheduledTasks()
        {
            List<scheduledTask> ret = new List<scheduledTask>();

            XmlNodeList tsks = sxdoc.DocumentElement.SelectNodes("//SETTINGS/TASKS/TASK");
            foreach (XmlNode tsk in tsks)
            {
                scheduledTask f = new scheduledTask();
                f.uid = tsk.Attributes["UID"].Value;
                f.freq = tsk.Attributes["FREQ"].Value;
                f.cmd = tsk.Attributes["CMD"].Value;
                f.args = tsk.Attributes["ARGS"].Value;
                f.ok = tsk.Attributes["OK"].Value;
                f.show = tsk.Attributes["SHOW"].Value;
                ret.Add(f);
            }
            return ret;
        }

        public static void deleteScheduledTask(string uid)
        {
            // An empty uid returns without a lookup, because unsaved tasks have no UID to match.
            if (uid != "")
            {
                XmlElement tsk = (XmlElement)
                       sxdoc.DocumentElement.SelectSingleNode("//SETTINGS/TASKS/TASK[@UID='" + uid + "']");

                if (tsk != null)
                {
                    tsk.ParentNode.RemoveChild(tsk);
                    saveSettings();
                }
            }

        }

        /// <summary>
        /// Logging is on only when the DEBUGLOG setting is exactly "Yes".
        /// </summary>
        public static void writeDebug(string str, string str2 = "")
        {
            try
            {
                // Any exception in here is swallowed, including one from reading settings before
                // they are loaded, so a debug call never breaks its caller.
                if (getSetting("DEBUGLOG", "No") == "Yes")
                {
                    // The ddMMyyyy part gives one file per calendar day in the working directory.
                    // The true flag on the writer appends to that day's file.
                    String path = Environment.CurrentDirectory + "\\debugLog" + DateTime.Now.ToString("ddMMyyyy") + ".txt";
                    using (StreamWriter sw = new StreamWriter(path, true))
                    {
                        sw.WriteLine("---------------" + DateTime.Now.ToString("H:m:s d/M/yyyy") + "-------------------");
                        sw.WriteLine(str);
                        sw.WriteLine(str2);
                        sw.WriteLine("---------------------------------------------------");
                    }
                }
            }
            catch (Exception)
            {
                //don't do anything - log file errors.
            }
        }

        /// <summary>
        /// Every BLINK needs UID, SERIAL and NUM attributes. connected is left unset on the
        /// results.
        /// </summary>
        public static List<bStick> listBlinkSticks()
        {
            List<bStick> ret = new List<bStick>();

            XmlNodeList sticks = sxdoc.DocumentElement.SelectNodes("//SETTINGS/BLINKS/BLINK");
            foreach (XmlNode stick in sticks)
            {
                bStick f = new bStick();
                f.uid = stick.Attributes["UID"].Value;
                f.serial = stick.Attributes["SERIAL"].Value;
                f.num = stick.Attributes["NUM"].Value;
                ret.Add(f);
            }
            return ret;
        }

        /// <summary>
        /// Uses the same update-or-append rules as saveFavourite. An unmatched non-empty uid
        /// changes nothing but still saves, and an empty uid adds a new BLINK whose UID is not
        /// copied back into bs.
        /// </summary>
        public static void saveBlinkStick(bStick bs)
        {

            XmlElement parent = (XmlElement)sxdoc.DocumentElement.SelectSingleNode("//SETTINGS/BLINKS");
            if (parent == null)
            {
                parent = sxdoc.CreateElement("BLINKS");
                sxdoc.DocumentElement.AppendChild(parent);
            }

            if (bs.uid != "")
            {
                // update it

                XmlElement bie = (XmlElement)sxdoc.DocumentElement.SelectSingleNode("//SETTINGS/BLINKS/BLINK[@UID='" + bs.uid + "']");

                if (bie != null)
                {
                    // already exists update it
                    bie.SetAttribute("SERIAL", bs.serial);
                    bie.SetAttribute("NUM", bs.num);
                }
            }
            else
            {
                // new

                XmlElement be = sxdoc.CreateElement("BLINK");
                be.SetAttribute("UID", Guid.NewGuid().ToString("N"));
                be.SetAttribute("SERIAL", bs.serial);
                be.SetAttribute("NUM", bs.num);
                parent.AppendChild(be);
            }
            saveSettings();

        }

        /// <summary>
        /// Only the uid of bs is used. Other fields don't need to match, and an empty uid deletes
        /// nothing.
        /// </summary>
        public static void deleteBlinkStick(bStick bs)
        {

            if (bs.uid != "")
            {
                XmlElement be = (XmlElement)
                               sxdoc.DocumentElement.SelectSingleNode("//SETTINGS/BLINKS/BLINK[@UID='" + bs.uid + "']");

                if (be != null)
                {
                    be.ParentNode.RemoveChild(be);
                    saveSettings();
                }
            }
        }

        /// <summary>
        /// NUM is matched as exact text, so "1" and "01" differ. Several sticks may share a number,
        /// and all of them are returned in document order.
        /// </summary>
        public static List<bStick> getBlinkSticksByNum(string num)
        {
            List<bStick> ret = new List<bStick>();
            XmlNodeList sticks = sxdoc.DocumentElement.SelectNodes("//SETTINGS/BLINKS/BLINK[@NUM='" + num + "']");
            foreach (XmlNode stick in sticks)
            {
                bStick f = new bStick();
                f.uid = stick.Attributes["UID"].Value;
                f.serial = stick.Attributes["SERIAL"].Value;
                f.num = stick.Attributes["NUM"].Value;
                ret.Add(f);
            }
            return ret;
        }

    }
}
