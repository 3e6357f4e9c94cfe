/*
 * Drives LogSelectForm end to end over loopback TCP. Each test shows the form, connects with the
 * toolbar button to a TargetStub target or to a scripted peer, and checks the status label, grid
 * rows and checkboxes, the masks held by the target, and the message boxes shown. Each test uses
 * its own port, because background listeners started by earlier tests keep running and would
 * otherwise answer later ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using TargetStub;
using Xunit;

namespace TGPlugin.Tests
{
    public class JobTests : FormTestBase
    {
        /// <summary>
        /// Expected boxes of row 1, Engine with mask 258 under system mask 0x1, in column order
        /// from Warning to Special as RowBoxes returns them. Both the client-mode and server-mode
        /// tests use it, since their targets hold the same Engine mask.
        /// </summary>
        private static readonly bool[] EngineBoxes =
        {
            // Warning (system mask, greyed), Interface, State, Info, then EventIn to Special.
            true, false, true, true, false, false, false, false, false, false, false, false, false, false, false
        };

        [Fact]
        public void WindowOpensWithHeaderRowDisconnected()
        {
            _mForm.Show();

            // Row 0 holds 16 captions: the component name column, then one column per checkbox.
            string[] headers = Enumerable.Range(0, 16).Select(col => (string)Grid[0, col].Value).ToArray();
            Assert.Equal(new[] { "Component", "Warning", "Interface", "State", "Info", "EventIn", "EventOut",
                "EventInHighFreq", "EventOutHighFreq", "Free1", "Free2", "Free3", "Free4", "Free5", "Free6", "Special" }, headers);
            Assert.Equal(1, Grid.RowsCount);
            Assert.Equal("Disconnected", Status);
            Assert.False(Grid.Enabled);
            ToolStrip toolStrip = Field<ToolStrip>(_mForm, "toolStrip");
            // The connect button's text equals its field name. The Bounds check requires
            // Preferences to come first and the two buttons to sit side by side rather than
            // overlap.
            Assert.Equal(new[] { "Preferences", "toolStripBtnConnect" }, toolStrip.Items.Cast<ToolStripItem>().Select(item => item.Text).ToArray());
            Assert.True(toolStrip.Items[1].Bounds.Left >= toolStrip.Items[0].Bounds.Right);
        }

        [Fact]
        public void ConnectLoadsOneRowPerComponent()
        {
            ShowConnected(50301);

            Assert.Equal("Connected", Status);
            Assert.True(Grid.Enabled);
            // Rows 1 to 3 follow the target's component order, which CompNameGet answers by index
            // 0 to 2.
            Assert.Equal(new[] { "Engine", "Brakes", "Lights" }, new[] { 1, 2, 3 }.Select(row => (string)Grid[row, 0].Value).ToArray());
            Assert.Equal(EngineBoxes, RowBoxes(1));
            Assert.Equal(new[] { true, true }, RowBoxes(3).Take(2).ToArray());
            // Cell views are shared objects, so the check is by reference: the Brakes row's
            // Warning cell uses the form's disabled view and its Interface cell the enabled one.
            Assert.Same(Field<object>(_mForm, "_mdisabledCheckBoxView"), Grid[2, 1].View);
            Assert.Same(Field<object>(_mForm, "_menabledCheckBoxView"), Grid[2, 2].View);
        }

        [Fact]
        public void CheckboxClickSetsTheRowMaskAndShowsTheReadBack()
        {
            Target target = ShowConnected(50302);

            SourceGrid.Cells.Cell clicked = Grid[2, 5];

            // Brakes: tick EventIn (0x200); Warning is sent too, as it shows ticked.
            ClickCell(2, 5);

            // The set reached the target during the click itself, since ClickCell runs the grid's
            // handler synchronously and the test asserts without waiting.
            Assert.Equal(0x201, target.Masks["Brakes"]);
            // The row is redrawn from the mask read back.
            Assert.NotSame(clicked, Grid[2, 5]);
            Assert.True((bool)Grid[2, 5].Value);
            // Engine still holds its starting 258, which is 0x102, so only the clicked row's mask
            // was sent.
            Assert.Equal(0x102, target.Masks["Engine"]);
        }

        [Fact]
        public void ConnectAgainDisconnects()
        {
            Target target = ShowConnected(50303);

            // The connect button toggles: on a connected form it disconnects.
            ClickConnect();

            Assert.Equal("Disconnected", Status);
            Assert.False(Grid.Enabled);
            // The target sets ConnectionClosed on its own thread once it sees the close, so the
            // test waits up to 5 s for it.
            Assert.True(target.ConnectionClosed.WaitOne(5000));
        }

        [Fact]
        public void CloseDisconnectsHidesAndShowsAgain()
        {
            Target target = ShowConnected(50304);

            // Close must disconnect and hide the form without disposing it, refresh the host once,
            // and leave the form able to be shown again.
            _mForm.Close();

            Assert.True(target.ConnectionClosed.WaitOne(5000));
            Assert.Equal("Disconnected", Status);
            Assert.False(_mForm.Visible);
            Assert.False(_mForm.IsDisposed);
            Assert.Equal(1, _mHost.Refreshed);
            _mForm.Show();
            Assert.True(_mForm.Visible);
        }

        [Fact]
        public void PreferencesOkStoresAndCancelKeeps()
        {
            StartTarget(50305);
            _mForm.Show();

            // After OK, Reload rereads what was saved, so it shows the values the dialog set.
            // Connecting with them then yields the header row plus three component rows.
            SetInPreferencesDialog("127.0.0.1", 50305, true);
            Settings.Reload();
            Assert.Equal("127.0.0.1", Settings["Hostname"]);
            Assert.Equal(50305, Settings["Port"]);
            ClickConnect();
            Assert.Equal(4, Grid.RowsCount);

            // After Cancel, Reload still shows the values from the earlier OK.
            SetInPreferencesDialog("elsewhere", 1, false);
            Settings.Reload();
            Assert.Equal("127.0.0.1", Settings["Hostname"]);
            Assert.Equal(50305, Settings["Port"]);
        }

        /// <summary>
        /// PerformClick on the settings button does not return until the dialog closes, so a Forms
        /// timer fills in the dialog from within the dialog's own message loop.
        /// </summary>
        private void SetInPreferencesDialog(string hostname, int port, bool ok)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form is PreferencesForm);
                // Waiting until the dialog is visible means its VisibleChanged handler has already
                // loaded the stored values, which would otherwise overwrite the ones typed here.
                if (dialog == null || !dialog.Visible)
                    return;
                timer.Stop();
                // Controls are looked up by the Name values set in
                // PreferencesForm.InitializeComponent.
                dialog.Controls["txtHostname"].Text = hostname;
                ((NumericUpDown)dialog.Controls["numPort"]).Value = port;
                ((Button)dialog.Controls[ok ? "btnOK" : "btnCancel"]).PerformClick();
            };
            timer.Start();
            Field<ToolStripButton>(_mForm, "toolStripBtnSettings").PerformClick();
            timer.Dispose();
        }

        [Fact]
        public void AutoConnectOnShowLoadsGrid()
        {
            StartTarget(50306);
            // With AutoConnect true, showing the form connects without a click.
            SetPreferences(50306, false, true);

            _mForm.Show();

            Assert.Equal("Connected", Status);
            Assert.Equal(4, Grid.RowsCount);
        }

        [Fact]
        public void ServerModeLoadsGridAndConnectsAgain()
        {
            Target target = new Target(0x1, new string[] { "Engine=258" });
            // ConnectTo retries every 100 ms until the form's listener comes up after the Connect
            // click, and it connects again after each close, which the later reconnect relies on.
            Thread thread = new Thread(() => target.ConnectTo("127.0.0.1", 50307));
            thread.IsBackground = true;
            thread.Start();
            SetPreferences(50307, true, false);
            _mForm.Show();

            ClickConnect();
            Assert.Equal("Connected", Status);
            Assert.Equal(EngineBoxes, RowBoxes(1));
            // The form's listening thread must be a background thread so that it cannot keep the
            // process alive.
            Assert.True(Field<Thread>(Field<Communicator>(_mForm, "_mCommunicator"), "_mListenThread").IsBackground);

            ClickConnect();
            Assert.Equal("Disconnected", Status);
            ClickConnect();
            Assert.Equal("Connected", Status);
            // Reconnecting loads the header plus Engine again instead of appending rows.
            Assert.Equal(2, Grid.RowsCount);
        }

        [Fact]
        public void ErrorPathsShowTheirMessage()
        {
            SetPreferences(50308, false, false);
            _mForm.Show();

            // Nothing listens on 50308 yet, so connecting fails with a single message box and the
            // form stays disconnected.
            Assert.Single(MessageBoxes(ClickConnect));
            Assert.Equal("Disconnected", Status);

            // A target whose CompCountGet reply carries a non-zero status.
            Target target = new Target(0, new string[0]);
            // The reply carries 3 in the value field and 1 in the status field, and the non-zero
            // status is the error. The connection itself succeeds, so the form shows Connected
            // with only the header row.
            StartPeer(50308, request => request.Contains("CompCountGet") ? "[IS,CompCountGet,3,1]" : target.Answer(request));

            Assert.Equal(new[] { "Error in CompCountGet response message" }, MessageBoxes(ClickConnect));
            Assert.Equal("Connected", Status);
            Assert.Equal(1, Grid.RowsCount);
        }

        [Fact]
        public void FailedRepliesEndTheRefresh()
        {
            SetPreferences(50309, false, false);
            _mForm.Show();

            // The target closes the connection instead of replying.
            StartPeer(50309, request => "");
            // A connection closed by the peer gives two boxes in turn: the connect failure, then
            // the failure to obtain master mode.
            List<string> texts = MessageBoxes(ClickConnect);
            Assert.Equal(2, texts.Count);
            Assert.EndsWith("Is the application running?", texts[0]);
            Assert.Equal("Could not obtain Master mode", texts[1]);
            ClickConnect();

            // No CompCountGet reply: service and master mode are still left.
            Target target = new Target(0, new string[0]);
            List<string> requests = StartPeer(50310, request => request.Contains("CompCountGet") ? null : target.Answer(request));
            SetPreferences(50310, false, false);
            Assert.Single(MessageBoxes(ClickConnect));
            // Skip(3) passes over the requests up to and including the unanswered CompCountGet.
            Assert.Equal(new[] { "[CL_SC,LeaveServiceMode]\n", "[CL_SC,ReleaseMaster]\n" }, requests.Skip(3).ToArray());
            ClickConnect();

            // Server mode, a target that connects and stays silent for 10 s: the reply times out.
            SetPreferences(50311, true, false);
            Thread thread = new Thread(() =>
            {
                Thread.Sleep(200);
                TcpClient silent = new TcpClient("127.0.0.1", 50311);
                Thread.Sleep(10000);
                silent.Close();
            });
            thread.IsBackground = true;
            thread.Start();
            Stopwatch watch = Stopwatch.StartNew();
            // The peer stays connected and silent for 10 s. Finishing in under 9 s shows that the
            // form's own reply timeout ended the wait, not the peer closing.
            Assert.Equal("Could not obtain Master mode", MessageBoxes(ClickConnect).Last());
            Assert.InRange(watch.ElapsedMilliseconds, 0, 9000);
        }

        /// <summary>
        /// A target on the port for one connection. It answers each request with reply(request):
        /// nothing for null, and for "" it closes the connection. Returns the requests it got.
        /// </summary>
        private static List<string> StartPeer(int port, Func<string, string> reply)
        {
            List<string> requests = new List<string>();
            // The listener is started before this method returns, so a connect right after the
            // call finds it. Stopping it after the first accept means it serves a single
            // connection.
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread thread = new Thread(() =>
            {
                TcpClient client = listener.AcceptTcpClient();
                listener.Stop();
                NetworkStream stream = client.GetStream();
                byte[] buffer = new byte[256];
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Each socket read is taken as one whole request, so two requests arriving in
                    // one read would be recorded and answered as one.
                    string request = System.Text.Encoding.ASCII.GetString(buffer, 0, count);
                    requests.Add(request);
                    string answer = reply(request);
                    if (answer == "")
                    {
                        client.Close();
                        return;
                    }
                    if (answer != null)
                    {
                        byte[] bytes = System.Text.Encoding.ASCII.GetBytes(answer);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return (requests);
        }
    }
}
