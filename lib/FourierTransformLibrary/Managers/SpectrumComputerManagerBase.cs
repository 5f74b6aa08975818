using System.Collections.Generic;

namespace FourierTransformLibrary.Managers
{
    /// <summary>
    /// The spectrum computers of a connection, one per block order in use; the derived manager
    /// fills them when the devices connect.
    /// </summary>
    public class SpectrumComputerManagerBase
    {
        protected List<SpectrumComputerVM> computers = new List<SpectrumComputerVM>();

        public List<SpectrumComputerVM> Computers
        {
            get { return computers; }
        }

        /// <summary>
        /// Frees every computer and leaves none.
        /// </summary>
        public void AtDisconnect()
        {
            for (int i = 0; i < computers.Count; i++)
                computers[i].Dispose();
            computers.Clear();
        }
    }
}
