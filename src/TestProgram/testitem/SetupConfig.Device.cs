using System;

namespace testprogram.testitem
{
    public partial class SetupConfig
    {
        public int UpdateConfig(bool UpdateAll, bool p_ToFlash) { throw new NotImplementedException("issue 5"); }
        public int CompareConfig(bool p_Flash) { throw new NotImplementedException("issue 5"); }
    }
}
