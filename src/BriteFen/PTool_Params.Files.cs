/*
 * Open, Save and Save As for encrypted test-program files. Opening hands the chosen file to
 * Preset. Saving writes the program to a plain file, encrypts it, deletes the plain copy and
 * returns the encrypted name. Save uses m_NewFileName, then m_FileName, and falls back to Save As
 * when both are empty.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace BriteFen
{
    public partial class PTool_Params
    {
        private void button_open_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFD = new OpenFileDialog();
            openFD.InitialDirectory = Module1.GetCurrentPath();
            openFD.Title = "Open test program";
            openFD.Filter = "Test program files (*.enc)|*.enc";
            DialogResult result = openFD.ShowDialog();
            // Raises this window and pumps pending messages so it repaints after the file dialog
            // closes.
            this.BringToFront(); Application.DoEvents();
            if (result == DialogResult.OK)
            {
                Preset(openFD.FileName);
                UpdateButton();
            }
            openFD.Dispose();
        }

        private void button_save_Click(object sender, EventArgs e)
        {
            // Each result replaces the name it came from, so later Saves reuse the returned
            // encrypted name.
            if (m_NewFileName.Length > 0)
                m_NewFileName = saveFile(m_NewFileName);
            else if (m_FileName.Length > 0)
                m_FileName = saveFile(m_FileName);
            else
                button_saveas_Click(sender, e);
        }

        private void button_saveas_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFD = new SaveFileDialog();
            saveFD.InitialDirectory = Module1.GetCurrentPath();
            saveFD.Title = "Save test program";
            saveFD.Filter = "Test program files (*.enc)|*.enc";
            DialogResult result = saveFD.ShowDialog();
            this.BringToFront(); Application.DoEvents();
            if (result == DialogResult.OK)
            {
                m_NewFileName = saveFile(saveFD.FileName);
            }
            saveFD.Dispose();
        }

        // Writes the program's XML beside the file, encrypted into "<name>.clth.enc"; returns that name.
        private String saveFile(String p_FileName)
        {
            String s_FileName = Module1.Dec_fileName(p_FileName);
            // When Dec_fileName yields nothing, "prog.enc" becomes "prog.enc.clth", and the method
            // returns "prog.enc.clth.enc".
            if (s_FileName.Length == 0)
                s_FileName = p_FileName + ".clth";
            // The name typed in the text box goes into the program before it is written.
            m_TestProgram.setProgramName(textBox_FileName.Text);
            FileStream fileStrm = new FileStream(s_FileName, FileMode.Create);
            m_TestProgram.saveProgram(fileStrm);
            fileStrm.Close();
            Module1.Encrypt_file(s_FileName);
            // Only the plain file is deleted. The encrypted file stays.
            File.Delete(s_FileName);
            return s_FileName + ".enc";
        }
    }
}
