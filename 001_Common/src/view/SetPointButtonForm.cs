using System;
using System.Collections;
using System.Windows.Forms;
using Common.com485;
using Common.model;
using UserMeta;

namespace Common.view
{
    /// <summary>
    /// Edits the registers of a SET_POINT button, each listed by its name in the device map, and
    /// writes them to the detector together.
    /// </summary>
    public class SetPointButtonForm : Form
    {
        private readonly TableLayoutPanel table = new TableLayoutPanel();
        private readonly Hashtable valueBoxes = new Hashtable();
        private SensorModel m_model;

        public SetPointButtonForm()
        {
            Text = "Set Points";
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            StartPosition = FormStartPosition.CenterParent;
            table.AutoSize = true;
            table.ColumnCount = 2;
            table.Dock = DockStyle.Fill;
            Controls.Add(table);
        }

        public void setModel(SensorModel model)
        {
            m_model = model;
        }

        /// <summary>
        /// One row a register (logical id), its value starting at the one given beside it.
        /// </summary>
        public void setOptions(int[] registers, short[] values)
        {
            for (int i = 0; i < registers.Length; i++)
            {
                MetaField field = (MetaField)UserFields.modbusMap[registers[i]];
                NumericUpDown box = new NumericUpDown()
                {
                    Minimum = Int16.MinValue,
                    Maximum = Int16.MaxValue,
                    Value = values[i]
                };
                table.Controls.Add(new Label() { Text = (string)field[MetaField.modbusFields.NAME], AutoSize = true, Anchor = AnchorStyles.Left }, 0, i);
                table.Controls.Add(box, 1, i);
                valueBoxes[registers[i]] = box;
            }

            Button setButton = new Button() { Text = "Set" };
            setButton.Click += setButton_Click;
            Button cancelButton = new Button() { Text = "Cancel" };
            cancelButton.Click += (sender, e) => Close();
            table.Controls.Add(setButton, 0, registers.Length);
            table.Controls.Add(cancelButton, 1, registers.Length);
            AcceptButton = setButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Hands the model the edited values, logical id to short, as a button's register table.
        /// </summary>
        private void setButton_Click(object sender, EventArgs e)
        {
            Hashtable newValues = new Hashtable();
            foreach (DictionaryEntry entry in valueBoxes)
            {
                newValues[entry.Key] = (short)((NumericUpDown)entry.Value).Value;
            }
            m_model.writeModifiedRegisters(newValues);
            Close();
        }
    }
}
