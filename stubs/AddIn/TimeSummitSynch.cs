// Stand-in for the main program's JobClock synchronisation add-in (TimeSummit.AddIn.TimeSummitSynch),
// which drives JobClock devices; no device or add-in is here. Each dialog only says what it stands for.
using System.Windows.Forms;

namespace TimeSummit.AddIn.TimeSummitSynch
{
    public class StandInDialog : Form
    {
        protected StandInDialog(string title)
        {
            Text = title;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(320, 120);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(new Label { Dock = DockStyle.Fill, Padding = new Padding(12), Text = title + " belongs to the JobClock synchronisation add-in, which drives JobClock devices. Neither is installed here." });
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }

    public class FileProcessor : StandInDialog
    {
        public FileProcessor() : base("File Processor") { }
    }

    public class RecoverData : StandInDialog
    {
        public RecoverData() : base("Recover Data") { }
    }

    public class ClockSecurityCode : StandInDialog
    {
        public ClockSecurityCode() : base("JobClock Security Code") { }
    }
}
