/*
 * Wraps one Input and keeps a vertical buffer of its spatial Y values. The buffer is either
 * resampled by linear interpolation onto a caller's X grid or taken directly from the input. The
 * buffer starts empty and is cleared back to an empty array. IsEqual matches a wrapper to an input
 * by reference.
 */
using GeneralItems.Methods;

namespace Online.Inputs
{
    public class InputForOperationInputVariant
    {
        private Input input;
        
        public Input MyInput { get { return input; } }

        private double[] ySpatialData = new double[0];

        private bool isRequiredInSpatial = true;

        public InputForOperationInputVariant(Input input)
        {
            this.input = input;
        }

        public double[] VerticalBuffer { get { return ySpatialData; } }

        public bool IsRequiredInSpatial
        {
            get { return isRequiredInSpatial; }
            set
            {
                if (isRequiredInSpatial != value)
                {
                    isRequiredInSpatial = value;                   
                }
            }
        }

        public bool GetSpatialYData(double[] xData)
        {
            // Returns the helper's success flag; the buffer is passed by ref so the helper can
            // assign a new array to it.
            return GenericMethods.GetYArray_LinearInterpolation_TrimmedUnavailableEndings(xData, input.MyHABIV.SpatialXData, input.SpatialDataY, ref ySpatialData);
        }

        public void GetSpatialYDataDefault()
        {
            // Shares the input's array reference instead of copying its values.
            ySpatialData = input.SpatialDataY;
        }

        public void ClearSpatialYData()
        {
            // Allocates a new empty array only when the buffer is not already empty.
            if (ySpatialData.Length != 0) ySpatialData = new double[0];
        }

        public bool IsEqual(Input input)
        {
            return this.input == input;
        }
    }
}
