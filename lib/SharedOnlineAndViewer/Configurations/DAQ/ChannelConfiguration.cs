using System;
using System.Collections.Generic;

namespace SharedOnlineAndViewer.Configurations.DAQ
{
    /// <summary>
    /// The configuration of an INT-DAQ input: the units and the sensitivity of the attached sensor.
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
