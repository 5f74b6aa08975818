/*
 * Holds one harmonic's order and value with two display flags. Each setter of MyValue, IsComputed
 * and IsVisible raises PropertyChanged, even when the value is unchanged. MyOrder raises none, so
 * bound views miss later changes to it.
 */
using System;
using GeneralItems.Classes;

namespace FourierTransformLibrary
{
    /// <summary>
    /// One row of the harmonics table: the value of the harmonic of order MyOrder.
    /// </summary>
    [Serializable]
    public class HarmonicViewModel : BindableBase
    {
        private double _MyValue;
        private bool _IsComputed;
        private bool _IsVisible;

        public int MyOrder { get; set; }

        public double MyValue
        {
            get { return _MyValue; }
            // The literal must match the property's name, or bindings to it stop refreshing.
            set { _MyValue = value; OnPropertyChanged("MyValue"); }
        }

        public bool IsComputed
        {
            get { return _IsComputed; }
            set { _IsComputed = value; OnPropertyChanged("IsComputed"); }
        }

        public bool IsVisible
        {
            get { return _IsVisible; }
            set { _IsVisible = value; OnPropertyChanged("IsVisible"); }
        }
    }
}
