// Stand-in for the board's ISA bridge device, which these machines lack: it only keeps the share
// memory state that EnableShareMemory switches.
namespace Gigabyte.ComputerSystemHardware.PCI.ISABridge
{
    public class ISABridgeManagement
    {
        public static readonly ISABridgeManagement Instance = new ISABridgeManagement();

        private bool m_bShareMemoryEnabled = true;

        public bool EnableShareMemory(bool bEnable, out bool pPreviousEnableStatus)
        {
            pPreviousEnableStatus = m_bShareMemoryEnabled;
            m_bShareMemoryEnabled = bEnable;
            return true;
        }

        public bool IsSupported
        {
            get { return true; }
        }
    }
}
