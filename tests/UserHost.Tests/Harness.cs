/*
 * Lets tests drive a ModbusReader and WinForms code without a device or a person at the screen.
 * ReaderHarness builds the reader with the UserFields maps and sends its four protected Modbus
 * calls to a RegisterTable, which logs each request and serves or stores registers. Ui reads
 * private fields by reflection, finds controls by a predicate, and hands newly opened windows to a
 * handler while an action runs. The assembly attribute runs the tests one at a time, because they
 * touch static state such as SensorModel's lists, the remote-connected flag and UserSettings.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Common.com485;
using Common.model;
using UserMeta;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UserHost.Tests
{
    /// <summary>
    /// A ModbusReader made as the main form makes it, whose Modbus calls go to a register table
    /// instead of a serial port.
    /// </summary>
    public class ReaderHarness : ModbusReader
    {
        public readonly RegisterTable table;

        public ReaderHarness(RegisterTable table, SensorModel model)
            : base("harness", 9600, model, 1, UserFields.modbusMap, UserFields.logicalMap, UserFields.sortingMap)
        {
            this.table = table;
        }

        /// <summary>
        /// What connect does once the port is open.
        /// </summary>
        public void connectToTable()
        {
            // Each read that init makes lands in the overrides below and so in the table; a
            // register missing from the table makes that read throw IOException.
            init();
        }

        protected override ushort[] ReadHoldingRegisters(ushort address, ushort modbusAddr, ushort len)
        {
            // The first argument is not used: modbusAddr is taken as the first register and len as
            // the count, and the request is logged as holding.
            return table.read("holding", modbusAddr, len);
        }

        protected override ushort[] ReadInputRegisters(ushort address, ushort modbusAddr, ushort len)
        {
            return table.read("input", modbusAddr, len);
        }

        protected override void WriteSingleRegister(ushort modbusAddr, ushort modbusReg, ushort value)
        {
            // Here modbusReg, not modbusAddr, is the register written, and the single value is
            // logged as a one-element write.
            table.write(modbusReg, new ushort[] { value });
        }

        protected override void WriteMultipleRegisters(ushort modbusAddr, ushort modbusReg, ushort[] arr)
        {
            table.write(modbusReg, arr);
        }
    }

    public static class Ui
    {
        public static T field<T>(object owner, string name)
        {
            // Looks up a non-public instance field on the object's runtime type and casts it to T.
            // A name that is not found makes GetField return null, so GetValue throws
            // NullReferenceException; a wrong T throws InvalidCastException.
            return (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Runs the action while a timer hands each window that opens meanwhile, other than
        /// those open before, to the handler (a modal dialog included).
        /// </summary>
        public static void withWindows(Action action, Action<Form> handler)
        {
            // A snapshot of the forms already open, so that only windows opened by the action
            // reach the handler.
            ArrayList before = new ArrayList(Application.OpenForms);
            // A Windows Forms timer ticks through the message loop on this thread, so it also
            // fires while a modal dialog's own loop runs inside the action.
            Timer timer = new Timer() { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                // Iterates over a copy because the handler may close forms, which changes
                // OpenForms. The form is added to before ahead of the handler call, so each window
                // is handled only once across later ticks.
                foreach (Form form in new ArrayList(Application.OpenForms))
                {
                    if (!before.Contains(form) && form.Visible)
                    {
                        before.Add(form);
                        handler(form);
                    }
                }
            };
            timer.Start();
            try
            {
                action();
                // Pumps messages for about 500 ms (ten sleeps of 50 ms) after the action, so a
                // window that opens late still gets a tick before the timer stops.
                for (int i = 0; i < 10; i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
        }

        /// <summary>
        /// Searches depth-first and preorder below parent, without testing parent itself, and
        /// returns the first match or null.
        /// </summary>
        public static Control find(Control parent, Func<Control, bool> match)
        {
            foreach (Control child in parent.Controls)
            {
                if (match(child))
                    return child;
                Control inner = find(child, match);
                if (inner != null)
                    return inner;
            }
            return null;
        }
    }
}
