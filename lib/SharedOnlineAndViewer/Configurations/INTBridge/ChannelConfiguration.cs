using System;
using System.Collections.Generic;

namespace SharedOnlineAndViewer.Configurations.INTBridge
{
    /// <summary>
    /// The configuration of an INT-Bridge input: the units and the sensitivity of the attached sensor.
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
