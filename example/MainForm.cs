using System;
using System.Drawing;
using System.Windows.Forms;

namespace Example
{
    /// <summary>
    /// The smallest host of the DateTimePicker: a form whose title is the picker's mainFormName, the
    /// picker loaded once the form is shown, and a button that puts the picked Date into a label.
    /// </summary>
    public class MainForm : Form
    {
        private Pocket_SharpMT.DateTimePicker dtPicker;
        private Button btnDate;
        private Label lblDate;

        public MainForm()
        {
            this.Text = "DateTimePicker Example";
            this.ClientSize = new Size(280, 120);

            this.dtPicker = new Pocket_SharpMT.DateTimePicker(this.Text, "pnlExample", "yyyy-MM-dd HH:mm:ss", true, 160, 24);
            this.dtPicker.Location = new Point(10, 10);

            this.btnDate = new Button();
            this.btnDate.Text = "Date";
            this.btnDate.Location = new Point(10, 45);
            this.btnDate.Click += new EventHandler(this.btnDate_Click);

            this.lblDate = new Label();
            this.lblDate.Location = new Point(10, 80);
            this.lblDate.Width = 260;

            this.Controls.Add(this.dtPicker);
            this.Controls.Add(this.btnDate);
            this.Controls.Add(this.lblDate);

            // At ParentChanged the form's windows don't exist yet, so the picker is loaded once it is shown.
            this.Shown += new EventHandler(this.MainForm_Shown);
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            this.dtPicker.loadDTPicker();
        }

        private void btnDate_Click(object sender, EventArgs e)
        {
            this.lblDate.Text = this.dtPicker.Date;
        }

        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
