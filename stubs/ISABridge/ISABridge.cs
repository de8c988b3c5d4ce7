// Stand-in for the board's ISA bridge device, which these machines lack: it only keeps the share
// memory state that EnableShareMemory switches.
namespace Gigabyte.ComputerSystemHardware.PCI.ISABridge
{
    public class ISABridgeBase
    {
        private bool m_bShareMemoryEnabled = true;

        public bool EnableShareMemory(bool bEnable, out bool pPreviousEnableStatus)
        {
            pPreviousEnableStatus = m_bShareMemoryEnabled;
            m_bShareMemoryEnabled = bEnable;
            return true;
        }
    }

    public class ISABridgeManagement : ISABridgeBase
    {
        public static readonly ISABridgeManagement Instance = new ISABridgeManagement();

        public bool IsSupported
        {
            get { return true; }
        }
    }
}
