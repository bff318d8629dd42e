using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ConfigureICVRs;
using TelviTec.FusionView.Utilities;
using Xunit;

namespace FusionView.Tests.Discovery
{
    /// <summary>
    /// DisableParallelization keeps xUnit from running this collection alongside any other.
    /// </summary>
    [CollectionDefinition("Discovery jobs", DisableParallelization = true)]
    public class DiscoveryJobsCollection { }

    /// <summary>
    /// The Discovery Tool's jobs against the camera stand-in. Run inside the tool's namespace of
    /// ConfigureICVRs/netns.sh, with a display (xvfb-run); alone, as they read the shared log.
    /// </summary>
    [Collection("Discovery jobs")]
    public class DiscoveryJobTests
    {
        /// <summary>
        /// The repository root, five directories above the test assembly; camera.py is found under
        /// it.
        /// </summary>
        static readonly string Repo = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(DiscoveryJobTests).Assembly.Location), "../../../../.."));
        static readonly string CamNs = Environment.GetEnvironmentVariable("FV_CAM_NS") ?? "fv-cam";

        /// <summary>A camera stand-in started in the camera namespace; it prints its IP and MAC.</summary>
        sealed class StandIn : IDisposable
        {
            readonly Process _process;
            public readonly string Iface, Ip, Mac;

            public StandIn(string args = "")
            {
                _process = Process.Start(new ProcessStartInfo("ip", "netns exec " + CamNs + " python3 " + Repo + "/stubs/discovery-device/camera.py " + args) { UseShellExecute = false, RedirectStandardOutput = true });
                // The constructor blocks until the first stdout line arrives; its words 3, 5 and 7
                // are the interface (colon cut), IP (comma cut) and MAC.
                string[] line = _process.StandardOutput.ReadLine().Split(' ');
                Iface = line[3].TrimEnd(':');
                Ip = line[5].TrimEnd(',');
                Mac = line[7];
            }

            public void Dispose() { _process.Kill(); }
        }

        static object Call(object o, string method, params object[] args)
        {
            // Rethrowing the inner exception lets a test catch the handler's own exception type,
            // as the Win32Exception further down is caught.
            try { return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        static void Pump(int milliseconds)
        {
            // Runs pending window messages every 20 ms until the time is up, so the form's timers
            // tick on this thread.
            for (Stopwatch watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < milliseconds; Thread.Sleep(20))
                Application.DoEvents();
        }

        /// <summary>Closes each message box the form shows and keeps its text.</summary>
        static List<string> CloseMessageBoxes(Form form)
        {
            var texts = new List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // ToList copies the matches first, because closing a box changes
                // Application.OpenForms while it is walked.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    // A box's text is its non-public string fields joined with |, so tests check
                    // it with Contains.
                    texts.Add(string.Join("|", box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box))));
                    box.Close();
                }
            };
            form.Disposed += (s, e) => timer.Dispose();
            timer.Start();
            // The list is returned at once and fills as boxes open; a box's own modal loop keeps
            // the timer ticking, so each call that shows one returns after it is closed.
            return texts;
        }

        [Fact]
        public void DiscoverDevices_ListsEachDevice_AndMacsSharingAnIpAsConflicts()
        {
            using (var camera = new StandIn())
            using (var second = new StandIn("--mac 001F92ABCDEF"))
            using (var third = new StandIn("--mac 001F92ABCDF0"))
            using (var form = new Form1())
            {
                form.Show();
                Call(form, "xDiscoverIPs_Click", null, EventArgs.Empty);
                Pump(3000);
                ProgressBar bar = Get<ProgressBar>(form, "xProgressBar");
                // The tick is run by hand with the bar full, after which the count label and list
                // are checked.
                bar.Value = bar.Maximum;
                Call(form, "timer1_Tick", null, EventArgs.Empty);

                Assert.Equal("Found 3 devices", Get<Label>(form, "xFoundSoManyCameras").Text);
                var rows = Get<ListView>(form, "xListView").Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text + " " + i.ForeColor.Name);
                Assert.Equal(new[] { camera.Ip + " " + Util.FormatMac(camera.Mac) + " Red", camera.Ip + " 00-1F-92-AB-CD-EF Red", camera.Ip + " 00-1F-92-AB-CD-F0 Red" }, rows.OrderBy(r => r));
            }
        }

        [Fact]
        public void AddTemporaryIpAddress_MovesTheDeviceToTheNewAddress_OrTellsWhy()
        {
            using (var camera = new StandIn())
            using (var form = new Form1())
            {
                form.Show();
                List<string> messages = CloseMessageBoxes(form);
                string mac = Util.FormatMac(camera.Mac);
                string newIp = camera.Ip.Substring(0, camera.Ip.LastIndexOf('.')) + ".201";
                ((ListViewItem)Call(form, "AddCamera", camera.Ip, camera.Mac)).Selected = true;
                TextBox address = Get<TextBox>(form, "xIpAddress");
                try
                {
                    // Four clicks, one message each: the box untouched, 300 over an octet's range,
                    // the camera's own IP taken, and only then a free address.
                    Call(form, "xAddIpAddress_Click", null, EventArgs.Empty);
                    address.Text = "10.1.2.300";
                    Call(form, "xAddIpAddress_Click", null, EventArgs.Empty);
                    address.Text = camera.Ip;
                    Call(form, "xAddIpAddress_Click", null, EventArgs.Empty);
                    address.Text = newIp;
                    Call(form, "xAddIpAddress_Click", null, EventArgs.Empty);

                    Assert.Equal(4, messages.Count);
                    Assert.Contains("You must select a device and type in an IP Address", messages[0]);
                    Assert.Contains("Failed to add IP Address 10.1.2.300 to MAC " + mac, messages[1]);
                    Assert.Contains("The IP Address that you entered is already occupied", messages[2]);
                    Assert.Contains("Added IP Address " + newIp + " to MAC " + mac, messages[3]);
                    Assert.Equal(new[] { camera.Ip, newIp }, Get<ListView>(form, "xListView").Items.Cast<ListViewItem>().Select(i => i.Text));
                    Assert.Equal(camera.Mac, Get<DeviceDiscovery>(form, "_discovery").CallARPtoFindMac(newIp));
                }
                finally
                {
                    // Runs even when an assertion fails, so the added address isn't left on the
                    // interface for later tests.
                    Process.Start("ip", "netns exec " + CamNs + " ip addr del " + newIp + "/24 dev " + camera.Iface).WaitForExit();
                }
            }
        }

        [Fact]
        public void OpenDevice_BuildsTheAddressFromRowHttpsBoxAndPort()
        {
            using (var camera = new StandIn())
            using (var form = new Form1())
            {
                form.Show();
                ListViewItem row = (ListViewItem)Call(form, "AddCamera", camera.Ip, camera.Mac);
                row.Selected = true;
                Get<CheckBox>(form, "xUseHTTPS").Checked = true;
                Get<TextBox>(form, "xPort").Text = "8443";
                // Launching a browser fails here, so the built URL is checked in the log instead.
                try { Call(form, "xOpenCamera_Click", null, EventArgs.Empty); }
                catch (System.ComponentModel.Win32Exception) { } // no browser here

                Logger.GetInstance().Flush();
                // FileShare.ReadWrite lets the log be read while it is open for writing.
                using (var log = new StreamReader(new FileStream(Logger.GetInstance().FullLogFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    Assert.Contains("OpenCamera: now will open URL: https://" + camera.Ip + ":8443/?p=com.telvitec.fusion.camerawebapi.ui.pages.SettingsConfigurationPage&ip=" + camera.Ip + "&sn=255.255.255.0", log.ReadToEnd());
            }
        }

        [Fact]
        public void ColumnClick_SortsByIpOrMac_AndExitCloses()
        {
            var form = new Form1();
            form.Show();
            Call(form, "AddCamera", "10.0.0.10", "001F92000001");
            Call(form, "AddCamera", "10.0.0.9", "001F92000002");
            ListView list = Get<ListView>(form, "xListView");

            Assert.Equal(new[] { "10.0.0.9", "10.0.0.10" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
            Call(form, "xListView_ColumnClick", null, new ColumnClickEventArgs(1));
            Assert.Equal(new[] { "10.0.0.10", "10.0.0.9" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));

            Call(form, "xCancel_Click", null, EventArgs.Empty);
            // No using block: the Exit handler disposes the form itself.
            Assert.True(form.IsDisposed);
        }
    }
}
