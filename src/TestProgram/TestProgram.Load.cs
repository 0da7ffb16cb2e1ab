/*
 * Rebuilds the test list from an XML program file. The list is cleared, the document is parsed,
 * the program name is taken from the root element's name attribute, and each TestItem element is
 * turned into an item of the class its TestType names. loadItem then copies the shared settings
 * onto each new item: the console and log switches, the limits and StrValue. Items are appended in
 * file order, so they get positions 0, 1, 2 and so on.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using testprogram.testitem;

namespace testprogram
{
    public partial class TestProgram
    {
        public int getItemCount()
        {
            return m_TestList.Count;
        }

        // Reads back what saveProgram writes; each item is hooked as addAfterTestItem does.
        public void loadProgram(FileStream p_File)
        {
            XmlDocument doc = new XmlDocument();

            Module1.ConsoleShow("TestProgram::loadProgram()");

            // The list is cleared before parsing, so a file that fails to parse leaves the program
            // empty rather than keeping the previous items.
            clearTestList();
            try
            {
                doc.Load(p_File);
            }
            catch (XmlException ex)
            {
                MessageBox.Show(ex.Message, "Corrupted file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            setProgramName(doc.DocumentElement.GetAttribute("name"));

            foreach (XmlElement node in doc.DocumentElement.GetElementsByTagName("TestItem"))
            {
                string type = node["TestType"].InnerText;
                string name = node["TestName"].InnerText;
                // SubType is optional and defaults to 0; when present it must parse as an unsigned
                // integer.
                uint sub = (node["SubType"] != null) ? Convert.ToUInt32(node["SubType"].InnerText) : 0;
                // The position is the current count, because each item is appended before the next
                // is built: the first gets 0, the second 1, and so on.
                int pos = getItemCount();

                switch (type)
                {
                    case "ConnectDevice": addAfterTestItem(-1, loadItem(new ConnectDevice(sub, pos, name), node)); break;
                    case "DeviceInfo": addAfterTestItem(-1, loadItem(new DeviceInfo(sub, pos, name), node)); break;
                    case "SetupPIDVID": addAfterTestItem(-1, loadItem(new SetupPIDVID(sub, pos, name), node)); break;
                    case "SetupConfig": addAfterTestItem(-1, loadItem(new SetupConfig(sub, pos, name), node)); break;
                    case "ProgFlash": addAfterTestItem(-1, loadItem(new ProgFlash(sub, pos, name), node)); break;
                    case "TouchPanel": addAfterTestItem(-1, loadItem(new TouchPanel(sub, pos, name), node)); break;
                    case "PanelShift": addAfterTestItem(-1, loadItem(new PanelShift(sub, pos, name), node)); break;
                    case "DrawBar": addAfterTestItem(-1, loadItem(new DrawBar(sub, pos, name), node)); break;
                    // All three OpenShort names build the same class; its SetupDesc derives the
                    // shown type again from the SubType, e.g. 21 gives OpenShort_Cell.
                    case "OpenShort":
                    case "OpenShort_Adv":
                    case "OpenShort_Cell": addAfterTestItem(-1, loadItem(new OpenShort(sub, pos, name), node)); break;
                    case "NoiseTest":
                    case "NoiseTest_Adv": addAfterTestItem(-1, loadItem(new NoiseTest(sub, pos, name), node)); break;
                    // An unknown TestType still loads, as a plain TestItem.
                    default: addAfterTestItem(-1, loadItem(new TestItem(sub, pos, name), node)); break;
                }
            }
        }

        /// <summary>
        /// EnableConsole and EnableLog must be present. LowLimit, HighLimit and StrValue are read
        /// only as a group, keyed on LowLimit, so an item saved without them keeps the values its
        /// constructor set.
        /// </summary>
        private static T loadItem<T>(T p_Item, XmlElement p_Node) where T : TestItem
        {
            p_Item.setEnConsole(Convert.ToBoolean(p_Node["EnableConsole"].InnerText));
            p_Item.setEnLog(Convert.ToBoolean(p_Node["EnableLog"].InnerText));
            if (p_Node["LowLimit"] != null)
            {
                p_Item.setLowLimit(Convert.ToDouble(p_Node["LowLimit"].InnerText));
                p_Item.setHighLimit(Convert.ToDouble(p_Node["HighLimit"].InnerText));
                p_Item.setStrValue(p_Node["StrValue"].InnerText);
            }
            return p_Item;
        }
    }
}
