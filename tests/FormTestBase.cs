/*
 * Shared xUnit base for the LogSelectForm tests. Each test gets a new form whose _mParent is a
 * HostForm that counts its Refresh calls. Private controls and the internal settings class are
 * reached by reflection. Helpers start a TargetStub listener on a loopback port, write preferences
 * straight into the settings, click grid cells through the grid's protected mouse handler, and
 * collect message boxes with a Forms timer that closes them while the action runs. Parallel runs
 * are disabled for the assembly because all tests share the one static settings instance.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SourceGrid;
using TargetStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TGPlugin.Tests
{
    /// <summary>
    /// Opens LogSelectForm as its host does, against the target stand-in, and reaches the form's
    /// controls by their field names.
    /// </summary>
    public class FormTestBase : IDisposable
    {
        public class HostForm : Form
        {
            /// <summary>
            /// Counts the Refresh calls the form makes on its parent; the close test expects
            /// exactly one.
            /// </summary>
            public int Refreshed;

            public override void Refresh()
            {
                Refreshed++;
                base.Refresh();
            }
        }

        protected HostForm _mHost = new HostForm();
        protected LogSelectForm _mForm;

        public FormTestBase()
        {
            _mForm = new LogSelectForm();
            _mForm._mParent = _mHost;
        }

        public void Dispose()
        {
            new Communicator("", 0, false).Disconnect();
            _mForm.Dispose();
            _mHost.Dispose();
        }

        /// <summary>
        /// Reads a private instance field by its exact name. A renamed field gives a null FieldInfo
        /// and a NullReferenceException here, so these tests depend on the form's field names.
        /// </summary>
        protected static T Field<T>(object owner, string name)
        {
            return ((T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner));
        }

        protected static ApplicationSettingsBase Settings
        {
            // The settings class is internal, so its Default property is read by reflection; this
            // is the same instance the form and PreferencesForm use.
            get { return ((ApplicationSettingsBase)typeof(LogSelectForm).Assembly.GetType("TGPlugin.Properties.Settings").GetProperty("Default").GetValue(null)); }
        }

        protected static void SetPreferences(int port, bool server, bool autoConnect)
        {
            // Only the in-memory values change: nothing is saved, so a Settings.Reload would drop
            // them.
            Settings["Hostname"] = "127.0.0.1";
            Settings["Port"] = port;
            Settings["Server"] = server;
            Settings["AutoConnect"] = autoConnect;
        }

        protected static Target StartTarget(int port)
        {
            Target target = new Target(0x1, new string[] { "Engine=258", "Brakes=0", "Lights=0x2000" });
            Thread thread = new Thread(() => target.Listen(port));
            thread.IsBackground = true;
            thread.Start();
            // Gives the background listener thread time to start before the form connects. The
            // components give Engine the mask 258, Brakes 0 and Lights 0x2000.
            Thread.Sleep(200);
            return (target);
        }

        protected Target ShowConnected(int port)
        {
            Target target = StartTarget(port);
            SetPreferences(port, false, false);
            _mForm.Show();
            ClickConnect();
            return (target);
        }

        protected Grid Grid
        {
            get { return (Field<Grid>(_mForm, "lvLogSelect")); }
        }

        protected string Status
        {
            get { return (Field<ToolStripStatusLabel>(_mForm, "statusStripStatusConnection").Text); }
        }

        protected void ClickConnect()
        {
            Field<ToolStripButton>(_mForm, "toolStripBtnConnect").PerformClick();
        }

        /// <summary>
        /// Columns 1 to 15 hold the mask checkboxes, after the component-name column 0.
        /// </summary>
        protected bool[] RowBoxes(int row)
        {
            bool[] boxes = new bool[15];
            for (int col = 1; col <= 15; col++)
                boxes[col - 1] = (bool)Grid[row, col].Value;
            return (boxes);
        }

        /// <summary>
        /// A mouse click in the middle of a cell, through the grid's own mouse handling.
        /// </summary>
        protected void ClickCell(int row, int col)
        {
            // RangeToSize from cell (0,0) to (row,col) gives the bottom-right corner of the target
            // cell. For example, row 2, column 5 with 80-pixel columns and 20-pixel rows gives 480
            // by 60, so the click lands at (475, 55), inside that cell.
            Size corner = Grid.RangeToSize(new Range(0, 0, row, col));
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, corner.Width - 5, corner.Height - 5, 0);
            // OnMouseClick is protected, so it is invoked by reflection; the stub grid then flips
            // a checkbox and calls the form's controllers synchronously.
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Grid, new object[] { e });
        }

        /// <summary>
        /// Runs the action and closes each message box it opens, returning their texts.
        /// </summary>
        protected static List<string> MessageBoxes(Action action)
        {
            List<string> texts = new List<string>();
            // A Forms timer ticks on this thread's message loop, so it fires only while the action
            // runs a modal loop such as a message box; the texts come back in the order the boxes
            // appeared.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        texts.Add(Field<string>(form, "msgbox_text"));
                        form.Close();
                    }
                }
            };
            timer.Start();
            action();
            timer.Dispose();
            return (texts);
        }
    }
}
