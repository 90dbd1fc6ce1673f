/*
 * Drives the kiosk form end to end. One test feeds LLRP tag lines through llrpPeer and checks the
 * tag list and the exit tag. The other opens USB Tag Tools against a text-file Stix field and
 * exercises read, write and streaming. Controls are looked up by name with find, and each read or
 * click of a control is wrapped in on(form or dialog, ...).
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PelvoRa.Tests
{
    public class formTests : testKiosk
    {
        [Fact]
        public void startListsLlrpTagsAndAnExitTagClosesTheKiosk()
        {
            // The settings are stored before Form1 is created, because Form1_Load reads them for
            // the LLRP address and antenna 1.
            kioskSettings.setLLRPReader(new System.Collections.Generic.Dictionary<string, string> { { "IPV4", "127.0.0.1" }, { "ANT1_ON", "YES" } });
            kioskSettings.addExitKioskTag("E2000000000000000000E817");
            // The peer is listening before the form loads, so the first connection succeeds and
            // the label shows the success text as spelled here.
            using (llrpPeer peer = new llrpPeer())
            {
                Form1 form = show(() => new Form1());
                ListBox tags = find<ListBox>(form, "lbx_Tags");
                Assert.Equal("Connection Succesful", on(form, () => find<Label>(form, "lbl_ConnResult").Text));

                // A line is a hex EPC and an antenna number; antenna 1 is the one enabled above.
                peer.send("300833B2DDD9014000000001 1");
                waitFor(() => on(form, () => tags.Items.Count) == 1);
                // Only the end of the item text is checked, since the list shows the tag's
                // ToString.
                Assert.EndsWith("300833B2DDD9014000000001", on(form, () => tags.Items[0].ToString()));

                // TagScanned closes the form on the exit tag, and the test sees that as
                // IsDisposed.
                peer.send("E2000000000000000000E817 1");
                waitFor(() => form.IsDisposed);
            }
        }

        [Fact]
        public void usbTagToolsReadWriteAndListTheStixTags()
        {
            string field = Path.Combine(dir, "stixField.txt");
            // The assertions on this file rely on it being the field the Stix reads, one EPC per
            // line.
            File.WriteAllLines(field, new[] { "E2001111", "E2002222" });
            Form1 form = show(() => new Form1());
            // The click opens a modal dialog, so it is posted with BeginInvoke and the dialog is
            // then found among the open forms.
            form.BeginInvoke(new MethodInvoker(() => find<Button>(form, "btn_USBTagTools").PerformClick()));
            USBTagTools tools = null;
            waitFor(() => (tools = on(form, () => Application.OpenForms.OfType<USBTagTools>().FirstOrDefault())) != null);
            TextBox current = find<TextBox>(tools, "tbx_CurrentTag");
            Label result = find<Label>(tools, "lbl_WriteResult");

            on(tools, () => { find<Button>(tools, "btn_ReadTag").PerformClick(); return 0; });
            Assert.Equal("E2001111", on(tools, () => current.Text));

            on(tools, () => { find<TextBox>(tools, "tbx_NewTag").Text = "ABCD0001"; find<Button>(tools, "btn_WriteTag").PerformClick(); return 0; });
            Assert.Equal("Tag written: ABCD0001", on(tools, () => result.Text));
            // The write replaces only the matching line, so the order of the lines is kept.
            Assert.Equal(new[] { "ABCD0001", "E2002222" }, File.ReadAllLines(field));

            // An empty current EPC is not in the field, so nothing is written.
            on(tools, () => { current.Text = ""; find<Button>(tools, "btn_WriteTag").PerformClick(); return 0; });
            Assert.StartsWith("No tag with EPC ''", on(tools, () => result.Text));
            Assert.Equal(new[] { "ABCD0001", "E2002222" }, File.ReadAllLines(field));

            ListBox scanned = find<ListBox>(tools, "lbx_ScannedTags");
            on(tools, () => { find<Button>(tools, "btn_StartReading").PerformClick(); return 0; });
            waitFor(() => on(tools, () => scanned.Items.Count) == 2);
            // After another second of streaming the count is still two, so repeated EPCs are not
            // listed again.
            System.Threading.Thread.Sleep(1000);
            Assert.Equal(2, on(tools, () => scanned.Items.Count));

            on(tools, () => { find<Button>(tools, "btn_StopReading").PerformClick(); return 0; });
            // A tag added after stopping must not appear, and Start must be usable again.
            File.AppendAllText(field, "E2003333\n");
            System.Threading.Thread.Sleep(1000);
            Assert.Equal(2, on(tools, () => scanned.Items.Count));
            Assert.True(on(tools, () => find<Button>(tools, "btn_StartReading").Enabled));

            on(tools, () => { tools.Close(); return 0; });
            form.Invoke(new MethodInvoker(form.Close));
        }
    }
}
