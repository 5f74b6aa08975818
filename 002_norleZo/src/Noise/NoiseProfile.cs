/*
 * Plain holder for two double settings: a maximum noise and a largest possible value.
 */
using System.Xml.Serialization;

namespace norleZo.Noise
{
    public class NoiseProfile
    {
        public double MaxNoise { get; set; }
        public double LargestPossibleValue { get; set; }
    }
}
