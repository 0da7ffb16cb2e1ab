/*
 * Loads a parameter file into RandomAccessParameter objects, writes them into the device's RAM
 * group by group and optionally to flash, and compares a file with what the device holds.
 * loadConfig fills m_TabPages with the groups, and UpdateConfig writes the parameters page by page
 * in that order; with UpdateAll false it first runs CompareConfig and writes only if that
 * comparison fails. CompareConfig reads each parameter's bytes in 56 byte parts and turns both the
 * file value and the device bytes into the same text form through fileValue and deviceValue. It
 * then lets CompareXML judge two temporary files built from those texts. The methods return 100 on
 * success and a code from 990 to 999 on failure, which is also kept in m_ErrorCode.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using ct_device;

namespace testprogram.testitem
{
    // The parameter file (XML, or XMLS: the same encrypted by encrypt_XMLSFile_Crypto):
    //   <Parameters>
    //     <Header>text</Header>
    //     <Parameter Name="XMLS_ID1" Group="Identity" Address="0x0020" Type="1" Size="4" Value="0x20261210" />
    //     ...
    //   </Parameters>
    // Type is the UIType of writeRandomAccessParameter (1 hex, 2 integer, 3 boolean, 4 string, 6 base64;
    // 0 read only and 5 are neither written nor compared), Size its NbBytes; each Group is a tab page.
    // Calibration data, whatever its Group: the parameters within 0x0208 .. 0x021F that the touch items'
    // calibration writes (DX, DY, CALIBRATION_A[3], CALIBRATION_B[3], CALIBRATION_EN, AUTOCAL_GEN_CONF);
    // Compare with "Bypass Calib Data" (LowLimit 1) leaves them out.
    public partial class SetupConfig
    {
        /// <summary>
        /// UpdateAll true writes every parameter without comparing first. p_ToFlash both selects
        /// flash as the source of that comparison and stores RAM to flash after the writes.
        /// </summary>
        public int UpdateConfig(bool UpdateAll, bool p_ToFlash)
        {
            RandomAccessParameter[] parameters;
            int page;
            Module1.ConsoleShow("SetupConfig::UpdateConfig(bool, bool)");

            if (UpdateAll == false)
            {
                // When p_ToFlash is true, CompareConfig restores flash into RAM before comparing,
                // so the writes below start from the flash content.
                if (CompareConfig(p_ToFlash) == 100)
                {
                    SetRichText("Parameters are up to date", true);
                    return 100;
                }
                // A failed comparison is not an error here: its code and message are cleared
                // because the update goes on.
                m_ErrorCode = 0;
                m_ErrorMsg = "";
            }

            // The file is loaded again, which also rebuilds m_TabPages for the page loop.
            parameters = loadConfig();
            if (parameters == null)
                return 990;

            m_SelsatiaDevice.openRandomAccessParameters();
            // Pages are walked in the order loadConfig added them, up to the first unused "NA"
            // slot or 30 pages. A parameter is written only on the page of its Group, and types 0
            // and 5 are skipped. The first failed write ends the update with 991 and leaves the
            // earlier writes in RAM.
            for (page = 0; page < 30 && m_TabPages[page] != "NA"; page++)
            {
                SetRichText("Write " + m_TabPages[page] + " ...", true);
                foreach (RandomAccessParameter p in parameters)
                {
                    if (p.Group != m_TabPages[page] || p.UIType == 0 || p.UIType == 5)
                        continue;
                    if (m_SelsatiaDevice.writeRandomAccessParameter(p) == false)
                    {
                        m_ErrorCode = 991;
                        m_ErrorMsg = "Write Parameter Error";
                        return 991;
                    }
                    // UpToDate is set only on parameters that were actually written.
                    p.UpToDate = true;
                }
                SetProgress(1, 0);
            }

            if (p_ToFlash)
            {
                SetRichText("Store RAM to PFlash ...", true);
                if (m_SelsatiaDevice.PFlashOperation(flash.SetupConfigOpCode.OPCODE_WRITE_PFLASH) != 0)
                {
                    m_ErrorCode = 994;
                    m_ErrorMsg = "Write PFlash Error";
                    return 994;
                }
                // The reboot follows only a successful flash store, and only when m_LowLimit is 1.
                if (m_LowLimit == 1 && RebootDUT() == false)
                {
                    m_ErrorCode = 999;
                    m_ErrorMsg = "Timeout to Reboot Device";
                    return 999;
                }
            }
            return 100;
        }

        /// <summary>
        /// Returns 100 when the device matches the file and 993 when it differs. With p_Flash the
        /// flash content is compared instead of the current RAM, but RAM is overwritten with it.
        /// </summary>
        public int CompareConfig(bool p_Flash)
        {
            RandomAccessParameter[] parameters;
            string[] fileValues;
            string[] deviceValues;
            string refFile;
            string dutFile;
            byte[] data;
            bool same;
            int i;
            Module1.ConsoleShow("SetupConfig::CompareConfig()");

            parameters = loadConfig();
            if (parameters == null)
                return 990;

            m_SelsatiaDevice.openRandomAccessParameters();
            if (p_Flash)
            {
                // RAM = PFlash, then the parameters are read from RAM
                SetRichText("Restore PFlash to RAM ...", true);
                if (m_SelsatiaDevice.PFlashOperation(flash.SetupConfigOpCode.OPCODE_RESTORE_PFLASH) != 0)
                {
                    m_ErrorCode = 994;
                    m_ErrorMsg = "Read PFlash Error";
                    return 994;
                }
            }

            fileValues = new string[parameters.Length];
            deviceValues = new string[parameters.Length];
            for (i = 0; i < parameters.Length; i++)
            {
                // Both arrays start from the file's raw text, so a skipped parameter compares
                // equal in the two files.
                fileValues[i] = parameters[i].Value;
                deviceValues[i] = parameters[i].Value;
                // The calibration test checks whether [Address, Address + NbBytes) overlaps
                // 0x0208..0x021F. A 4 byte parameter at 0x0206 ends at 0x020A and is skipped,
                // while one at 0x0204 ends at 0x0208 and is compared.
                if (parameters[i].UIType == 0 || parameters[i].UIType == 5 || (m_LowLimit == 1 && parameters[i].Address < 0x0220 && parameters[i].Address + parameters[i].NbBytes > 0x0208))
                    continue;
                // A failed read of any parameter stops the comparison with 992 before any file is
                // written.
                data = readRandomAccessBytes(parameters[i].Address, parameters[i].NbBytes);
                if (data == null)
                {
                    m_ErrorCode = 992;
                    m_ErrorMsg = "Read Parameter Error";
                    return 992;
                }
                fileValues[i] = fileValue(parameters[i]);
                deviceValues[i] = deviceValue(parameters[i], data);
                // Each difference is logged as Name=device (file), but the result comes from
                // CompareXML below.
                if (fileValues[i] != deviceValues[i])
                {
                    m_LogContent = m_LogContent + parameters[i].Name + "=" + deviceValues[i] + " (" + fileValues[i] + ")" + Environment.NewLine;
                    m_Console = m_Console + parameters[i].Name + "=" + deviceValues[i] + " (" + fileValues[i] + ")" + Environment.NewLine;
                }
            }
            SetProgress(1, 0);

            // Both temporary names are built from the parameter file's name in the temp folder,
            // and both files are deleted as soon as CompareXML has returned.
            refFile = Path.Combine(Path.GetTempPath(), Path.GetFileName(m_StrValue) + ".ref.xml");
            dutFile = Path.Combine(Path.GetTempPath(), Path.GetFileName(m_StrValue) + ".dut.xml");
            saveConfig(refFile, parameters, fileValues);
            saveConfig(dutFile, parameters, deviceValues);
            same = CompareXML(refFile, dutFile);
            File.Delete(refFile);
            File.Delete(dutFile);

            if (same == false)
            {
                m_ErrorCode = 993;
                m_ErrorMsg = "Compare Parameter Error";
                return 993;
            }
            return 100;
        }

        // Reads the parameter file (StrValue): the parameters, the header, the groups as tab pages.
        private RandomAccessParameter[] loadConfig()
        {
            string fileName = null;
            RandomAccessParameter[] parameters = null;
            XmlDocument doc;
            XmlNodeList nodes;
            XmlElement e;
            int i;
            Module1.ConsoleShow("SetupConfig::loadConfig()");

            // The 30 tab page slots are reset to "NA" on every load, so no page of an earlier file
            // remains; AddPage then fills them from the groups.
            m_TabPages = new string[30];
            for (i = 0; i < 30; i++)
                m_TabPages[i] = "NA";
            m_HeaderInnerText = "";

            try
            {
                // Any failure while decrypting, loading or converting an attribute, such as a Type
                // or Size that does not parse, lands in the catch and leaves parameters null.
                fileName = decrypt_XMLSFile_Crypto(m_StrValue);
                doc = new XmlDocument();
                doc.Load(fileName);
                if (doc.DocumentElement["Header"] != null)
                    m_HeaderInnerText = doc.DocumentElement["Header"].InnerText;
                nodes = doc.DocumentElement.SelectNodes("Parameter");
                parameters = new RandomAccessParameter[nodes.Count];
                for (i = 0; i < nodes.Count; i++)
                {
                    e = (XmlElement)nodes[i];
                    parameters[i] = new RandomAccessParameter(e.GetAttribute("Name"), e.GetAttribute("Description"), e.GetAttribute("Group"), e.GetAttribute("SubGroup"),
                        (ushort)Module1.HexStr0x2Int(e.GetAttribute("Address")), Convert.ToUInt16(e.GetAttribute("Type")), Convert.ToUInt16(e.GetAttribute("Size")), e.GetAttribute("Value"));
                    AddPage(parameters[i].Group);
                }
            }
            catch (Exception)
            {
                parameters = null;
            }
            // the decrypted copy that decrypt_XMLSFile_Crypto writes beside an XMLS file
            if (File.Exists(m_StrValue + ".dec"))
                File.Delete(m_StrValue + ".dec");

            // A file without any Parameter element counts as unreadable too and returns 990.
            if (parameters == null || parameters.Length == 0)
            {
                m_ErrorCode = 990;
                m_ErrorMsg = "XMLS file unreadable";
                return null;
            }
            SetRichText(m_HeaderInnerText + " (" + parameters.Length.ToString() + " parameters)", true);
            m_SelsatiaDevice.RandomAccessParameters = parameters;
            return parameters;
        }

        // Writes a parameter file with the given values.
        private void saveConfig(string p_FileName, RandomAccessParameter[] p_Parameters, string[] p_Values)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement e;
            // Only the Header and the attributes Name, Group, Address, Type, Size and Value are
            // written, with Address as 0x plus 4 hex digits. Each value comes from p_Values at the
            // same index, not from the parameter itself.
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><Parameters></Parameters>");
            e = doc.CreateElement("Header");
            e.InnerText = m_HeaderInnerText;
            doc.DocumentElement.AppendChild(e);
            for (int i = 0; i < p_Parameters.Length; i++)
            {
                e = doc.CreateElement("Parameter");
                e.SetAttribute("Name", p_Parameters[i].Name);
                e.SetAttribute("Group", p_Parameters[i].Group);
                e.SetAttribute("Address", "0x" + p_Parameters[i].Address.ToString("X4"));
                e.SetAttribute("Type", p_Parameters[i].UIType.ToString());
                e.SetAttribute("Size", p_Parameters[i].NbBytes.ToString());
                e.SetAttribute("Value", p_Values[i]);
                doc.DocumentElement.AppendChild(e);
            }
            doc.Save(p_FileName);
        }

        // Random access read of p_NbBytes at p_Address, 56 bytes at a time.
        private byte[] readRandomAccessBytes(uint p_Address, int p_NbBytes)
        {
            byte[] data = new byte[p_NbBytes];
            byte[] part;
            int done;

            // The loop advances by the size of the last part: 130 bytes are read as 56, 56 and 18
            // at offsets 0, 56 and 112. Any failed part makes the whole read null, and 0 bytes
            // gives an empty array without any read.
            for (done = 0; done < p_NbBytes; done += part.Length)
            {
                part = new byte[Math.Min(56, p_NbBytes - done)];
                if (m_SelsatiaDevice.readRandomAccessParameter(p_Address + (uint)done, part) == false)
                    return null;
                Array.Copy(part, 0, data, done, part.Length);
            }
            return data;
        }

        // The file's value as writeRandomAccessParameter puts it in the device, written as deviceValue writes it
        // (a number it does not write stays as the file has it, which no device value equals).
        private string fileValue(RandomAccessParameter p)
        {
            string value = p.Value;
            // Texts longer than 56 bytes, except base64 ones, stay text and are only cut to what
            // fits after 6 bytes. With NbBytes 64, a value over 58 bytes keeps its first 29
            // characters.
            if (p.NbBytes > 56 && p.UIType != 6)
            {
                if (Encoding.BigEndianUnicode.GetByteCount(value) > p.NbBytes - 6)
                    value = value.Substring(0, (p.NbBytes - 6) >> 1);
                return value;
            }
            switch (p.UIType)
            {
                case 1:
                    if (p.NbBytes == 2)
                    {
                        UInt16 temp;
                        // Substring(2, 4) skips the 0x prefix; printing the number again as X4
                        // gives the same case and zero padding as deviceValue, so 0x00ff becomes
                        // 0x00FF.
                        if (!UInt16.TryParse(value.Substring(2, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out temp))
                            return value;
                        return "0x" + temp.ToString("X4");
                    }
                    else
                    {
                        // Any size other than 2 is read as 8 hex digits, matching deviceValue,
                        // which reads 4 bytes for such a size.
                        UInt32 temp;
                        if (!UInt32.TryParse(value.Substring(2, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out temp))
                            return value;
                        return "0x" + temp.ToString("X8");
                    }
                case 2:
                    if (p.NbBytes == 2)
                    {
                        UInt16 temp;
                        // Parsing and printing again drops leading zeros, so 0042 compares as 42.
                        if (!UInt16.TryParse(value, out temp))
                            return value;
                        return temp.ToString();
                    }
                    else
                    {
                        UInt32 temp;
                        if (!UInt32.TryParse(value, out temp))
                            return value;
                        return temp.ToString();
                    }
                case 3:
                    // Only the exact text 0x0001 means true; any other value, including 0x1 or 1,
                    // compares as 0x0000.
                    return (value == "0x0001") ? "0x0001" : "0x0000";
                case 4:
                    // The same cut as for the long form, here counted in Unicode, since
                    // deviceValue decodes this type as Unicode from byte 4.
                    if (Encoding.Unicode.GetByteCount(value) > p.NbBytes - 6)
                        value = value.Substring(0, (p.NbBytes - 6) >> 1);
                    return value;
                case 6:
                    // Padding with A, which stands for zero bits, lets a base64 text of any length
                    // decode; the bytes are then cut or zero-filled to NbBytes. For example, AQID
                    // with NbBytes 4 gives 01 02 03 00, written as AQIDAA==.
                    while ((value.Length % 4) != 0)
                        value = value + "A";
                    byte[] bytes = Convert.FromBase64String(value);
                    Array.Resize(ref bytes, p.NbBytes);
                    return Convert.ToBase64String(bytes);
            }
            return value;
        }

        // The value read from the device (p_Data: p.NbBytes bytes), written as the parameter file writes it.
        private string deviceValue(RandomAccessParameter p, byte[] p_Data)
        {
            uint word;
            string text;
            if (p.NbBytes > 56 && p.UIType != 6)
            {
                // Long texts are decoded as big-endian UTF-16 from byte 4 over an even count of
                // bytes and cut at the first NUL, so the zero fill is not part of the value.
                text = Encoding.BigEndianUnicode.GetString(p_Data, 4, (p.NbBytes - 4) & ~1);
                return text.IndexOf('\0') >= 0 ? text.Substring(0, text.IndexOf('\0')) : text;
            }
            switch (p.UIType)
            {
                case 1:
                case 2:
                    // big endian, 2 or 4 bytes
                    if (p.NbBytes == 2)
                        word = (uint)((p_Data[0] << 8) | p_Data[1]);
                    else
                        word = (uint)((p_Data[0] << 24) | (p_Data[1] << 16) | (p_Data[2] << 8) | p_Data[3]);
                    if (p.UIType == 2)
                        return word.ToString();
                    return "0x" + word.ToString(p.NbBytes == 2 ? "X4" : "X8");
                case 3:
                    // Only the low byte of the big-endian word decides: 00 01 reads as true, and
                    // 01 00 reads as false.
                    return (p_Data[1] == 1) ? "0x0001" : "0x0000";
                case 4:
                    text = Encoding.Unicode.GetString(p_Data, 4, (p.NbBytes - 4) & ~1);
                    return text.IndexOf('\0') >= 0 ? text.Substring(0, text.IndexOf('\0')) : text;
                case 6:
                    byte[] bytes = (byte[])p_Data.Clone();
                    if (p.NbBytes > 56)
                    {
                        // the long form is sent with the bytes of each word swapped
                        for (int j = 0; j < bytes.Length - 1; j += 2)
                        {
                            byte b = bytes[j];
                            bytes[j] = bytes[j + 1];
                            bytes[j + 1] = b;
                        }
                    }
                    // Short base64 values are encoded from the bytes as read; in a long one, an
                    // odd last byte keeps its place.
                    return Convert.ToBase64String(bytes);
            }
            // An unknown type gives back the file value, which fileValue also returns, so the two
            // compare equal.
            return p.Value;
        }
    }
}
