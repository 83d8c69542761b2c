/*
 * Fills a list view with the log entries of type "USER" held by the model, one row per entry and
 * field. loadData asks the model for that type's entries, then fetches each entry's content by its
 * id. An entry with no content gets a single row holding only its id. Otherwise each field gives a
 * row of entry id, field name and values joined by commas. The form appears only when loadData is
 * called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Common.com485;
using Common.model;

namespace Common.view
{
    /// <summary>
    /// Lists the user log entries that the model holds, one row per entry and field.
    /// </summary>
    public class UserLogViewer : Form
    {
        /// <summary>
        /// The log TYPE that marks a user log.
        /// </summary>
        private const string userLogType = "USER";

        private readonly SensorModel m_model;
        private readonly ListView list = new ListView();

        public UserLogViewer(SensorModel model)
        {
            m_model = model;
            Text = "User Log";
            Width = 600;
            Height = 400;
            list.Dock = DockStyle.Fill;
            list.View = View.Details;
            list.FullRowSelect = true;
            list.Columns.Add("Entry", 80);
            list.Columns.Add("Field", 200);
            list.Columns.Add("Values", 300);
            Controls.Add(list);
        }

        public void loadData()
        {
            // Clearing first lets loadData run again without doubling the rows.
            list.Items.Clear();
            foreach (KeyValuePair<UInt32, Hashtable> entry in m_model.getLogEntriesForType(userLogType))
            {
                SortedDictionary<LogKey, ArrayList> content = m_model.getLogContent(entry.Key);
                if (content == null)
                {
                    list.Items.Add(new ListViewItem(new string[] { entry.Key.ToString(), "", "" }));
                    continue;
                }
                foreach (KeyValuePair<LogKey, ArrayList> values in content)
                {
                    string[] texts = new string[values.Value.Count];
                    for (int i = 0; i < texts.Length; i++)
                    {
                        // Convert.ToString gives an empty string for a null value.
                        texts[i] = Convert.ToString(values.Value[i]);
                    }
                    // Rows follow the SortedDictionary's order of LogKey.
                    list.Items.Add(new ListViewItem(new string[] { entry.Key.ToString(), values.Key.name, string.Join(", ", texts) }));
                }
            }
            Show();
        }
    }
}
