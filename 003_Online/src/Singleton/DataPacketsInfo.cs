/*
 * Holds a process-wide DataMissed flag that clears itself. Each time the flag is set true, a
 * one-shot 3000 ms timer restarts, and when the timer fires it sets the flag back to false, so the
 * flag stays true until 3 s after the last report.
 */
using GeneralItems.Classes;
using System.Diagnostics;
using System.Timers;

namespace Online.Singleton
{
    public class DataPacketsInfo : BindableBase
    {
        static DataPacketsInfo _Instance = new DataPacketsInfo();
        public static DataPacketsInfo Instance
        {
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// Replaces the shared instance, and objects already holding the old one keep it.
        /// </summary>
        public static void MakeNewInstance()
        {
            _Instance = new DataPacketsInfo();
        }

        bool _DataMissed = false;
        public bool DataMissed
        {
            get { return _DataMissed; }
            set
            {
                _DataMissed = value;
                // Example: set true at 0 s and again at 2 s, the flag turns false at 5 s.
                if (_DataMissed)
                {
                    lock (timerLocker)
                    {
                        myTimer.Stop();
                        myTimer.Start();
                    }
                }
                OnPropertyChanged("DataMissed");
            }
        }

        object timerLocker = new object();
        Timer myTimer = new Timer(3000);
        Stopwatch myStopwatchForStatus = new Stopwatch();

        public DataPacketsInfo()
        {
            myTimer.AutoReset = false;
            myTimer.Elapsed += myTimerToDisableStatus_Elapsed;
        }


        void myTimerToDisableStatus_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (timerLocker)
            {
                DataMissed = false;
            }
        }
    }
}
