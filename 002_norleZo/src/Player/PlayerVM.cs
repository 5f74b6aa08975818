/*
 * Forwards trigger-edge and sample-data requests to a file loader, and opens and closes files.
 * Each loader call runs under one private lock object, so calls from different threads are
 * serialized. Connect opens the file, works out the shortest source duration from sample count and
 * sample rate, and gives it to the time tracker as its ending time with the pause time set to
 * zero. It then records the path on the shared main view model. Disconnect stops the tracker
 * before closing the file and clears that path. Deserialize carries over only the tracker's
 * settings.
 */
using GeneralItems.Classes;
using norleZo.ApplicationWide;
using norleZo.Trigger;
using System;

namespace norleZo.Player
{
    [Serializable]
    public class PlayerVM : norleZo.Interfaces.IPlayer
    {
        /// <summary>
        /// The loader and the lock are kept out of serialization, so only the tracker's backing
        /// field is serialized with this object.
        /// </summary>
        [NonSerialized]
        private norleZo.Interfaces.IFileLoader loader;
        [NonSerialized]
        private object locker = new object();

        public PlayerVM()
        {
            this.Loader = new norleZo.Player.FileLoader();
            this.Tracker = new norleZo.Player.TimeTracker();
        }
       
        public norleZo.Interfaces.ITimeTracker Tracker { get; set; }

        public norleZo.Interfaces.IFileLoader Loader 
        {
            get { return this.loader; }
            set { this.loader = value; }
        }

        public ResultError GetTriggerPoint(TriggerStructure data)
        {
            ResultError error = new ResultError();

            // A null loader yields an error result at once, without taking the lock.
            if(this.Loader==null)
            {
                error.Error = "File not open";
                return error;
            }

            lock (locker)
            {
                return this.Loader.GetEdgePoint(data);
            }
        }

        public ResultError GetData(long startSample, int length, int extrapolation, norleZo.Inputs.SourceInfo info, ref double[] data)
        {
            ResultError result = new ResultError();

            if (this.Loader == null)
            {
                result.Error = "File not open";
                return result;
            }

            lock (locker)
            {
                return this.Loader.ReadFile(startSample, length, extrapolation, info,ref data);
            }
        }

        public ResultError Connect(string fileName)
        {
            ResultError result;
            try
            {
                lock (locker)
                {
                    result = this.Loader.OpenFile(fileName);
                    // An invalid open result returns early, so the file path on the main view
                    // model is not updated.
                    if (!result.IsValid)
                        return result;

                    // Setting all three 32-bit parts to -1 with scale 0 gives decimal.MaxValue, so
                    // any real source duration is smaller. If there are no sources, the tracker's
                    // ending time stays at that maximum.
                    decimal minimumDuration = new decimal(-1,-1,-1,false,0);

                    for(int i=0; i<this.Loader.Sources.Count; i++)
                    {
                        // Duration equals samples divided by rate. For example, 48000 samples at
                        // 1000 gives 48 and 30000 at 1000 gives 30, so the ending time becomes 30.
                        // A zero rate throws on decimal division and ends up in the catch below.
                        decimal sourceDuration = (decimal)this.Loader.Sources[i].NoOfSamples/Convert.ToDecimal(this.Loader.Sources[i].SampleRateDecimal);
                        if (sourceDuration < minimumDuration)
                            minimumDuration = sourceDuration;
                    }
       
                    this.Tracker.EndingTime = minimumDuration;
                    this.Tracker.PauseTime = 0;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and turned into an invalid result carrying the exception
                // message, so callers only ever receive a result object.
                ErrorFileStream.Write(this.GetType().Name,System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                result = new ResultError();
                result.Error = ex.Message;
                result.IsValid = false;
                
            }

            try
            {
                // The path is recorded after an open that threw, as well as after a successful
                // one, but not after an early invalid return.
                AppResources.MyMainViewModel.FilePath = fileName;
            }
            catch (Exception ex)
            {
                AppResources.MyMainViewModel.FilePath = string.Empty;
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

            return result;
        }

        public ResultError Disconnect()
        {
            ResultError result;
            try
            {
                lock (locker)
                {
                    // The tracker is stopped and its pause time reset to 0 before the file is
                    // closed.
                    this.Tracker.Disconnect();
                    result = this.Loader.CloseFile();
                    // A failed close returns before the file path is cleared.
                    if (!result.IsValid)
                        return result;
                 }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                result = new ResultError();
                result.Error = ex.Message;
                result.IsValid = false;
            }

            AppResources.MyMainViewModel.FilePath = string.Empty;
            return result;
        }

        public void Deserialize(norleZo.Interfaces.IPlayer source)
        {
            // A null source resets the tracker to its defaults: cyclic, forward, and speed 1.
            if (source == null)
            {
                this.Tracker.Deserialize(null);
                return;
            }

            this.Tracker.Deserialize(source.Tracker);

        }
    }

}
