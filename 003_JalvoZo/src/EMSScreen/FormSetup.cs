/*
 * Edits the player's screen descriptor through a form built by reflection. Every public field of
 * ScreenDescriptor gets a label and either a check box (bool fields) or a text box, and Save
 * converts the controls back into the fields before writing the file. The constructor sets
 * new-screen defaults, then lets an existing descriptor file overwrite them; a read failure is
 * only logged, so the form opens with the defaults.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace EMSScreen
{
    /// <summary>
    /// The player's setup window (-SETUP / -CONFIGURE): shows every field of the screen descriptor
    /// (ems_screen.xml beside the player) and saves them with EMSService.WriteScreenFile, which the
    /// player reads back with ReadScreenFile when it starts.
    /// </summary>
    public class FormSetup : Form
    {
        public ScreenDescriptor MyScrDesc = new ScreenDescriptor();

        private TableLayoutPanel pnlFields;
        private Button btnSave;
        private Button btnCancel;
        private Dictionary<FieldInfo, Control> FieldControls = new Dictionary<FieldInfo, Control>();

        public FormSetup()
        {
            // defaults of a new screen, as ReadScreenFile has them for missing values
            MyScrDesc.ScrName = Environment.MachineName;
            MyScrDesc.WinScrIndex = 0;
            MyScrDesc.TcpHostname = "localhost";
            MyScrDesc.TcpPortNo = 5050;
            MyScrDesc.LiveCaptureTimerDelay = 1000;
            MyScrDesc.PreloadPostponeSize = 1;
            MyScrDesc.AudioEndPoint = "";
            MyScrDesc.CommandServer = "";
            MyScrDesc.ProjectCode = "";
            if (File.Exists(EMSConsts.GetScreenDescriptor()))
            {
                try
                {
                    EMSService.ReadScreenFile(MyScrDesc);
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("SETUP", ex);
                }
            }
            // The controls take their first values from MyScrDesc, so they are built only after
            // the defaults and the file have been applied.
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            pnlFields = new TableLayoutPanel { Name = "pnlFields", Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true, Padding = new Padding(8) };
            pnlFields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 170));
            pnlFields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            foreach (FieldInfo field in typeof(ScreenDescriptor).GetFields())
            {
                Control ctrl;
                object value = field.GetValue(MyScrDesc);
                if (field.FieldType == typeof(bool))
                    ctrl = new CheckBox { Checked = (bool)value };
                else
                    ctrl = new TextBox { Text = Convert.ToString(value), Width = 260 };
                ctrl.Name = "fld" + field.Name;
                FieldControls.Add(field, ctrl);
                pnlFields.Controls.Add(new Label { Text = field.Name, AutoSize = true, Anchor = AnchorStyles.Left });
                pnlFields.Controls.Add(ctrl);
            }

            btnSave = new Button { Name = "btnSave", Text = "Save", Size = new Size(75, 25) };
            btnCancel = new Button { Name = "btnCancel", Text = "Cancel", Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
            btnSave.Click += btnSave_Click;
            btnCancel.Click += (s, e) => Close();
            var pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            pnlButtons.Controls.Add(btnCancel);
            pnlButtons.Controls.Add(btnSave);

            ClientSize = new Size(480, 640);
            Controls.Add(pnlFields);
            Controls.Add(pnlButtons);
            AcceptButton = btnSave;
            CancelButton = btnCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Name = "FormSetup";
            Text = "EMS Screen Setup";
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Convert.ChangeType parses the text with the current culture. Text that does not
                // parse, including an empty box for a numeric field, throws; the message is shown
                // and nothing is written, though fields set earlier in this loop keep their new
                // values in MyScrDesc.
                foreach (var pair in FieldControls)
                {
                    if (pair.Value is CheckBox check)
                        pair.Key.SetValue(MyScrDesc, check.Checked);
                    else
                        pair.Key.SetValue(MyScrDesc, Convert.ChangeType(pair.Value.Text, pair.Key.FieldType));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "EMS Setup");
                return;
            }

            // The form closes with OK only when WriteScreenFile reports success; otherwise it
            // stays open so Save can be tried again.
            if (EMSService.WriteScreenFile(MyScrDesc))
            {
                DialogResult = DialogResult.OK;
                Close();
            }
            else
                MessageBox.Show("Error in writing screen descriptor " + EMSConsts.GetScreenDescriptor(), "EMS Setup");
        }
    }
}
