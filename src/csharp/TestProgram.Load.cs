using System;
using System.IO;

namespace testprogram
{
    public partial class TestProgram
    {
        public int getItemCount() { return m_TestList.Count; }
        public void loadProgram(FileStream p_File) { throw new NotImplementedException("issue 4"); }
    }
}
