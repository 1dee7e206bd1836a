/*
 * Holds a rise time and an amplitude, each with its own lower and upper limit, as six properties.
 * Every setter passes its backing field and a lambda naming the property to the base class's
 * SetProperty. The constructor sends zero into all six through those setters rather than writing
 * the fields. Nothing here keeps RiseTime or Amplitude within their limits.
 */
using MVVMFramework;
using System;

namespace Thorlabs.Device.Plugin.Model
{
    public class FabryPerotInterferometerCalibration_Model : ObservableObject
    {
        private UInt16 _riseTime;
        private UInt16 _riseTime_MinLimit;
        private UInt16 _riseTime_MaxLimit;
        private double _amplitude;
        private double _amplitude_MinLimit;
        private double _amplitude_MaxLimit;

        public FabryPerotInterferometerCalibration_Model() 
        {
            RiseTime = 0;
            RiseTime_MinLimit = 0;
            RiseTime_MaxLimit = 0;
            Amplitude = 0;
            Amplitude_MinLimit = 0;
            Amplitude_MaxLimit = 0;
        }

        /// <summary>
        /// Unsigned 16-bit, so the held rise time can never be below 0 or above 65535.
        /// </summary>
        public UInt16 RiseTime
        {
            get { return _riseTime; }
            set { SetProperty(ref _riseTime, value, () => RiseTime); }
        }

        public UInt16 RiseTime_MinLimit
        {
            get { return _riseTime_MinLimit; }
            set { SetProperty(ref _riseTime_MinLimit, value, () => RiseTime_MinLimit); }
        }

        public UInt16 RiseTime_MaxLimit
        {
            get { return _riseTime_MaxLimit; }
            set { SetProperty(ref _riseTime_MaxLimit, value, () => RiseTime_MaxLimit); }
        }

        public double Amplitude
        {
            get { return _amplitude; }
            set { SetProperty(ref _amplitude, value, () => Amplitude); }
        }

        public double Amplitude_MinLimit
        {
            get { return _amplitude_MinLimit; }
            set { SetProperty(ref _amplitude_MinLimit, value, () => Amplitude_MinLimit); }
        }

        public double Amplitude_MaxLimit
        {
            get { return _amplitude_MaxLimit; }
            set { SetProperty(ref _amplitude_MaxLimit, value, () => Amplitude_MaxLimit); }
        }
    }

}
