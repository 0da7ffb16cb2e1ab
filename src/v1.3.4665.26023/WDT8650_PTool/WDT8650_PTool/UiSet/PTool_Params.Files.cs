using System;

namespace BriteFen
{
    public partial class PTool_Params
    {
        private void button_open_Click(object sender, EventArgs e) { throw new NotImplementedException("issue 4"); }
        private void button_save_Click(object sender, EventArgs e) { throw new NotImplementedException("issue 4"); }
        private void button_saveas_Click(object sender, EventArgs e) { throw new NotImplementedException("issue 4"); }
    }
}
