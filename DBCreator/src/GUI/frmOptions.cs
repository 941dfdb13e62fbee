/*
 * Builds a fixed dialog of six labelled inputs. Clicking Save or pressing Enter copies the inputs
 * into one database object, which cxml.writeJointFile writes to the path set on the cxml just
 * before; the dialog then closes with OK. Cancel and Escape close it through the button's
 * DialogResult, with no handler, so nothing is written.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DBCreator.DBL;

namespace DBCreator.GUI
{
    /// <summary>
    /// Asks for the database settings of the application cSingltone.AppNO; Save writes them into
    /// DataBase.xm in the program's folder, Cancel writes nothing.
    /// </summary>
    public class frmOptions : Form
    {
        /// <summary>
        /// The list is drop-down only and holds just "S" and "L", and index 0 is selected in the
        /// constructor, so Text is never empty; btnSave_Click relies on that when it reads Text[0].
        /// </summary>
        ComboBox cmbConType = new ComboBox { Name = "cmbConType", DropDownStyle = ComboBoxStyle.DropDownList };
        TextBox txtServer = new TextBox { Name = "txtServer" };
        TextBox txtDatabase = new TextBox { Name = "txtDatabase" };
        TextBox txtUser = new TextBox { Name = "txtUser" };
        TextBox txtPassword = new TextBox { Name = "txtPassword", UseSystemPasswordChar = true };
        TextBox txtDesc = new TextBox { Name = "txtDesc" };
        Button btnSave = new Button { Name = "btnSave", Text = "Save" };
        /// <summary>
        /// A button with a DialogResult closes a modal form by itself, which is why Cancel needs no
        /// Click handler.
        /// </summary>
        Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };

        public frmOptions()
        {
            Text = "Database settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(340, 250);
            cmbConType.Items.AddRange(new object[] { "S", "L" });
            cmbConType.SelectedIndex = 0;
            // Labels and fields are paired by index, so both arrays must stay the same length and
            // order.
            string[] labels = { "Login (S: SQL, L: Windows)", "Server", "Database", "User", "Password", "Description" };
            Control[] fields = { cmbConType, txtServer, txtDatabase, txtUser, txtPassword, txtDesc };
            for (int i = 0; i < fields.Length; i++)
            {
                // Rows are 30 pixels apart, and each label sits 4 pixels below its field to line
                // up the text. For example, row 2 (Database) puts its label at Top 14 + 60 = 74
                // and its field at 10 + 60 = 70.
                Controls.Add(new Label { Text = labels[i], Left = 10, Top = 14 + i * 30, Width = 150 });
                fields[i].SetBounds(165, 10 + i * 30, 160, 24);
                Controls.Add(fields[i]);
            }
            btnSave.SetBounds(165, 200, 75, 28);
            btnCancel.SetBounds(250, 200, 75, 28);
            btnSave.Click += btnSave_Click;
            Controls.Add(btnSave);
            Controls.Add(btnCancel);
            AcceptButton = btnSave;
            CancelButton = btnCancel;
        }

        void btnSave_Click(object sender, EventArgs e)
        {
            cxml file = new cxml { FilePath = Path.Combine(Application.StartupPath, "DataBase.xm") };
            // ConType keeps only the first character, 'S' or 'L', of the chosen item.
            file.writeJointFile(new database
            {
                ConType = cmbConType.Text[0],
                serverName = txtServer.Text,
                databaseName = txtDatabase.Text,
                username = txtUser.Text,
                password = txtPassword.Text,
                desc = txtDesc.Text
            });
            // OK is set only after writeJointFile returns, so if the write throws, the dialog
            // stays open and the caller never sees OK.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
