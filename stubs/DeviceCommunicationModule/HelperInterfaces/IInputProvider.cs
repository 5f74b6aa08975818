// Stand-in for the driver library's input interfaces (DeviceCommunicationModule.HelperInterfaces).
using System.Collections.Generic;

namespace DeviceCommunicationModule.HelperInterfaces
{
    public interface IInput
    {
    }

    public interface IInputProvider
    {
        List<IInput> GetInputs();
    }
}
