// Stand-in for the imaging platform's QC value table (NovelQCGeneralControl), which can't be had
// here. It loads its rows from a template file and shows them in a plain grid: each <Row> element
// of the template is a row, each of its attributes a column, and its Name attribute the row's key.
using System.Data;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;

namespace NovelQCGeneralControl
{
    public class NovelQCValueTablePanel : UserControl
    {
        DataTable m_table = new DataTable();
        GroupBox m_box = new GroupBox();
        DataGrid m_grid = new DataGrid { IsReadOnly = true };

        public NovelQCValueTablePanel()
        {
            m_box.Content = m_grid;
            Content = m_box;
        }

        public string QCValueTableDisplayName
        {
            get { return m_box.Header as string; }
            set { m_box.Header = value; }
        }

        public void LoadTableDataTemplateFile(string strFilePath)
        {
            m_table = new DataTable();
            foreach (XElement row in XDocument.Load(strFilePath).Root.Elements("Row"))
            {
                foreach (XAttribute attribute in row.Attributes().Where(a => !m_table.Columns.Contains(a.Name.LocalName)))
                {
                    m_table.Columns.Add(attribute.Name.LocalName);
                }
                DataRow dataRow = m_table.NewRow();
                foreach (XAttribute attribute in row.Attributes())
                {
                    dataRow[attribute.Name.LocalName] = attribute.Value;
                }
                m_table.Rows.Add(dataRow);
            }
            m_grid.ItemsSource = m_table.DefaultView;
        }

        /// <summary>
        /// Sets the cell of the row with that Name, in that column.
        /// </summary>
        public void SetTableParam(string strRowName, string strColumnName, string strValue)
        {
            foreach (DataRow row in m_table.Rows.Cast<DataRow>().Where(r => r["Name"] as string == strRowName))
            {
                row[strColumnName] = strValue;
            }
        }

        /// <summary>
        /// Sets the row's value, its ContentValue column.
        /// </summary>
        public void SetValueData(string strRowName, string strValue)
        {
            SetTableParam(strRowName, "ContentValue", strValue);
        }
    }
}
