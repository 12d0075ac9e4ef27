using System.Configuration;
using System.Windows.Forms;

namespace ExpertModals
{
    /// <summary>
    /// Custom options page of a plug-in server without a page of its own: the appSettings of the
    /// plug-in's .exe.config as an editable key and value grid.
    /// </summary>
    internal class GenericPluginOptions : UserControl
    {
        private readonly Configuration m_configuration;
        private readonly DataGridView m_grid = new DataGridView();

        /// <summary>
        /// True once a value differs from the one the configuration was loaded with.
        /// </summary>
        public bool OptionsChanged { get; private set; }

        public GenericPluginOptions(Configuration configuration)
        {
            m_configuration = configuration;

            m_grid.Dock = DockStyle.Fill;
            m_grid.AllowUserToAddRows = false;
            m_grid.AllowUserToDeleteRows = false;
            m_grid.RowHeadersVisible = false;
            m_grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            m_grid.Columns.Add("key", "Setting");
            m_grid.Columns.Add("value", "Value");
            m_grid.Columns[0].ReadOnly = true;

            foreach (KeyValueConfigurationElement setting in configuration.AppSettings.Settings)
            {
                int index = m_grid.Rows.Add(setting.Key, setting.Value);
                m_grid.Rows[index].Tag = setting.Value;
            }
            m_grid.CellValueChanged += Grid_CellValueChanged;
            Controls.Add(m_grid);
        }

        private void Grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != 1)
                return;
            DataGridViewRow row = m_grid.Rows[e.RowIndex];
            if ((row.Cells[1].Value?.ToString() ?? "") != (row.Tag as string ?? ""))
                OptionsChanged = true;
        }

        /// <summary>
        /// The configuration with the grid's values written into its appSettings.
        /// </summary>
        public Configuration GetOptions()
        {
            m_grid.EndEdit();
            foreach (DataGridViewRow row in m_grid.Rows)
                m_configuration.AppSettings.Settings[row.Cells[0].Value.ToString()].Value = row.Cells[1].Value?.ToString() ?? "";
            return m_configuration;
        }
    }
}
