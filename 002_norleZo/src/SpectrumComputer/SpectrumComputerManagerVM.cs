/*
 * Rebuilds the inherited computers list on connect: it is cleared, then one spectrum computer is
 * added per order the variant manager reports, each with 1d.
 */
using System.Collections.Generic;
using norleZo.Inputs;
using FourierTransformLibrary.Managers;

namespace norleZo.SpectrumComputer
{
	public class SpectrumComputerManagerVM: SpectrumComputerManagerBase
	{
		public void AtConnect(HorizontalAxisBasedInputVariantsManager variantManager)
		{
			computers.Clear();
			List<int> spectrumOrders = variantManager.GetSpectrumOrders();
			for (int i = 0; i < spectrumOrders.Count; i++)
			{
				computers.Add(new FourierTransformLibrary.SpectrumComputerVM((uint)spectrumOrders[i], 1d));
			}
		}
	}
}
