/*
 * Rebuilds the inherited computers list on connect: it clears the list, then adds one
 * SpectrumComputerVM for each order from the variant manager, built from the order cast to uint
 * and the value 1.
 */
using FourierTransformLibrary;
using FourierTransformLibrary.Managers;
using System.Collections.Generic;

namespace Online.SpectrumComputer
{
    public class SpectrumComputerManagerVM : SpectrumComputerManagerBase
    {
        public void AtConnect(Online.Inputs.HorizontalAxisBasedInputVariantsManager variantManager)
        {
            computers.Clear();

            List<int> orders = variantManager.GetSpectrumOrders();

            for (int i = 0; i < orders.Count; i++)
            {
                computers.Add(new SpectrumComputerVM((uint)orders[i], 1));
            }
        }
    }
}
