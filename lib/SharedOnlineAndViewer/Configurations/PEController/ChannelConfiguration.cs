using System;
using System.Collections.Generic;

namespace SharedOnlineAndViewer.Configurations.PEController
{
    /// <summary>
    /// The configuration of a PEController input: the units and the sensitivity of the attached sensor.
    /// </summary>
    [Serializable]
    public class ChannelConfiguration : SensitivityChannelConfiguration
    {
        public ChannelConfiguration(List<string> units)
            : base(units)
        {
        }
    }
}
