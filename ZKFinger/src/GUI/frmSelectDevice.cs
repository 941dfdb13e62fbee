/*
 * Shows each terminal from Singletone.DevLst as a checkable row whose Tag holds the Device object
 * itself. On OK, the devices of the checked rows are copied in list order into the public
 * SelectedDevice list, and the form closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZKFinger.DBL;

namespace ZKFinger.GUI
{
    /// <summary>
    /// Lists the registered terminals (Singletone.DevLst) with a check box each; OK keeps the
    /// checked ones in SelectedDevice, Cancel leaves it empty.
    /// </summary>
    public class frmSelectDevice : Form
    {
        /// <summary>
        /// Created at construction and filled only by btnOK_Click, so callers read an empty list,
        /// never null, when nothing was confirmed.
        /// </summary>
        public List<Entity.Device> SelectedDevice = new List<Entity.Device>();
        ListView lstDevices = new ListView { Name = "lstDevices", View = View.Details, CheckBoxes = true, FullRowSelect = true };
        Button btnOK = new Button { Name = "btnOK", Text = "OK" };
        Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };

        public frmSelectDevice()
        {
            Text = "Select terminals";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(420, 300);
            lstDevices.SetBounds(10, 10, 400, 240);
            lstDevices.Columns.Add("IP", 130);
            lstDevices.Columns.Add("Note", 170);
            lstDevices.Columns.Add("Status", 80);
            // A null DevLst is treated as an empty list, so the form opens with no rows instead of
            // throwing.
            foreach (Entity.Device dev in Singletone.DevLst ?? new List<Entity.Device>())
                lstDevices.Items.Add(new ListViewItem(new[] { dev.FP_IP, dev.FP_Note, dev.Status ? "Online" : "Offline" }) { Tag = dev });
            btnOK.SetBounds(250, 262, 75, 28);
            btnCancel.SetBounds(335, 262, 75, 28);
            btnOK.Click += btnOK_Click;
            Controls.AddRange(new Control[] { lstDevices, btnOK, btnCancel });
            // Only Escape is bound, to Cancel; there is no AcceptButton, so OK needs a click.
            CancelButton = btnCancel;
        }

        void btnOK_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in lstDevices.Items)
                if (item.Checked) SelectedDevice.Add((Entity.Device)item.Tag);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
