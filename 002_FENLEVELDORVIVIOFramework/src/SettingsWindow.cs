/*
 * Builds a WinForms form whose grid is bound to a Field/Value/Comment table. Callers fill it with
 * Add and open it non-modally with Show. The Save and Cancel buttons sit inside the grid, so each
 * resize or binding pass moves them to its bottom-right corner. Every layout handler reapplies the
 * same column sizing, which assumes the three table columns are present in order.
 */
using System.Windows.Forms;
using System.Data;


namespace FENLEVEL.DORVIVIO.Framework
{
    class SettingsWindow
    {
        Form Form1;
        Button btnSave;
        Button btnCancel;
        /// <summary>
        /// The table is public so edited Value and Comment cells can be read back from its rows.
        /// </summary>
        public DataTable dt;
        DataGridView dataGridView;

        public event System.EventHandler ResizeEnd;

        public SettingsWindow(int width,int height)
        {
            Form1 = new Form();
            Form1.Text = "Settings";
            dataGridView = new DataGridView();
            dataGridView.Dock = DockStyle.Fill;
            btnSave = new Button();
            btnCancel = new Button();
            btnSave.Text = "Save";
            btnCancel.Text = "Cancel";
            
            // As children of the grid, the buttons are positioned relative to it, and the grid
            // fills the form.
            dataGridView.Controls.Add(btnSave);
            dataGridView.Controls.Add(btnCancel);

            dt = new DataTable();
            dt.Columns.Add("Field", typeof(string));
            // Only Field is read-only, so users edit values and comments but not setting names.
            dt.Columns["Field"].ReadOnly = true;
            dt.Columns.Add("Value", typeof(string));
            dt.Columns.Add("Comment", typeof(string));

            dataGridView.AllowUserToAddRows = false;
            dataGridView.AllowUserToDeleteRows = false;
            dataGridView.AllowUserToResizeRows = false;
            dataGridView.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            // Binding creates the grid columns in table order, which lets the handlers address
            // them as indexes 0 to 2.
            dataGridView.DataSource = dt;
            Form1.Width = width;
            Form1.Height = height;


            Form1.Controls.Add(dataGridView);
            dataGridView.DataBindingComplete += dataGridView1_DataBindingComplete;
            Form1.ResizeEnd += Form1_ResizeEnd1;
            Form1.Resize += Form1_Resize;
            Form1.Scroll += Form1_Scroll;
        }

        private void Form1_Scroll(object sender, ScrollEventArgs e)
        {
            // On scroll the column layout is reapplied, but the buttons are not moved.
            dataGridView.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
            dataGridView.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridView.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridView.Columns[1].DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            dataGridView.Columns[1].DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            dataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            dataGridView.AutoResizeColumns();
        }

        /// <summary>
        /// Rows show in the grid at once through the binding.
        /// </summary>
        public void Add(string name, string value, string comment="")
        {
            dt.Rows.Add(name,value,comment);
        }
        public void Show()
        {
            // Show does not block, so code after it runs while the window stays open.
            Form1.Show();
        }
        private void Form1_Resize(object sender, System.EventArgs e)
        {
            // Column 0 fits its text, Value and Comment share the rest, and rows grow to show
            // wrapped Value text.
            dataGridView.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
            dataGridView.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridView.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridView.Columns[1].DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            dataGridView.Columns[1].DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            dataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            dataGridView.AutoResizeColumns();
            // With default 75-pixel buttons and a 400-pixel grid, Save lands at 400 - 75 - 75 - 25
            // = 225 and Cancel at 400 - 75 - 20 = 305, leaving a 5-pixel gap.
            btnSave.Location = new System.Drawing.Point(dataGridView.Width - btnSave.Width - btnCancel.Width - 25, dataGridView.Height - 20);
            btnCancel.Location = new System.Drawing.Point(dataGridView.Width - btnCancel.Width - 20, dataGridView.Height - 20);
        }

        private void Form1_ResizeEnd1(object sender, System.EventArgs e)
        {
            dataGridView.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
            dataGridView.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridView.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridView.Columns[1].DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            dataGridView.Columns[1].DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            dataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            dataGridView.AutoResizeColumns();
            btnSave.Location = new System.Drawing.Point(dataGridView.Width - btnSave.Width - btnCancel.Width - 25, dataGridView.Height - 20);
            btnCancel.Location = new System.Drawing.Point(dataGridView.Width - btnCancel.Width - 20, dataGridView.Height - 20);
        }

        private void dataGridView1_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            dataGridView.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
            dataGridView.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridView.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridView.Columns[1].DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            dataGridView.Columns[1].DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            dataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            dataGridView.AutoResizeColumns();
            btnSave.Location = new System.Drawing.Point(dataGridView.Width - btnSave.Width - btnCancel.Width - 25, dataGridView.Height - 20);
            btnCancel.Location = new System.Drawing.Point(dataGridView.Width - btnCancel.Width - 20, dataGridView.Height - 20);
        }
    }

}
