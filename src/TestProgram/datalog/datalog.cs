/*
 * Writes a text log file. After a file name is given to the constructor or to setFileName, Open
 * creates or appends to the file, each Write adds one line, and Close or Dispose releases the
 * writer.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace testprogram.datalog
{
    public class Datalog : IDisposable
    {
        private StreamWriter m_DlogWriter;
        private string m_FileName;

        public Datalog(string p_FileName)
        {
            m_FileName = p_FileName;
        }

        public Datalog()
            : base()
        {

        }

        public void setFileName(string p_FileName)
        {
            m_FileName = p_FileName;
        }

        public bool Open()
        {
            try
            {
                // Append mode keeps existing lines and creates a missing file; ASCII encoding
                // turns any non-ASCII character into a question mark.
                m_DlogWriter = new StreamWriter(m_FileName, true, Encoding.ASCII);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "P-Tool: Error in opening datalog file", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // The failure is reported both in a message box and by returning false, and
                // m_DlogWriter is left without a writer, so Write and Close need an Open that
                // returned true.
                return false;
            }

            return true;
        }

        public bool Close()
        {
            m_DlogWriter.Close();
            return true;
        }

        public bool Write(string p_Input)
        {
            m_DlogWriter.WriteLine(p_Input);
            // Flushing after every line puts each entry on disk before Close is reached.
            m_DlogWriter.Flush();
            return true;
        }

        public string FileName
        {
            get
            {
                return m_FileName;
            }
        }

        protected virtual void Dispose(bool p_Disposing)
        {
            if (p_Disposing)
            {
                // Indicate that the instance has been disposed.
                if (m_DlogWriter != null)
                    m_DlogWriter.Close();
                // Clearing the reference lets Dispose run again without closing the writer twice.
                m_DlogWriter = null;
            }
        }

        public void Dispose()
        {
            // Dispose of the managed and unmanaged resources.
            Dispose(true);

            // Tell the garbage collector that the object doesn't require any
            // cleanup when collected.
            GC.SuppressFinalize(this);
        }
    }
}
