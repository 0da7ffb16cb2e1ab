using System;

namespace testprogram.testitem
{
    public partial class DrawBar : TestItem
    {
        public DrawBar(TestItem p_TestItem) :
            base(p_TestItem)
        {
            bool isDone = false;
            try
            {
                SetupDesc(p_TestItem.SubType);
                isDone = true;
            }
            finally
            {
                if (!isDone)
                    base.Dispose(true);
            }
        }
        public DrawBar(uint p_SubType, TestItem p_TestItem) :
            base(p_SubType, p_TestItem)
        {
            bool isDone = false;
            try
            {
                SetupDesc(p_SubType);
                isDone = true;
            }
            finally
            {
                if (!isDone)
                    base.Dispose(true);
            }
        }
        public DrawBar(uint p_SubType, int p_Position, string p_TestName, ct_device.SelsatiaDevice p_SelsatiaDevice) :
            base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            bool isDone = false;
            try
            {
                SetupDesc(p_SubType);
                isDone = true;
            }
            finally
            {
                if (!isDone)
                    base.Dispose(true);
            }
        }
        public DrawBar(uint p_SubType, int p_Position, string p_TestName) :
            base(p_SubType, p_Position, p_TestName)
        {
            bool isDone = false;
            try
            {
                SetupDesc(p_SubType);
                isDone = true;
            }
            finally
            {
                if (!isDone)
                    base.Dispose(true);
            }
        }
        public DrawBar(uint p_SubType, int p_Position) :
            base(p_SubType, p_Position)
        {
            bool isDone = false;
            try
            {
                SetupDesc(p_SubType);
                isDone = true;
            }
            finally
            {
                if (!isDone)
                    base.Dispose(true);
            }
        }
        public DrawBar(uint p_SubType) :
            base(p_SubType)
        {
            bool isDone = false;
            try
            {
                SetupDesc(p_SubType);
                isDone = true;
            }
            finally
            {
                if (!isDone)
                    base.Dispose(true);
            }
        }

        public void SetupDesc(uint p_SubType)
        {
            m_XML_TestType = "DrawBar";
            m_SubType = p_SubType;
            m_enConsole = true;
            m_enLog = true;
        }

        public override void Execute()
        {
            throw new NotImplementedException("issue 7");
        }
        public IntPtr WindowHandle;
    }
}
