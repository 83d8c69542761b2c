/*
 * Builds a two-column editor table from a hashtable of MetaField definitions keyed by logical id,
 * fills it from a hashtable of current values, and writes back only the values the user changed
 * through the SensorModel. createModbusFields must run before populateModbusFields, because
 * population walks modbusFieldMap and looks definitions up in modbusHashDef, and the table stays
 * hidden until population shows it. A call with isClear set stores each editable field's baseline
 * and its change handler in the control's Tag. Each handler then compares the edited value with
 * that baseline and keeps the shared modifiedFields table and the label's bold font in step. Save
 * hands modifiedFields to the model; revert, import and export repopulate from the model or from a
 * JSON file, or write to one.
 */
using Common.com485;
using Common.model;
using Common.Properties;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Common.view
{
    public partial class FieldsTab : UserControl
    {
        /// <summary>
        /// Logical id (boxed int) to MetaField definition. It is null until createModbusFields
        /// runs, and population, import and export all read it.
        /// </summary>
        private Hashtable modbusHashDef;
        /// <summary>
        /// Logical id to the row's label. The change handlers restyle the label through this map:
        /// bold for pending, red for failed validation.
        /// </summary>
        private Hashtable modbusLabelMap;
        /// <summary>
        /// Logical id to the editor control. Only types that getFieldValue builds a control for get
        /// an entry, so population never visits the others.
        /// </summary>
        private Hashtable modbusFieldMap;
        /// <summary>
        /// Pending edits: logical id to the new value. For time fields the value is the TimeSetter
        /// itself. It is cleared in place on save, so every handler keeps sharing this one
        /// instance.
        /// </summary>
        private readonly Hashtable modifiedFields = new Hashtable();

        /// <summary>
        /// Source of the current register values and the target of every write, including buttons
        /// and time sync.
        /// </summary>
        private SensorModel m_model;
        public IPAddress tcpip { get; set; }
        public string tcpipStr { get; set; }

        /// <summary>
        /// Receives double-clicks on text boxes whose definition has DETAILED_POPUP. It has to be
        /// assigned before such a double-click happens.
        /// </summary>
        public DetailPopupHandler detailPopupHandler { get; set; }

        private ToolTip exportTT, importTT, revertTT, saveTT;

        /// <summary>
        /// InitializeComponent runs first because the tooltips attach to the designer-created
        /// buttons. No fields exist until createModbusFields is called.
        /// </summary>
        public FieldsTab(SensorModel model)
        {
            InitializeComponent();
            m_model = model;
            modbusLabelMap = new Hashtable();
            modbusFieldMap = new Hashtable();

            exportTT = new ToolTip();
            importTT = new ToolTip();
            revertTT = new ToolTip();
            saveTT = new ToolTip();

            saveTT.SetToolTip(saveButton, "Save field changes to detector");
            exportTT.SetToolTip(exportButton, "Export fields to external file");
            importTT.SetToolTip(importButton, "Import fields from external file. This action will not save to detector");
            revertTT.SetToolTip(revertButton, "Revert field modifications");
        }

        /// <summary>
        /// Rebuilds every row from the given definitions. It leaves the table hidden;
        /// populateModbusFields shows it again at its end, so the two are meant to be called in
        /// that order.
        /// </summary>
        public void createModbusFields(Hashtable lModbusHashDef)
        {
            modbusUserFields.Hide();
            modbusHashDef = lModbusHashDef;

            // sort the metafields by row number
            List<MetaField> mfs = new List<MetaField>();
            foreach(DictionaryEntry mfkv in modbusHashDef)
            {
                MetaField m = (MetaField)mfkv.Value;
                mfs.Add(m);
            }
            // ROW_NUMBER values are compared as strings, so ordering is textual: rows 1, 2 and 10
            // come out as "1", "10", "2".
            mfs.Sort((x, y) => x[MetaField.modbusFields.ROW_NUMBER].ToString().CompareTo(y[MetaField.modbusFields.ROW_NUMBER].ToString()));

            int count = 0;
            // Only the table's controls are removed here; the label and field maps are overwritten
            // key by key in the loop below.
            modbusUserFields.Controls.Clear();
            // loop through fields in the hash

            foreach (MetaField m in mfs)
            {
                // LOGICAL_ID must hold a boxed int, otherwise this cast throws and the rebuild
                // stops partway.
                int logId = (int)m[MetaField.modbusFields.LOGICAL_ID];
                // get the corresponding label.
                Label l = getFieldLabel(m);

                // add the label to the map
                modbusLabelMap[logId] = l;

                // add label to the layout
                modbusUserFields.Controls.Add(l, 0, count);

                // create fields and store in the map
                Control c = getFieldValue(m);

                // Types with no editor return null. The label still shows with an empty right-hand
                // cell, and the field is left out of modbusFieldMap.
                if (c != null)
                {
                    modbusUserFields.Controls.Add(c, 1, count);
                    modbusFieldMap[logId] = c;
                }
                // The row counter advances even without an editor so labels and editors stay on
                // the same row. The final count is where the filler panel is placed.
                count++;
            }
            // add a dummy bottom panel to force the table to start at the top.
            modbusUserFields.Controls.Add(new Panel(), 0, count);

        }

        /// <summary>
        /// get a label for a modbus field based on metadata
        /// </summary>
        public static Label getFieldLabel(MetaField m)
        {
            // Left-anchored, fixed 400-pixel label. NAME must be a string or the cast throws.
            return new System.Windows.Forms.Label()
            {
                Anchor = System.Windows.Forms.AnchorStyles.Left,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Width = 400,
                Text = (string)m[MetaField.modbusFields.NAME]
            };
        }

        /// <summary>
        /// get a control to user edit the modbus field value
        /// </summary>
        private Control getFieldValue(MetaField m)
        {
            // Chooses the editor from the field's TYPE. Values, read-only state and change
            // handlers are applied later in populateModbusFields, not here.
            MetaField.fieldType fieldType = (MetaField.fieldType)m[MetaField.modbusFields.TYPE];
            Control control = null;

            switch (fieldType)
            {
                case MetaField.fieldType.OPTION:
                    // One radio button per option, added in option order inside a shared panel,
                    // which makes them mutually exclusive. Population relies on child index i
                    // matching OPTION_MAPPINGS[i].
                    FlowLayoutPanel p = new FlowLayoutPanel()
                    {
                        Anchor = AnchorStyles.Left,
                        AutoSize = true
                    };

                    string[] options = (string[])m[MetaField.modbusFields.OPTIONS];
                    int[] mappings = (int[])m[MetaField.modbusFields.OPTION_MAPPINGS];

                    for (int i = 0; i < options.Length; i++)
                    {
                        RadioButton rb = new RadioButton();
                        rb.Text = options[i];
                        p.Controls.Add(rb);
                    }

                    control = p;
                    break;

                case MetaField.fieldType.NUMERIC_INT:
                case MetaField.fieldType.NUMERIC_FLOAT:
                case MetaField.fieldType.STRING:
                case MetaField.fieldType.IPV4_ADDR:
                case MetaField.fieldType.HEX:
                case MetaField.fieldType.NUMERIC_UINT:
                case MetaField.fieldType.NUMERIC_UINT32:
                    // All text-like types share a plain TextBox. Its parsing, read-only flag and
                    // handler depend on the type and are set during population.
                    TextBox textBox = new TextBox();
                    control = textBox;

                    // Only the presence of DETAILED_POPUP matters here; its value is not read.
                    if (m[MetaField.modbusFields.DETAILED_POPUP] != null)
                    {
                        textBox.MouseDoubleClick += new MouseEventHandler(textBox_DoubleClickEvent);
                    }

                    break;

                case MetaField.fieldType.TIME:
                    FlowLayoutPanel fp = new FlowLayoutPanel()
                    {
                        Anchor = AnchorStyles.Left,
                        AutoSize = true
                    };

                    // The TimeSetter is wrapped in a panel. Population reads it back as the
                    // panel's first child, so it must stay at index 0.
                    TimeSetter ts = new TimeSetter();
                    ts.Anchor = AnchorStyles.Left;
                    fp.Controls.Add(ts);

                    control = fp;
                    break;

                case MetaField.fieldType.BUTTON:
                    // The button's click handler and register map are attached during population,
                    // and only when the field is writable.
                    Button b = new Button();
                    control = b;
                    b.Text = "Press for " + (string)m[MetaField.modbusFields.NAME];
                    b.Width = 250;
                    break;
            }

            // Null for any type not listed above.
            return control;
        }

        /// <summary>
        /// Failures handled here are only written to the console, so the user never sees them.
        /// </summary>
        private void printException(Exception e)
        {
            System.Console.WriteLine(e.Message);
            System.Console.WriteLine(e.StackTrace);
        }

        /// <summary>
        /// For each editor, applies the value from fields when that logical id has a non-null
        /// entry; fields without an entry keep their current state. With isClear true (revert,
        /// initial load) each editable field gets a fresh handler and a baseline in its Tag before
        /// its text is set. Setting the text then fires the handler against that new baseline,
        /// which finds them equal and drops any pending edit. With isClear false (import) the old
        /// handler and baseline stay, so imported values that differ from the device's are marked
        /// as modified.
        /// </summary>
        public void populateModbusFields(Hashtable fields, bool isClear)
        {
            // loop through all fields in the modbus field map
            foreach (DictionaryEntry kv in modbusFieldMap)
            {
                int logId = (int)kv.Key;


                // if this logical id is present in the update value list
                // then a corresponding value is set in the upadte control
                if (fields[logId] != null)
                {
                    // get the metadata for this field.
                    MetaField m = (MetaField)modbusHashDef[logId];
                    // A field with an editor but no definition is skipped rather than failing the
                    // whole refresh.
                    if (m == null)
                        continue;

                    MetaField.fieldType type = (MetaField.fieldType)m[MetaField.modbusFields.TYPE];

                    Label l = (Label)modbusLabelMap[logId];
                    // Resets the font only for fields without a pending edit. The handlers fired
                    // below may set it to bold again.
                    if (!modifiedFields.Contains(logId))
                    {
                        // user isn't actively tweaking the num
                        // so we revert the font back to regular.
                        l.Font = new Font(l.Font, FontStyle.Regular);
                    }

                    switch (type)
                    {
                        case MetaField.fieldType.OPTION:
                            string[] options = (string[])m[MetaField.modbusFields.OPTIONS];
                            int[] mappings = (int[])m[MetaField.modbusFields.OPTION_MAPPINGS];

                            int modbusValue;
                            try
                            {
                                // An unboxing cast: the value must be a boxed Int16 exactly. A
                                // boxed int or any other type throws and gives -1, so no option
                                // matches unless one maps to -1. Import supplies Int16 for OPTION
                                // fields to satisfy this.
                                modbusValue = (Int16)fields[logId];
                            }
                            catch (Exception)
                            {
                                modbusValue = -1;
                            }

                            int index = -1;
                            Panel p = (Panel)kv.Value;
                            // Walks mappings rather than the panel's children, pairing radio
                            // button i with mapping i. It assumes the panel holds at least that
                            // many buttons.
                            for (int i = 0; i < mappings.Length; i++)
                            {
                                RadioButton rb = (RadioButton)p.Controls[i];

                                // The previous handler, kept in the old Tag, is removed before a
                                // new one is added, so repeated reverts do not stack subscriptions
                                // on one button.
                                if (isClear) // re-add tag and action listener
                                {
                                    EventHandler eh = new EventHandler(ModbusOptionChanged);

                                    if (rb.Tag != null)
                                    {
                                        FieldClass lfc = (FieldClass)rb.Tag;
                                        rb.CheckedChanged -= lfc.eh;
                                    }
                                    // For radio buttons the Tag value is that button's own mapped
                                    // register value, not the field's current value.
                                    rb.Tag = new FieldClass(eh, m, mappings[i]);
                                    rb.CheckedChanged += eh;
                                }

                                // update the value
                                if (mappings[i] == modbusValue)
                                {
                                    index = i;
                                }
                            }
                            // When no mapping matches the value, every button is cleared so no
                            // stale choice stays shown.
                            if (index > -1)
                            {
                                ((RadioButton)p.Controls[index]).Checked = true;
                            }
                            else
                            {
                                foreach (RadioButton r in p.Controls)
                                    r.Checked = false;
                            }
                            break;

                        case MetaField.fieldType.NUMERIC_INT:
                            int modbusValueInt;
                            string displayInt;
                            try
                            {
                                // Convert.ToInt32 accepts any convertible type, such as the Int16
                                // from import. On failure the baseline is Int16.MaxValue (32767)
                                // and the text "Invalid". The handler then fails to parse that
                                // text, so nothing is recorded.
                                modbusValueInt = Convert.ToInt32(fields[logId]);
                                displayInt = modbusValueInt.ToString();
                            }
                            catch (Exception)
                            {
                                modbusValueInt = Int16.MaxValue;
                                displayInt = "Invalid";
                            }

                            TextBox iValue = (TextBox)kv.Value;
                            // A nonzero IS_READ_ONLY makes the box read-only and gives it no
                            // handler. Its Tag stays unset, so double-click does nothing.
                            if (m[MetaField.modbusFields.IS_READ_ONLY] != null &&
                                (int)m[MetaField.modbusFields.IS_READ_ONLY] != 0)
                            {
                                iValue.ReadOnly = true;
                            }
                            else if (isClear) // re-add tag and action listener
                            {
                                EventHandler eh = new EventHandler(ModbusNumericIntChanged);

                                if (iValue.Tag != null)
                                {
                                    FieldClass lfc = (FieldClass)iValue.Tag;
                                    iValue.TextChanged -= lfc.eh;
                                }
                                // The baseline is stored as a boxed int. ModbusNumericIntChanged
                                // also produces an int, which matters because boxed Equals is
                                // false across types.
                                iValue.Tag = new FieldClass(eh, m, modbusValueInt);
                                iValue.TextChanged += eh;
                            }

                            iValue.Text = displayInt;
                            break;
                        case MetaField.fieldType.NUMERIC_UINT32:
                            uint modbusValueUInt32;
                            string displayUInt32;
                            try
                            {
                                // Same pattern for 32-bit unsigned values. UInt32.MaxValue is the
                                // baseline after a conversion failure, and the handler parses with
                                // UInt32.Parse to match the stored type.
                                modbusValueUInt32 = Convert.ToUInt32(fields[logId]);
                                displayUInt32 = modbusValueUInt32.ToString();
                            }
                            catch (Exception)
                            {
                                modbusValueUInt32 = UInt32.MaxValue;
                                displayUInt32 = "Invalid";
                            }

                            TextBox unvalue = (TextBox)kv.Value;
                            if (m[MetaField.modbusFields.IS_READ_ONLY] != null &&
                                (int)m[MetaField.modbusFields.IS_READ_ONLY] != 0)
                            {
                                unvalue.ReadOnly = true;
                            }
                            else if (isClear) // re-add tag and action listener
                            {
                                EventHandler eh = new EventHandler(ModbusNumericUInt32Changed);

                                if (unvalue.Tag != null)
                                {
                                    FieldClass lfc = (FieldClass)unvalue.Tag;
                                    unvalue.TextChanged -= lfc.eh;
                                }
                                unvalue.Tag = new FieldClass(eh, m, modbusValueUInt32);
                                unvalue.TextChanged += eh;
                            }
                            unvalue.Text = displayUInt32;
                            break;
                        case MetaField.fieldType.NUMERIC_UINT:
                            ushort modbusValueUInt;
                            string displayUInt;
                            try
                            {
                                // Convert.ToUInt16 throws OverflowException outside 0 to 65535;
                                // for example -1 shows "Invalid" with the baseline
                                // UInt16.MaxValue.
                                modbusValueUInt = Convert.ToUInt16(fields[logId]);
                                displayUInt = modbusValueUInt.ToString();
                            }
                            catch (Exception)
                            {
                                modbusValueUInt = UInt16.MaxValue;
                                displayUInt = "Invalid";
                            }

                            TextBox ulvalue = (TextBox)kv.Value;
                            if (m[MetaField.modbusFields.IS_READ_ONLY] != null &&
                                (int)m[MetaField.modbusFields.IS_READ_ONLY] != 0)
                            {
                                ulvalue.ReadOnly = true;
                                // Unlike the other read-only text types, this one still gets a
                                // Tag, with no handler, so textBox_DoubleClickEvent can open the
                                // popup for it.
                                ulvalue.Tag = new FieldClass(null, m, modbusValueUInt);
                            }
                            else if (isClear)
                            {
                                // re-add tag and action listener
                                EventHandler eh = new EventHandler(ModbusNumericUIntChanged);

                                if (ulvalue.Tag != null)
                                {
                                    FieldClass lfc = (FieldClass)ulvalue.Tag;
                                    ulvalue.TextChanged -= lfc.eh;
                                }
                                ulvalue.Tag = new FieldClass(eh, m, modbusValueUInt);
                                ulvalue.TextChanged += eh;
                            }
                            ulvalue.Text = displayUInt;
                            break;
                        case MetaField.fieldType.STRING:
                            string modbusValueString;
                            try
                            {
                                // A non-string value fails this cast and shows "Invalid". Null is
                                // never reached because of the check above.
                                modbusValueString = (string)fields[logId];
                            }
                            catch (Exception e)
                            {
                                printException(e);
                                modbusValueString = "Invalid";
                            }

                            TextBox sValue = (TextBox)kv.Value;
                            if (m[MetaField.modbusFields.IS_READ_ONLY] != null &&
                                (int)m[MetaField.modbusFields.IS_READ_ONLY] != 0)
                            {
                                sValue.ReadOnly = true;
                            }
                            else if (isClear) // re-add tag and action listener
                            {
                                EventHandler eh = new EventHandler(ModbusStringChanged);

                                if (sValue.Tag != null)
                                {
                                    FieldClass lfc = (FieldClass)sValue.Tag;
                                    sValue.TextChanged -= lfc.eh;
                                }
                                sValue.Tag = new FieldClass(eh, m, modbusValueString);
                                sValue.TextChanged += eh;
                            }

                            sValue.Text = modbusValueString;
                            break;
                        case MetaField.fieldType.NUMERIC_FLOAT:
                            float modbusValueFloat = 0;
                            try
                            {
                                // An unboxing cast again: only a boxed Single works, and a boxed
                                // double or int shows NaN. The NaN baseline never matches in
                                // compareValues, so any valid number typed later counts as a
                                // change.
                                modbusValueFloat = (float)fields[logId];
                            }
                            catch (Exception e)
                            {
                                System.Console.WriteLine("Error displaying float value for modbus address " +
                                    logId + " with value " + modbusValueFloat.ToString());
                                printException(e);
                                modbusValueFloat = Single.NaN;
                            }

                            TextBox fValue = (TextBox)kv.Value;
                            if (m[MetaField.modbusFields.IS_READ_ONLY] != null &&
                                (int)m[MetaField.modbusFields.IS_READ_ONLY] != 0)
                            {
                                fValue.ReadOnly = true;
                            }else if (isClear) // re-add tag and action listener
                            {
                                EventHandler eh = new EventHandler(ModbusNumericFloatChanged);

                                if (fValue.Tag != null)
                                {
                                    FieldClass lfc = (FieldClass)fValue.Tag;
                                    fValue.TextChanged -= lfc.eh;
                                }
                                fValue.Tag = new FieldClass(eh, m, modbusValueFloat);
                                fValue.TextChanged += eh;
                            }

                            // Formatted in the current culture. Single.Parse in the handler reads
                            // in the same culture, so the displayed text round-trips.
                            fValue.Text = modbusValueFloat.ToString();
                            break;

                        case MetaField.fieldType.IPV4_ADDR:
                            string modbusValueIp;
                            try
                            {
                                Byte[] ba = (Byte[])fields[logId];
                                modbusValueIp = "";
                                for (int i = 0; i < ba.Length; i++)
                                {
                                    modbusValueIp += ba[i].ToString() + ".";
                                }

                                modbusValueIp = modbusValueIp.Remove(modbusValueIp.Length - 1); // remove the last .
                                m_model.ip = new System.Net.IPAddress(ba);
                            }
                            catch (Exception e)
                            {
                                printException(e);
                                modbusValueFloat = Single.NaN;
                                modbusValueIp = modbusValueFloat.ToString();
                            }

                            TextBox ipValue = (TextBox)kv.Value;
                            // IP fields are always read-only here, whatever IS_READ_ONLY says, and
                            // get no handler.
                            ipValue.Text = modbusValueIp;
                            ipValue.ReadOnly = true;
                            break;
                        case MetaField.fieldType.HEX:
                            string modbusValueHex;
                            try
                            {
                                Byte[] bh = (Byte[])fields[logId];
                                // BitConverter formats bytes as dash-separated hex pairs; for
                                // example 0x1A, 0x2B gives "1A-2B".
                                modbusValueHex = BitConverter.ToString(bh);
                            }
                            catch (Exception e)
                            {
                                printException(e);
                                modbusValueHex = "invalid";
                            }

                            TextBox hexValue = (TextBox)kv.Value;
                            hexValue.Text = modbusValueHex;
                            // Width grows with the text at about 6 pixels per character, so longer
                            // byte arrays widen the box.
                            hexValue.Width = hexValue.Text.Length * 6;
                            hexValue.ReadOnly = true;
                            break;

                        case MetaField.fieldType.TIME:
                            string displayTime;
                            Panel ts = (Panel)kv.Value;
                            TimeSetter tt = (TimeSetter)ts.Controls[0];
                            try
                            {
                                byte[] bt = (byte[])fields[logId];
                                // The device's raw time bytes are turned into display text by the
                                // TimeSetter.
                                displayTime = tt.getDisplay(bt);
                                // update the time value from device due to
                                // no modification in user input

                                if (m[MetaField.modbusFields.IS_READ_ONLY] == null ||
                                    (int)m[MetaField.modbusFields.IS_READ_ONLY] == 0)
                                {
                                    // With the time-sync setting on, editing is disabled and the
                                    // device clock is compared with the computer's. DateTime ticks
                                    // are 100 ns, so 20,000,000 ticks is 2 seconds. A gap beyond
                                    // that in either direction writes the TimeSetter back
                                    // immediately, alongside an entry under key -1 holding
                                    // "norefresh".
                                    if (UserSettings.Default.IsSyncTime)
                                    {
                                        tt.setActive(false);
                                        long timeGap = tt.getLastTime().Ticks;
                                        timeGap = DateTime.Now.Ticks - timeGap;
                                        // only re-sync time gap over 2 second
                                        if (Math.Abs(timeGap) > 20000000)
                                        {
                                            Hashtable hash = new Hashtable();
                                            hash[logId] = tt;
                                            hash[-1] = "norefresh";
                                            m_model.writeModifiedRegisters(hash);
                                        }
                                    }
                                    else
                                    {
                                        tt.setActive(true);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // A read failure shows NaN as text and re-enables the setter so
                                // the user can still enter a time.
                                printException(e);
                                modbusValueFloat = Single.NaN;
                                displayTime = (modbusValueFloat).ToString();

                                tt.setActive(true);
                            }

                            tt.setCurrentTime(displayTime);

                            if (m[MetaField.modbusFields.IS_READ_ONLY] == null ||
                                (int)m[MetaField.modbusFields.IS_READ_ONLY] == 0)
                            {
                                // The time handler is attached only once, when Tag is empty, so
                                // revert does not rebind it the way it does for the other types.
                                if (tt.Tag == null)
                                {
                                    EventHandler eh = new EventHandler(ModbusTimeChanged);
                                    tt.Tag = new FieldClass(eh, m, tt);
                                    tt.CheckedChanged += eh;
                                }
                            }
                            else
                            {
                                // A read-only time field disables the whole panel, including the
                                // TimeSetter.
                                ts.Enabled = false;
                            }
                            break;

                        case MetaField.fieldType.BUTTON:
                            // Buttons reuse OPTIONS as register ids (int[]) and OPTION_MAPPINGS as
                            // register values (short[]). For example ids 100 and 101 with values 1
                            // and 0 become the map {100: 1, 101: 0} written on click. A button is
                            // only wired if the value hash has a non-null entry for its logical
                            // id.
                            int[] registerIds = (int[])m[MetaField.modbusFields.OPTIONS];
                            short[] registerValues = (short[])m[MetaField.modbusFields.OPTION_MAPPINGS];

                            Button b = (Button)kv.Value;

                            if (m[MetaField.modbusFields.IS_READ_ONLY] != null &&
                                (int)m[MetaField.modbusFields.IS_READ_ONLY] != 0)
                            {
                                b.Enabled = false;
                            }
                            else
                            {
                                // convert options and mappings into a hashtable
                                Hashtable optionsMap = new Hashtable();
                                if (registerValues != null)
                                {
                                    for (int i = 0; i < registerValues.Length; i++)
                                    {
                                        optionsMap[registerIds[i]] = registerValues[i];
                                    }
                                }

                                // use the button's Tag to store metadata and values
                                EventHandler eh = new EventHandler(ButtonPressed);
                                // Rebound on every population, not only when isClear is true, and
                                // the old handler is removed first so a click fires once.
                                if (b.Tag != null)
                                {
                                    FieldClass lfc = (FieldClass)b.Tag;
                                    b.Click -= lfc.eh;
                                }
                                b.Tag = new FieldClass(eh, m, optionsMap);
                                b.Click += eh;
                            }
                            break;
                    }
                }
            }
            // Pairs with the Hide in createModbusFields, so the whole table appears only after
            // every field is filled.
            modbusUserFields.Show();
        }

        public void timerEvent()
        {
        }

        /// <summary>
        /// Both limits are exclusive. With VALIDATE_GREATER_THAN 5, "5" fails and "5.1" passes.
        /// Both checks run, so a value can raise two message boxes. Limits must be boxed ints, and
        /// non-numeric text makes Convert.ToSingle throw.
        /// </summary>
        private bool validate(MetaField m, string value)
        {
            bool retVal = true;
            if (m[MetaField.modbusFields.VALIDATE_GREATER_THAN] != null)
            {
                int b = (int)m[MetaField.modbusFields.VALIDATE_GREATER_THAN];
                if (Convert.ToSingle(value) <= b)
                {
                    retVal = false;
                    MessageBox.Show(m[MetaField.modbusFields.NAME].ToString() + " must be above " + b, "Validation Error",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            if (m[MetaField.modbusFields.VALIDATE_SMALLER_THAN] != null)
            {
                int b = (int)m[MetaField.modbusFields.VALIDATE_SMALLER_THAN];
                if (Convert.ToSingle(value) >= b)
                {
                    retVal = false;
                    MessageBox.Show(m[MetaField.modbusFields.NAME].ToString() + " must be below " + b, "Validation Error",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            return retVal;
        }

        /// <summary>
        /// The TimeSetter itself is stored as the pending value, and its checked state decides
        /// whether the time is queued for writing.
        /// </summary>
        private void ModbusTimeChanged(object sender, EventArgs e)
        {
            TimeSetter c = (TimeSetter)sender;
            FieldClass fc = (FieldClass)c.Tag;
            int logId = (int)fc.fields[MetaField.modbusFields.LOGICAL_ID];
            Label l = (Label)modbusLabelMap[logId];

            if (c != null)
            {
                if (!(c.isChecked()))
                {
                    modifiedFields.Remove(logId);
                    l.Font = new Font(l.Font, FontStyle.Regular);
                }
                else
                {
                    modifiedFields[logId] = c;
                    l.Font = new Font(l.Font, FontStyle.Bold);
                }
            }
        }

        /// <summary>
        /// Compares the clicked option's mapped value with the model's current register value
        /// rather than a Tag baseline. Choosing the option the device already holds clears the
        /// pending edit. The model value must be a boxed Int16, or the cast throws and is only
        /// logged.
        /// </summary>
        private void ModbusOptionChanged(object sender, EventArgs e)
        {
            try
            {
                RadioButton rb = (RadioButton)sender;
                FieldClass fc = (FieldClass)rb.Tag;
                int logId = (int)fc.fields[MetaField.modbusFields.LOGICAL_ID];
                Label l = (Label)modbusLabelMap[logId];
                short value = (short)m_model.getModbusHash()[logId];
                int newValue = (int)fc.value;

                if (rb.Checked)
                {
                    if (value == newValue)
                    {
                        modifiedFields.Remove(logId);
                        l.Font = new Font(l.Font, FontStyle.Regular);
                    }
                    else
                    {
                        modifiedFields[logId] = newValue;
                        l.Font = new Font(l.Font, FontStyle.Bold);
                    }
                }
                else
                {
                    // An unchecked button drops the field's pending edit.
                    modifiedFields.Remove(logId);
                    l.Font = new Font(l.Font, FontStyle.Regular);
                }
            }
            catch (Exception ev)
            {
                printException(ev);
            }
        }

        /// <summary>
        /// Empty or non-numeric text, for example while the user is mid-edit, throws before
        /// ModbusChangedHandler. The last valid pending value therefore stays in modifiedFields.
        /// </summary>
        private void ModbusNumericIntChanged(object sender, EventArgs e)
        {
            try
            {
                TextBox tb = (TextBox)sender;
                ModbusChangedHandler(sender, e, Int32.Parse(tb.Text));
            }
            catch (Exception ex)
            {
                printException(ex);
            }
        }

        /// <summary>
        /// Parses as UInt16 to match the ushort baseline. Values outside 0 to 65535 throw and are
        /// only logged.
        /// </summary>
        private void ModbusNumericUIntChanged(object sender, EventArgs e)
        {
            try
            {
                TextBox tb = (TextBox)sender;
                ModbusChangedHandler(sender, e, UInt16.Parse(tb.Text));
            }
            catch (Exception ex)
            {
                printException(ex);
            }
        }

        /// <summary>
        /// Runs the button's configured action, possibly after a Yes/No confirmation. A WARNING
        /// holds text then caption. A WARNING_DEPENDENCY holds a register id and a value, and the
        /// prompt is shown only when that register currently equals the value. For example,
        /// dependency (200, 1) prompts when register 200 reads 1 and skips the prompt when it reads
        /// 0 or empty.
        /// </summary>
        private void ButtonPressed(object sender, EventArgs e)
        {
            // Get the metadata
            try
            {
                Button osender = (Button)sender;
                FieldClass fc = (FieldClass)osender.Tag;

                bool ok = false;

                // check to see if a warning exists for this button
                // if so prompt a dialog showing the warning and OK and Cancel
                if (fc.fields.Contains(MetaField.modbusFields.WARNING))
                {
                    string[] warning = (string[])fc.fields[MetaField.modbusFields.WARNING];

                    // check to see if the modbus register condition is met
                    object[] dependency = (object[])fc.fields[MetaField.modbusFields.WARNING_DEPENDENCY];
                    if (dependency != null)
                    {
                        object result = m_model.getModbusParameter((int)dependency[0]);
                        // Equals compares boxed values, so the dependency value must have the same
                        // type the model returns for that register.
                        if (result.ToString() == "" || !result.Equals(dependency[1]))
                        {
                            ok = true;
                            warning = null;
                        }
                    }

                    if (warning != null)
                    {
                        DialogResult result = MessageBox.Show(warning[0], warning[1], MessageBoxButtons.YesNo);
                        if (result == DialogResult.Yes)
                        {
                            ok = true;
                        }
                    }
                }
                else
                {
                    ok = true;
                }

                // Action types other than the three handled below do nothing.
                if (ok)
                {
                    MetaField.buttonActionType action = (MetaField.buttonActionType)fc.fields[MetaField.modbusFields.BUTTON_ACTION];
                    switch (action)
                    {
                        case MetaField.buttonActionType.CHANGE_REGISTERS:
                            Hashtable newRegisterValues = (Hashtable)fc.value;
                            // Writes the register map built during population straight to the
                            // device, bypassing modifiedFields and Save.
                            m_model.writeModifiedRegisters(newRegisterValues);
                            break;

                        case MetaField.buttonActionType.SHOW_USER_LOG:
                            UserLogViewer ulo = new UserLogViewer(m_model);
                            ulo.loadData();
                            break;

                        case MetaField.buttonActionType.SET_POINT:
                            // The set-point form gets the same OPTIONS and OPTION_MAPPINGS arrays
                            // that population turned into the register map, and opens without
                            // blocking.
                            SetPointButtonForm sbf = new SetPointButtonForm();
                            int[] localOptions = (int[])fc.fields[MetaField.modbusFields.OPTIONS];
                            short[] localMappings = (short[])fc.fields[MetaField.modbusFields.OPTION_MAPPINGS];

                            sbf.setModel(m_model);
                            sbf.setOptions(localOptions, localMappings);
                            sbf.Show();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                printException(ex);
            }
        }

        /// <summary>
        /// Parses as UInt32 to match the uint baseline stored for NUMERIC_UINT32 fields.
        /// </summary>
        private void ModbusNumericUInt32Changed(object sender, EventArgs e)
        {
            try
            {
                TextBox tb = (TextBox)sender;
                ModbusChangedHandler(sender, e, UInt32.Parse(tb.Text));
            }
            catch (Exception ex)
            {
                printException(ex);
            }
        }

        /// <summary>
        /// Parses as Single so compareValues can apply its float tolerance against the float
        /// baseline.
        /// </summary>
        private void ModbusNumericFloatChanged(object sender, EventArgs e)
        {
            try
            {
                TextBox tb = (TextBox)sender;
                ModbusChangedHandler(sender, e, Single.Parse(tb.Text));
            }
            catch (Exception ex)
            {
                printException(ex);
            }
        }

        /// <summary>
        /// Text is passed through unparsed and compared with the string baseline.
        /// </summary>
        private void ModbusStringChanged(object sender, EventArgs e)
        {
            try
            {
                TextBox tb = (TextBox)sender;
                ModbusChangedHandler(sender, e, tb.Text);
            }
            catch (Exception ex)
            {
                printException(ex);
            }
        }

        /// <summary>
        /// handles the event when the modbus field value changed
        /// </summary>
        /// <param name="sender">the control</param>
        private void ModbusChangedHandler(object sender, EventArgs e, object newValue)
        {
            // Shared by all text-box handlers. The sender's Tag must hold a FieldClass whose value
            // has the same boxed type as newValue, or equal values compare as different.
            TextBox tb = (TextBox)sender;
            FieldClass fc = (FieldClass)tb.Tag;
            int logId = (int)fc.fields[MetaField.modbusFields.LOGICAL_ID];
            Label l = (Label)modbusLabelMap[logId];

            // A value equal to the baseline clears the pending edit and any red validation colour,
            // so typing the original value back undoes the change.
            if (compareValues(fc.value, newValue))
            {
                // values are the same so we remove
                // from change list as well as making the
                // font back to normal.
                modifiedFields.Remove(logId);
                l.Font = new Font(l.Font, FontStyle.Regular);
                l.ForeColor = Color.Black;
            }
            else
            {
                // Validation runs only on values that differ from the baseline, so an out-of-range
                // value read from the device is never flagged.
                if (!validate(fc.fields, newValue.ToString()))
                {
                    l.ForeColor = Color.Red;
                    // throw a blank exception to cause the numeric value to be retained.
                    throw new Exception();
                }

                // the value is changed
                // store the pair of logId and new value
                // make the font to bold
                modifiedFields[logId] = newValue;
                l.Font = new Font(l.Font, FontStyle.Bold);
                l.ForeColor = Color.Black;
            }
        }

        /// <summary>
        /// compare two value whether the are the same
        /// </summary>
        /// <param name="v1">value 1</param>
        /// <param name="v2">value 2</param>
        /// <returns>Boolean - true for value are the same and false otherwise</returns>
        bool compareValues(object v1, object v2)
        {
            // Floats are equal if they match exactly when either is zero, and otherwise if their
            // ratio is within one millionth of 1. For example 1.0 and 1.0000005 are equal, while 0
            // and 0.0000001 are not. v2 must also be a float here. Other types use boxed Equals.
            if (v1.GetType().ToString().CompareTo("System.Single") == 0)
            {
                float f1 = (float)v1;
                float f2 = (float)v2;
                if (f1 == 0 || f2 == 0)
                {
                    return v1.Equals(v2);
                }
                else if (Math.Abs((f1 / f2) - 1) < 0.000001)
                {
                    return true;
                }
                return false;
            }
            else
            {
                return v1.Equals(v2);
            }
        }

        /// <summary>
        /// Opens the detail popup only when the text box has a Tag, which means it was populated
        /// with isClear or is a read-only unsigned field.
        /// </summary>
        private void textBox_DoubleClickEvent(object sender, EventArgs e)
        {
            TextBox t = (TextBox)sender;
            FieldClass f = (FieldClass)t.Tag;

            if (f != null)
            {
                detailPopupHandler.handleDetailEvent(t, f.fields, m_model.isUV(), m_model.modelMetadata);
            }
        }

        /// <summary>
        /// Stored in each editor's Tag. It holds the field's definition, a value whose meaning
        /// depends on the editor, and the handler, so the handler can be unsubscribed before
        /// rebinding. The value is the mapped option for radio buttons, the parsed baseline for
        /// text boxes, the TimeSetter for time fields and the register map for buttons.
        /// </summary>
        private class FieldClass
        {
            public MetaField fields;
            public Object value;
            public EventHandler eh;
            public FieldClass(EventHandler e, MetaField f, Object v)
            {
                fields = f;
                value = v;
                eh = e;
            }
        }

        /// <summary>
        /// Exports nothing until the model has a register hash. The JSON is built by the model from
        /// the current definitions. Any failure is shown to the user instead of only being logged.
        /// </summary>
        private void exportParameters(object sender, EventArgs e)
        {
            try
            {
                if (m_model.getModbusHash() != null)
                {
                    String json = m_model.getModbusJson(modbusHashDef);
                    ViewServices.startupFile(ViewServices.getRecordingFile("", "json"), json);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Failed to export parameter file", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reads a JSON object whose keys are logical ids and whose values hold a "value" property,
        /// for example {"12": {"value": "3.5"}}. Keys with no definition are skipped. A non-numeric
        /// key or unparsable value aborts the whole import with a message box.
        /// </summary>
        private void importButtonClick(object sender, EventArgs e)
        {
            try
            {
                StreamReader sr = null;
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = "Json files (*.json)|*.json|All Files (*.*)|*.*";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    if ((sr = new StreamReader(ofd.FileName)) != null)
                    {
                        string content = sr.ReadToEnd();
                        sr.Close();

                        JObject o = JObject.Parse(content);

                        Hashtable fields = new Hashtable();
                        foreach (KeyValuePair<string, JToken> kv in o)
                        {
                            int logId = Int32.Parse(kv.Key);
                            MetaField m = (MetaField)modbusHashDef[logId];
                            if (m == null) continue;

                            string value = (string)((JObject)kv.Value).GetValue("value");

                            // String fields are skipped, and only float, option, int and 16-bit
                            // unsigned values are taken. Option and int values are parsed as
                            // Int16, which limits them to -32768 to 32767 and gives OPTION fields
                            // the exact type population expects.
                            switch ((MetaField.fieldType)m[MetaField.modbusFields.TYPE])
                            {
                                case MetaField.fieldType.STRING:
                                    continue;
                                case MetaField.fieldType.NUMERIC_FLOAT:
                                    fields.Add(logId, Single.Parse(value));
                                    break;
                                case MetaField.fieldType.OPTION:
                                case MetaField.fieldType.NUMERIC_INT:
                                    fields.Add(logId, Int16.Parse(value));
                                    break;
                                case MetaField.fieldType.NUMERIC_UINT:
                                    fields.Add(logId, UInt16.Parse(value));
                                    break;
                            }

                        }
                        // isClear false keeps the device baselines, so differing imported values
                        // become pending edits in bold. Nothing reaches the device until Save.
                        populateModbusFields(fields, false);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Failed to import parameter file", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void revertButtonClick(object sender, EventArgs e)
        {
            // Repopulates from the model's current values with isClear true. Rebinding resets each
            // baseline and then drops pending edits as the text is reassigned.
            populateModbusFields(m_model.getModbusHash(), true);
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            // Writes each pending logical id and value, then clears the table. Bold labels return
            // to regular on the next population, since none are pending any more.
            m_model.writeModifiedRegisters(modifiedFields);
            modifiedFields.Clear();
        }

        /// <summary>
        /// Row 0, the first field, gets WhiteSmoke, and rows then alternate with White.
        /// </summary>
        private void modbusUserFields_CellPaint(object sender, TableLayoutCellPaintEventArgs e)
        {
            // Alternate the background color
            if (e.Row % 2 == 0)
                e.Graphics.FillRectangle(Brushes.WhiteSmoke, e.CellBounds);
            else
                e.Graphics.FillRectangle(Brushes.White, e.CellBounds);

        }
    }
}
