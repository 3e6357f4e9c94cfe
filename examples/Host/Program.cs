using System;
using System.Windows.Forms;
using TGPlugin;

namespace Host
{
    /// <summary>
    /// Example host of the TGPlugin plug-in: its main form creates one LogSelectForm, hands itself
    /// in as the window's parent and shows the same window each time its button is clicked.
    /// </summary>
    public class Program
    {
        private static LogSelectForm _mLogSelectForm;

        [STAThread]
        public static void Main()
        {
            Form mainForm = new Form();
            mainForm.Text = "TGPlugin host";
            Button btnLogSelect = new Button();
            btnLogSelect.Text = "Log Select";
            btnLogSelect.Dock = DockStyle.Top;
            btnLogSelect.Click += new EventHandler(btnLogSelect_Click);
            mainForm.Controls.Add(btnLogSelect);

            _mLogSelectForm = new LogSelectForm();
            _mLogSelectForm._mParent = mainForm;
            Application.Run(mainForm);
        }

        private static void btnLogSelect_Click(object sender, EventArgs e)
        {
            _mLogSelectForm.Show();
        }
    }
}
