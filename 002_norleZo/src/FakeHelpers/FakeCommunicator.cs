/*
 * Holds one settable string property and has an empty constructor.
 */
using System.Security.Policy;

namespace norleZo.FakeHelpers
{
    public class FakeCommunicator
    {
        public string MySrNo { get; set; }
        public FakeCommunicator()
        {
        }
    }
}
