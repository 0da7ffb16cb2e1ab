/*
 * Runs one configuration step on a device, chosen by its sub type: write every parameter to flash,
 * compare every parameter against flash, or write them to RAM only. It also supplies file helpers
 * for that work. Each constructor passes its arguments to the base test item and then calls
 * SetupDesc, which sets the names, description and logging flags from the sub type. Execute checks
 * the device and opens the debug interface if needed. It then sends the request to UpdateConfig or
 * CompareConfig and turns a score of 100 into PASS. Helpers compare two files byte by byte,
 * reserve tab page slots, copy strings into native values, and decrypt or encrypt configuration
 * files with DES ciphers.
 */
using System;
using System.Windows.Forms;
using testprogram;
using ct_ccg_device;
using ct_device;
using System.IO;
using System.Security.Cryptography;

namespace testprogram.testitem
{
    public partial class SetupConfig : TestItem
    {
        //For Flash (SetupConfig) only
        public System.Windows.Forms.DataGridView[] m_arrayDGV = null;
        public System.Windows.Forms.DataGridView[] m_arrayRandom = null;
        /// <summary>
        /// AddPage reads the first 30 entries of this array, so it must hold at least that many.
        /// Free slots are marked "NA".
        /// </summary>
        public string[] m_TabPages;
        public string m_HeaderInnerText;
        private string m_ProgramPath;
        private bool m_Chk_XMLSID = false;
        //End For Flash (SetupConfig) only

        public SetupConfig(TestItem p_TestItem)
            : base(p_TestItem)
        {
            // If SetupDesc throws, the caller never receives the object and cannot dispose it, so
            // the base is disposed here before the exception is rethrown.
            try
            {
                SetupDesc(p_TestItem.SubType);
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Same as the first constructor, but the sub type comes from the parameter rather than
        /// from the template item.
        /// </summary>
        public SetupConfig(UInt32 p_SubType, TestItem p_TestItem)
            : base(p_SubType, p_TestItem)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }
        public SetupConfig(UInt32 p_SubType, int p_Position, string p_TestName, SelsatiaDevice p_SelsatiaDevice)
            : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        public SetupConfig(UInt32 p_SubType, int p_Position, string p_TestName)
            : base(p_SubType, p_Position, p_TestName)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        public SetupConfig(UInt32 p_SubType, int p_Position)
            : base(p_SubType, p_Position)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        public SetupConfig(UInt32 p_SubType)
            : base(p_SubType)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        // Protected implementation of Dispose pattern.
        protected override void Dispose(bool disposing)
        {
            // This class keeps nothing of its own to release, so both branches only pass the flag
            // on to the base.
            if (disposing)
            {
                base.Dispose(true);
            }
            else
            {
                base.Dispose(false);
            }
        }

        //***************************************
        //
        // Setup for each type of SetupConfig
        //
        //***************************************

        public void SetupDesc(UInt32 p_SubType)
        {
            Module1.ConsoleShow("SetupConfig::SetupDesc()");
            m_XML_TestType = "SetupConfig";

            // A sub type other than Flash, Compare or RAM leaves the test name, type and
            // description unchanged. The sub type is still recorded and console and log output are
            // still enabled.
            if (p_SubType == (uint)t_SetupConfig_Type.Flash)
            {
                m_XML_TestName = "Program Flash (XMLS)";
                m_Type = "SetupConfig\t: Program Flash (XMLS)";
                m_Description = "Program Flash (All parameters in Flash) is intended to program all parameters in flash";
            }
            else if (p_SubType == (uint)t_SetupConfig_Type.Compare)
            {
                m_XML_TestName = "Compare Flash (XMLS)";
                m_Type = "SetupConfig\t: Compare Flash (XMLS)";
                m_Description = "Compare Flash (All parameters in Flash) is intended to compare all parameters in flash";
            }
            else if (p_SubType == (uint)t_SetupConfig_Type.RAM)
            {
                m_XML_TestName = "Program RAM (XMLS)";
                m_Type = "SetupConfig\t: Program RAM (XMLS)";
                m_Description = "Program RAM (All parameters in RAM) is intended to program all parameters in RAM";
            }

            m_SubType = p_SubType;
            m_enConsole = true;
            m_enLog = true;
        }

        //***************************************
        //
        // Virtual function for child thread - start
        //
        //***************************************

        public override void Execute()
        {
            Module1.ConsoleShow("SetupConfig::Execute()");
            ResetProgress(1, 14);//for progress bar

            m_ErrorCode = 0;
            m_ErrorMsg = "";

            SetProgress(1, 100);//for progress bar

            // When the device check fails, the error is reported and the progress bar filled
            // before returning. This happens before the debug interface is touched or the start
            // event is raised, so no stop event follows either.
            if (CheckDevice() == false)
            {
                m_ErrorCode = (uint)t_ErrorCode.ERROR_OPEN_DEVICE;
                m_ErrorMsg = "Open Device Error";

                FullProgress();
                return;
            }

            // check whether debug interface open
            bool boolIsDiOpen = m_SelsatiaDevice.DebugInterfaceOpen;
            // The interface is started whatever the earlier state, because the commands below need
            // it. The state read just above lets the end of Execute close it only if it was closed
            // before this call.
            m_SelsatiaDevice.ControllerStartDebugInterface();

            // Send start event
            raise_EventStartRun(this, EventArgs.Empty);
            Module1.Sleep(200);//waiting until device setting completely

            // ****Execute these command***************************
            if (m_SubType == (uint)t_SetupConfig_Type.Flash)
            {
                SetRichText("XMLS Update to Flash ...", true);
                // A low limit of 2 calls UpdateConfig(false), which, by its trailing comment,
                // compares first and writes only where needed. Any other value forces a full write
                // to flash.
                if (m_LowLimit == 2)
                    m_Result = UpdateConfig(false);	///<Compare and Update if need.
                else
                    m_Result = UpdateConfig(true);	///<Update to Flash Always!
            }
            else if (m_SubType == (uint)t_SetupConfig_Type.Compare)
            {
                SetRichText("XMLS Compare from Flash ...", true);
                m_Result = CompareConfig(true);// Compare Flash only
            }
            else if (m_SubType == (uint)t_SetupConfig_Type.RAM)
            {
                SetRichText("XMLS Update to RAM only ...", true);
                // RAM mode passes false as the second flag, the one the single-argument
                // UpdateConfig overload always sets to true.
                m_Result = UpdateConfig(true, false);
            }
            // ****End of executed command***************************            

            //Set Test Item Result
            if (m_Result == 100)
                m_TestState = t_TState.PASS;
            else
                m_TestState = t_TState.FAIL;

            // The score is cleared once it has become PASS or FAIL. For example, 100 gives PASS,
            // while 99 or 0 gives FAIL.
            m_Result = 0;

            if (!boolIsDiOpen)  // Close debug interface if debug interface initially closed
                m_SelsatiaDevice.ControllerStopDebugInterface();

            FullProgress();//for progress bar
            // The stop event is raised only on the path that raised the start event above.
            raise_EventStopRun(this, EventArgs.Empty);
        }

        //***************************************
        //
        // Setup for each type of SetupConfig
        //
        //***************************************

        public int UpdateConfig(bool UpdateAll)
        {
            Module1.ConsoleShow("SetupConfig::UpdateConfig()");
            // Sets the second flag to true, so writes through this overload target flash.
            // Execute's RAM branch calls the two-argument form directly with false.
            return UpdateConfig(UpdateAll, true);
        }

        // *****************************************
        // Source => String, Full path
        // NewCreate => Full path
        // *****************************************
        public bool CompareXML(string Source, string NewCreate)
        {
            Module1.ConsoleShow("SetupConfig::CompareXML()");
            // ErrorCode moves from 101 to 102 to 100 as each stage passes, and the method returns
            // true only if it ends at 100. The codes 990, 992 and 993 mark an unreadable
            // reference, an unreadable second file and a byte mismatch.
            int ErrorCode = 0;
            FileStream Reference = null;
            FileStream Dut = null;

            int refbyte, dutbyte;

            // FileMode.Open throws on a missing file, so that case leaves the method as an
            // exception rather than reaching the CanRead checks. If opening the second file
            // throws, the first is closed before the exception is rethrown.
            Reference = new FileStream(@Source, FileMode.Open);
            try
            {
                Dut = new FileStream(@NewCreate, FileMode.Open);
            }
            catch (Exception)
            {
                Reference.Close();
                throw;
            }

            if (Reference.CanRead)
            {
                try
                {
                    ErrorCode = 101;
                }
                catch (Exception Ex)
                {
                    MessageBox.Show(Ex.Message, "Corrupted file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            else
            {
                ErrorCode = 990;
                MessageBox.Show("The file " + Reference + " was not found");
            }


            if (ErrorCode == 101)
            {
                if (Dut.CanRead)
                {
                    try
                    {
                        ErrorCode = 102;
                    }
                    catch (Exception Ex)
                    {
                        MessageBox.Show(Ex.Message, "Corrupted file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                else
                {
                    ErrorCode = 992;
                    MessageBox.Show("The file " + Dut + " was not found");
                }
            }


            SetProgress(1, 100);
            // The comparison runs only when both streams were readable; otherwise ErrorCode stays
            // at 990 or 992 and the method returns false.
            if (ErrorCode == 102)
            {
                try
                {
                    ErrorCode = 100;
                    // ReadByte returns -1 at end of stream. The loop goes on while either file
                    // still has data, and a shorter file yields -1 against a real byte, which
                    // counts as a mismatch. For example, with files of 3 and 4 bytes sharing the
                    // first 3, the fourth read gives -1 against a byte, so ErrorCode becomes 993.
                    do
                    {
                        refbyte = Reference.ReadByte();
                        dutbyte = Dut.ReadByte();

                        if (refbyte != dutbyte)
                        {
                            ErrorCode = 993;
                            break;
                        }
                    }
                    while (refbyte != (-1) || dutbyte != (-1));
                }
                catch (Exception Ex)
                {
                    MessageBox.Show(Ex.Message, "Compare file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Reference.Close();
                    Dut.Close();
                    return false;

                }
            }

            SetProgress(1, 100);

            // If memory is necessary to free.
            if (Reference != null)
                Reference.Close();
            if (Dut != null)
                Dut.Close();

            if (ErrorCode == 100)
                return true;
            else 
                return false;
        }

        /// <summary>
        /// Returns the index of a slot already holding the name. Otherwise it stores the name in
        /// the lowest "NA" slot among the first 30 and returns that index, or -1 when neither
        /// exists. For example, with slots A, NA, B, NA, ..., the name B returns 2, while C is
        /// stored at 1 and returns 1.
        /// </summary>
        public int AddPage(string p_PageName)
        {
            int j = 0;
            int iDestination = -1;
            for (j = 0; j < 30; j++)
            {
                // The match test comes before the free-slot test, so an existing name is found
                // even when it sits after a free slot.
                if (m_TabPages[j] == p_PageName) // page exist, exit now.
                    return j;
                else if (m_TabPages[j] == "NA" && iDestination == -1)
                    iDestination = j;
            }

            if (iDestination < 0)
            {
                return -1; // these is no more space for the tabname to move in.
            }
            else
            {
                if (iDestination == -1)
                    iDestination = 0;

                m_TabPages[iDestination] = p_PageName;
                return iDestination;
            }
        }

        public unsafe void MarshalString(string s, Native.NativeValue* os)
        {
            // The string is copied into an unmanaged ANSI buffer and handed to
            // Module1.AssignString. The buffer is freed before this method returns, so
            // AssignString has to copy the characters rather than keep the pointer.
            System.IntPtr ptr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(s);

            sbyte* newsz = (sbyte*)ptr.ToPointer();

            // place to buffer
            Module1.AssignString(os, newsz);
            // release resources after done
            ptr = new System.IntPtr(newsz);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
        }

        public string ProgramPath
        {
            get
            {
                return m_ProgramPath;
            }
            set
            {
                m_ProgramPath = value;
            }
        }

        public string decrypt_XMLSFile(string p_EncryptedFilePath)
        {
            Module1.ConsoleShow("SetupConfig::decrypt_XMLSFile()");
            String tmpDecryptedFilePath = null;
            // The extension is compared in lower case, so .XMLS also counts. Any other file is
            // returned unchanged, letting callers pass plain files straight through.
            if (Path.GetExtension(@p_EncryptedFilePath).ToLower() != ".xmls")
            {
                return p_EncryptedFilePath;
            }
            // The decrypted copy is written to C:\temp under the input's file name with .tmp
            // appended; for example, cfg.xmls becomes C:\temp\cfg.xmls.tmp. That folder must
            // already exist, or creating the output stream throws.
            FileStream fin = new FileStream(@p_EncryptedFilePath, FileMode.Open, FileAccess.Read);
            /// <summary>
            /// This is the output File after decrypt.
            /// </summary>
            tmpDecryptedFilePath = "C:\\temp\\" + Path.GetFileName(@p_EncryptedFilePath) + ".tmp";
            // FileMode.Create replaces any earlier copy with the same name, so repeated runs
            // overwrite the previous result.
            FileStream fout = new FileStream(tmpDecryptedFilePath, FileMode.Create, FileAccess.Write);

            byte[] key1 = {
                         (byte)0x12,(byte)0x6F,(byte)0x2A,(byte)0x29,
                         (byte)0xF3,(byte)0xA8,(byte)0x84,(byte)0x94,
                         (byte)0xCB,(byte)0xC8,(byte)0x84,(byte)0xE6,
                         (byte)0x71,(byte)0x5F,(byte)0x75,(byte)0x48
                     };

            // initialization vector  
            byte[] iv = new byte[10]{
                                  0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00     // Initial Value Vector
                              };

            // Initialized the object TripleDES for Decryption.  
            TripleDESCryptoServiceProvider desDecrypt = new TripleDESCryptoServiceProvider();
            // The file is read through a Triple DES decryptor built from the key and IV above.
            // Bytes come out of this stream already decrypted.
            CryptoStream cryDecrypt = new CryptoStream(fin, desDecrypt.CreateDecryptor(key1, iv), CryptoStreamMode.Read);

            // Written the decrypted file.  
            byte[] temp = new byte[1];
            int readbyte;
            BinaryWriter bwOut = new BinaryWriter(fout);
            // The loop reads one byte at a time. A Read that returns 0 means the cipher stream is
            // finished and ends the loop; temp.Length equals the bytes read whenever a byte is
            // written.
            for (; ; )
            {
                try
                {
                    readbyte = cryDecrypt.Read(temp, 0, temp.Length);
                    if (readbyte > 0)
                    {
                        bwOut.Write(temp, 0, temp.Length);
                    }
                }
                catch (Exception e)
                {
                    /* read error */
                    bwOut.Close();
                    fin.Close();
                    fout.Close();
                    // A decryption failure, such as invalid padding at the end of the data, closes
                    // the writer and both file streams, then rethrows with the message wrapped.
                    throw new Exception("Read failed with error: " + e.Message);
                }
                if (readbyte == 0)
                    break;
            }
            bwOut.Close();
            cryDecrypt.Close();
            fin.Close();
            fout.Close();
            return tmpDecryptedFilePath;
        }

        /// <summary>
        /// Uses the same .xmls pass-through rule as decrypt_XMLSFile, but decrypts with single DES.
        /// The output goes next to the input with .dec appended, so cfg.xmls becomes cfg.xmls.dec.
        /// </summary>
        public string decrypt_XMLSFile_Crypto(string p_EncryptedFilePath)
        {
            Module1.ConsoleShow("SetupConfig::decrypt_XMLSFile_Crypto()");
            // decide the input file from function parameter
            if (Path.GetExtension(@p_EncryptedFilePath).ToLower() != ".xmls")
            {
                return p_EncryptedFilePath;
            }
            // encrypt_XMLSFile_Crypto uses these same key and IV bytes, so files it writes can be
            // decrypted here.
            byte[] KEYBytes = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };  //8 bytes long= 64 bits
            byte[] IVBytes = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09 };

            string inputFile = p_EncryptedFilePath;
            string outputfile = p_EncryptedFilePath + ".dec";

            CryptoStream cs = null;
            FileStream fsIn = null;
            // The outer catch turns every failure below, including the wrapped messages, into a
            // null return instead of an exception.
            try
            {
                try
                {

                    fsIn = new FileStream(inputFile, FileMode.Open, FileAccess.Read);
                }
                catch (Exception E)
                {
                    throw new Exception("Failed to create/open filestream with error: " + E.Message);
                }
                try
                { // You must use System.Security.Cryptography.DES.
                    System.Security.Cryptography.DES desCryptoServiceProvider = new DESCryptoServiceProvider();
                    cs = new CryptoStream(fsIn, desCryptoServiceProvider.CreateDecryptor(KEYBytes, IVBytes), CryptoStreamMode.Read);
                }
                catch (Exception E)
                {
                    fsIn.Close();
                    throw new Exception("Failed to create DES Symmetric CryptoStream with error: " + E.Message);
                }


                // FileMode.Create overwrites any earlier .dec file of the same name.
                FileStream fsOut = new FileStream(outputfile, FileMode.Create);
                BinaryWriter bwOut = new BinaryWriter(fsOut);
                byte[] temp = new byte[1];

                for (; ; )
                {
                    int readbyte = 0;
                    try
                    {
                        readbyte = cs.Read(temp, 0, temp.Length);
                        if (readbyte > 0)
                        {
                            bwOut.Write(temp, 0, temp.Length);
                        }
                    }
                    catch (Exception E)
                    {
                        /* read error */
                        bwOut.Close();
                        throw new Exception("Read failed with error: " + E.Message);
                    }
                    if (readbyte == 0)
                        break;
                }
                bwOut.Close();
                fsOut.Close();
            }
            catch (Exception)
            {
                // no decrypted file: the caller gets no path
                if (fsIn != null)
                    fsIn.Close();
                return null;
            }

            // The crypto stream is closed only on success. Closing it also closes the input file
            // stream it wraps.
            if (cs != null)
                cs.Close();
            return outputfile;
        }


        // *****************************************
        // Encrypt 
        // *****************************************
        public bool encrypt_XMLSFile_Crypto(string p_DecryptedFilePath, string p_OutputFilePath)
        {
            // Encrypts the plain file with DES into p_OutputFilePath, then deletes the plain input
            // on both success and failure. Returns false, after writing the error message to the
            // console, when any step fails.
            Module1.ConsoleShow("SetupConfig::encrypt_XMLSFile_Crypto()");
            byte[] KEYBytes = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };  //8 bytes long= 64 bits
            byte[] IVBytes = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09 };
            string inputFile = p_DecryptedFilePath;
            string outputfile = p_OutputFilePath;

            CryptoStream cs = null;
            FileStream fsOut = null;
            try
            {
                try
                {
                    // The output is opened before the input, and the DES encryptor wraps it in
                    // write mode. Each plain byte written to the crypto stream is encrypted on its
                    // way to the file.
                    fsOut = new FileStream(outputfile, FileMode.Create, FileAccess.Write);
                }
                catch (Exception E)
                {
                    throw new Exception("Failed to create/open filestream with error: " + E.Message);
                }
                try
                {
                    System.Security.Cryptography.DES desCryptoServiceProvider = new DESCryptoServiceProvider();
                    cs = new CryptoStream(fsOut, desCryptoServiceProvider.CreateEncryptor(KEYBytes, IVBytes), CryptoStreamMode.Write);
                }
                catch (Exception E)
                {
                    fsOut.Close();
                    throw new Exception("Failed to create DES Symmetric CryptoStream with error: " + E.Message);
                }

                FileStream fsIn = new FileStream(inputFile, FileMode.Open);
                BinaryReader brIn = new BinaryReader(fsIn);
                byte[] temp = new byte[1];
                int readbyte = 0;
                for (; ; )
                {
                    try
                    {
                        // BinaryReader.Read returns 0 once the input is used up, which ends the
                        // loop below.
                        readbyte = brIn.Read(temp, 0, temp.Length);
                        if (readbyte > 0)
                        {
                            cs.Write(temp, 0, temp.Length);
                        }

                    }
                    catch (EndOfStreamException)
                    {
                    }
                    catch (Exception E)
                    {
                        /* read error */
                        brIn.Close();
                        throw new Exception("Write failed with error: " + E.Message);
                    }
                    if (readbyte == 0)
                        break;
                }
                brIn.Close();
                fsIn.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                if (fsOut != null)
                    fsOut.Close();
                File.Delete(p_DecryptedFilePath);
                return false;
            }
            // Closing the crypto stream writes the final padded block and closes the output file.
            // The encrypted file is incomplete until this runs, so it must come before returning
            // true.
            cs.Close();
            File.Delete(p_DecryptedFilePath);
            return true;

        }
    }

}
