/*
 * Loads a recording file into the viewer and unloads it, building or tearing down the inputs,
 * channels, operations and scopes held by the main view model. TryConnectAsync runs the load on a
 * thread-pool task that counts itself in a shared worker counter, takes the change lock and both
 * display locks, disconnects any file already open and then calls TryConnect. TryConnect opens the
 * file through the player and, on success, builds, validates and registers the inputs on the UI
 * dispatcher before restoring viewer settings stored at the file's serialization offset.
 * Disconnect reverses these steps and, when called as an external disconnect with a known path,
 * writes the current settings back into that file. The field isConnectedInitiated carries the
 * result of a load back into the shared IsConnected flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Runtime.Serialization.Formatters.Binary;

using System.Windows;
using GeneralItems.Classes;
using GeneralItems.FlagsAndLocks;
using SharedOnlineAndViewer.SingleInstance;
using Themes.Managers;
using System.Windows.Threading;
using norleZo.ApplicationWide;
using System.Runtime.Serialization;
using norleZo.Inputs;
using norleZo.AllCommands;

namespace norleZo.Connection
{
    public class ConnectionManager
    {
        #region Ignore

        [field: NonSerialized]
        public event EventHandler<EventArgs> CloseView;

        protected void OnCloseView()
        {
            // Raises CloseView with this object as sender and null event args, and does nothing
            // when no handler is attached.
            if (CloseView != null)
                CloseView(this, null);
        }

        #endregion Ignore

        #region Framework Independent Members

        /// <summary>
        /// Caption of every error box this class shows, for load failures and for disconnect
        /// failures.
        /// </summary>
        private const string LoadingErrorCaption = "Unable to load file!";
        /// <summary>
        /// Shown only when TryConnect itself throws; an invalid player result shows its own error
        /// text instead.
        /// </summary>
        private const string LoadingErrorIllegalFormat = "Illegal file format";

        [NonSerialized()]
        private AppResources myAppResources;

        [NonSerialized()]
        private MainViewModelMulti mainViewModel;

        /// <summary>
        /// Filled from the loader's sources in AssignInputsAndPossibleOperations and emptied by
        /// ClearAllLists during Disconnect.
        /// </summary>
        [NonSerialized()]
        private List<Input> allInputs = new List<Input>();

        /// <summary>
        /// Validated next to the inputs and cleared on disconnect.
        /// </summary>
        [NonSerialized()]
        private List<Operations.Operation> allOperations = new List<Operations.Operation>();

        /// <summary>
        /// Set to false when TryConnect starts and to true only at the end of a UI step that
        /// succeeds.
        /// </summary>
        [NonSerialized()]
        private bool connectIt = false;

        #endregion Framework Independent Members

        #region Framework Dependent Members

        /// <summary>
        /// Set to true when TryConnect starts and to false at the end of every Disconnect. It
        /// therefore stays true only when no failure path called Disconnect, and ConnectRunOnAsync
        /// copies it into SharedFlags.Instance.IsConnected.
        /// </summary>
        [NonSerialized()] bool isConnectedInitiated = false;

        #endregion Framework Dependent Members

        #region Methods

        #region Construction

        public ConnectionManager(AppResources myAppResources)
        {
            this.myAppResources = myAppResources;
            // The view model comes from the static AppResources.MyMainViewModel, not from the
            // passed instance.
            mainViewModel = AppResources.MyMainViewModel;

            // Makes the connect and disconnect commands query their CanExecute again, so bound
            // controls match the current state.
            Commands.ConnectCmd.OnCanExecuteChanged();
            Commands.DisconnectCmd.OnCanExecuteChanged();
        }

        #endregion Construction

        #region Connection

        /// <summary>
        /// Fire-and-forget: returns at once. Exceptions from the load are written to the error
        /// file, and a TaskCanceledException is dropped silently.
        /// </summary>
        public void TryConnectAsync(string fileName)
        {
           
            Task.Run(() =>
                {

                    // The counter goes up under its lock before any work and down in the finally
                    // block, so it counts this load while it runs even when the load throws.
                    lock (BasicFlagsAndLocks.LockWorkerCounter)
                    {
                        BasicFlagsAndLocks.MyQueuedChangesCounter++;
                    }

                    try
                    {
                        ConnectRunOnAsync(fileName);
                    }
                    catch (System.Threading.Tasks.TaskCanceledException)
                    { }
                    catch (Exception e)
                    {
                        ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                    }
                    finally
                    {
                        lock (BasicFlagsAndLocks.LockWorkerCounter)
                        {
                            BasicFlagsAndLocks.MyQueuedChangesCounter--;
                        }
                    }
                ;
                        
                }
                );
        }

        /// <summary>
        /// Takes LockChanges, then LockSpatialDisplay, then LockSpectralDisplay, the same order
        /// DisconnectRunOnAsync(string) uses. Keeping one order means two threads cannot each hold
        /// a lock the other is waiting for.
        /// </summary>
        void ConnectRunOnAsync(string fileName)
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                mainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Loading File.................";
                // The busy window opens before the display locks are taken and closes after they
                // are released, so it covers the whole disconnect and load.
                mainViewModel.MyUIResponseVM.DisplayModalBusyProgressWindow();

                lock (BasicFlagsAndLocks.LockSpatialDisplay)
                {
                    lock (BasicFlagsAndLocks.LockSpectralDisplay)
                    {
                        // Necessary to disconnect previous file because do not know what from.

                        if (SharedFlags.Instance.IsConnected)
                        {
                            // Passing true to Disconnect saves the settings of the file being
                            // replaced into that file before the new one is opened.
                            SharedFlags.Instance.IsConnected = false;
                            Disconnect(true);
                        }

                        TryConnect(fileName);
                    }
                }

                mainViewModel.MyUIResponseVM.CloseModalBusyProgressWindow();
                // Published only after the busy window closes. It is true only if TryConnect
                // finished without going through Disconnect.
                SharedFlags.Instance.IsConnected = isConnectedInitiated;

                if (isConnectedInitiated)
                {
                    // The tracker is connected only after a successful load, once IsConnected is
                    // already true.
                    mainViewModel.MyPlayer.Tracker.Connect();
                }
            }
        }

        /// <summary>
        /// Has two failure routes. An invalid result, either from the player or from an exception
        /// caught in the UI step, shows result.Error. Any other exception shows the illegal-format
        /// message. Both routes call Disconnect(false), which does not save settings and resets
        /// isConnectedInitiated. The view-required flags at the end are set on every path.
        /// </summary>
        private void TryConnect(string fileName)
        {
            isConnectedInitiated = true;
            connectIt = false;

            try
            {
                ResultError result = mainViewModel.MyPlayer.Connect(fileName);
                if (result.IsValid)
                {
                    // Theme colour indices are freed before AssignInputsAndPossibleOperations
                    // hands them out again from index 0.
                    ThemeManager.Instance.FreeAllIndices();
                    // Dispatcher.Invoke blocks until the lambda finishes, so any error the lambda
                    // writes into the captured result is already visible when result.IsValid is
                    // checked below.
                    AppResources.MyDispatcher.Invoke(
                        new Action(
                            () =>
                            {
                                try
                                {
                                    // Inputs are created before they are validated and registered.
                                    // DeserializeViewerFile runs last, after the input and
                                    // operation managers it passes to the settings serializer are
                                    // populated.
                                    AssignInputsAndPossibleOperations();
                                    ValidateNonUIData();
                                    ValidateUIData();
                                    GetChannelCollectionsFromListsRunOnUI();
                                    DeserializeViewerFile();

                                    AppResources.MyMainViewModel.MyPauseViewModel.ByPassPauseChecks = true;

                                    AppResources.MyMainViewModel.MyPauseViewModel.IsPaused = false;

                                    Commands.ConnectCmd.OnCanExecuteChanged();
                                    Commands.DisconnectCmd.OnCanExecuteChanged();

                                    // Reached only if every step above succeeded; an exception
                                    // skips both flags and marks the result invalid.
                                    AppFlagsAndLocks.AreChangesUnBlocked = true;
                                    connectIt = true;
                                }
                                catch (Exception e)
                                {
                                    ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                                    result.Error = e.Message;
                                    result.IsValid = false;
                                }
                            }
                            )
                        );
                }

                if (!result.IsValid)
                {
                    UIResponseBasic.DisplayModalMessage(new WPFMessageBoxViewModel(ConnectionManager.LoadingErrorCaption, result.Error, MessageBoxButton.OK));

                    // Passing false means nothing is written back into the file that failed to
                    // load.
                    Disconnect(false);
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                UIResponseBasic.DisplayModalMessage(new WPFMessageBoxViewModel(ConnectionManager.LoadingErrorCaption, ConnectionManager.LoadingErrorIllegalFormat, MessageBoxButton.OK));
                Disconnect(false);
            }

            AppFlagsAndLocks.IsNewSpatialViewRequired = true;
            AppFlagsAndLocks.IsNewSpectralViewRequired = true;
        }

        /// <summary>
        /// Creates one input per loader source, picking its class from the device type; any unknown
        /// type gets a plain Input. The counter index follows i, so three sources get ColorIndex 0,
        /// 1 and 2 and theme colours 0, 1 and 2.
        /// </summary>
        private void AssignInputsAndPossibleOperations()
        {
            int index = 0;

            for (int i = 0; i < mainViewModel.MyPlayer.Loader.Sources.Count; i++)
            {
                SourceInfo SInfo = mainViewModel.MyPlayer.Loader.Sources[i];

                Input NewInput;

                switch (SInfo.DeviceTypeIndex)
                {
                    case Const_DeviceTypes.INTi2_A1:
                        NewInput = new INTi2_A1_Input(myAppResources, SInfo);
                        break;

                    case Const_DeviceTypes.NiDAQ:

                        NewInput = new DAQ_Input(myAppResources, SInfo);
                        break;

                    case Const_DeviceTypes.INTBridge:

                        NewInput = new INTBridge_Input(myAppResources, SInfo);
                        break;
                    case Const_DeviceTypes.PEController:
                        NewInput = new PEController_Input(myAppResources, SInfo);
                        break;
                    default:

                        NewInput = new Input();
                        break;
                }

                allInputs.Add(NewInput);

                NewInput.ColorIndex = index;

                System.Windows.Media.SolidColorBrush AssignedMediaBrush;
                System.Drawing.Color MyColorForWF;
                // Each input gets a WPF brush and a Windows Forms colour for the same theme index,
                // and the post-increment moves index on for the next source.
                ThemeManager.Instance.GetColor(out AssignedMediaBrush, out MyColorForWF, index++);
                NewInput.AssignedBrush = AssignedMediaBrush;

                NewInput.MyColorForWF = MyColorForWF;

                // The variant is looked up from the source info, and the spectrum computer
                // receives the same variants manager once all inputs exist.
                NewInput.MyHABIV = mainViewModel.MyHorizontalAxisBasedInputVariantsManager.GetVariant(SInfo);
            }

            AppResources.MyMainViewModel.MySpectrumComputer.AtConnect(AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager);
        }

        /// <summary>
        /// The background-thread validation pass. ValidateUIData is its UI-thread counterpart, and
        /// TryConnect calls both from inside the dispatcher lambda, this one first.
        /// </summary>
        private void ValidateNonUIData()
        {
            for (int i = 0; i < allInputs.Count; i++)
                allInputs[i].BulkValidateRunInBack();

            for (int i = 0; i < allOperations.Count; i++)
                allOperations[i].BulkValidateRunInBack();
        }

        private void ValidateUIData()
        {
            for (int i = 0; i < allInputs.Count; i++)
                allInputs[i].BulkValidateRunOnUI();

            for (int i = 0; i < allOperations.Count; i++)
                allOperations[i].BulkValidateRunOnUI();
        }

        /// <summary>
        /// Registers the inputs with the input and channel managers, records the highest and lowest
        /// sample rates and decides the status-bar spectrum message. It then links and filters
        /// operations and adds their channels. It must run on the UI thread.
        /// </summary>
        private void GetChannelCollectionsFromListsRunOnUI()
        {
            // The extreme start values let the first input set both bounds. For example, inputs at
            // 1000 and 250 leave Max 1000 and Min 250, which are then passed to both scopes.
            decimal MaxDataRate = decimal.MinValue, MinDataRate = decimal.MaxValue;

            bool IsSpectrumPossible = false;
            

            for (int i = 0; i < allInputs.Count; i++)
            {
                Input NewInput = allInputs[i];

                mainViewModel.MyInputManager.MyInputs.Add(NewInput);

                mainViewModel.MyChannelManager.AddChannel(NewInput);

                

                if (NewInput.Info.SampleRateDecimal > MaxDataRate)
                    MaxDataRate = NewInput.Info.SampleRateDecimal;

                if (NewInput.Info.SampleRateDecimal < MinDataRate)
                    MinDataRate = NewInput.Info.SampleRateDecimal;

                // The path info is built from the data diagram in the input's source info.
                NewInput.PathInfo = new PathRepresenters.InputPathInfo(NewInput.Info.DataDiagram);

                // One input that allows a spectrum is enough to clear the message; otherwise the
                // status bar shows the first input's explanation.
                if (NewInput.Info.IsSpectrumPossible)
                    IsSpectrumPossible = true;

                
            }

            mainViewModel.MyDualChannelMeasurementManager.Connect<Input>(AppResources.MyMainViewModel.MyInputs);

            mainViewModel.MyDragScope = new PathRepresenters.OxyPlotterBasedVM();

            // Operations are linked and the ones that cannot be computed are removed before
            // history availability is checked against this file's input identifiers. Only the
            // operations that remain then get channels in the loop below.
            mainViewModel.MyOperationManager.ConnectThirdPhases();

            mainViewModel.MyOperationManager.RemoveUnComputables();

            mainViewModel.MyOperationManager.HistoryItems.ComputeAvailability(allInputs.Select(input => input.MyIdentifier).ToList());

            for (int i = 0; i < mainViewModel.MyOperationManager.AppliedOperationItems.PresentOperations.Count; i++)
                mainViewModel.MyChannelManager.AddChannel(AppResources.MyMainViewModel.MyOperationManager.AppliedOperationItems.PresentOperations[i]);


            // Runs after both input and operation channels exist, so triggers and scopes see the
            // full set.
            mainViewModel.MyTriggerManager.UpdateForNewInputs();
            mainViewModel.MySharedSpatialScope.UpdateDataRate(MaxDataRate, MinDataRate);
            mainViewModel.MySharedSpectrumScope.UpdateDataRate(MaxDataRate, MinDataRate);
            mainViewModel.MyDisplayMeasurementsManager.ChangeMeasurementSize();


            if (IsSpectrumPossible)
                mainViewModel.MyStatusBar.PermanentMessage = string.Empty;
            else
                mainViewModel.MyStatusBar.PermanentMessage = allInputs[0].Info.SpectrumImpossibleMessage;

        }

        #endregion Connection

        #region Disconnect

        /// <summary>
        /// Does what DisconnectRunOnAsync() does but also holds both display locks. The inner call
        /// takes LockChanges again, which is allowed because C# locks are reentrant for the thread
        /// that already holds them.
        /// </summary>
        private void DisconnectRunOnAsync(string fileName)
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                mainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Unloading File.................";
                mainViewModel.MyUIResponseVM.DisplayModalBusyProgressWindow();

                lock (BasicFlagsAndLocks.LockSpatialDisplay)
                {
                    lock (BasicFlagsAndLocks.LockSpectralDisplay)
                    {
                        DisconnectRunOnAsync();
                    }
                }

                mainViewModel.MyUIResponseVM.CloseModalBusyProgressWindow();
            }
        }

        /// <summary>
        /// Public unload entry point. It runs on the caller's thread, clears the shared flag first
        /// and saves settings through Disconnect(true).
        /// </summary>
        public void DisconnectRunOnAsync()
        {
            SharedFlags.Instance.IsConnected = false;
            lock (BasicFlagsAndLocks.LockChanges)
            {
                mainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Unloading File.................";
                mainViewModel.MyUIResponseVM.DisplayModalBusyProgressWindow();

                Disconnect(true);

                mainViewModel.MyUIResponseVM.CloseModalBusyProgressWindow();
            }
        }

        /// <summary>
        /// Steps run in this order: player disconnect, optional settings save, list clearing,
        /// background release, zoom and theme reset, then UI release on the dispatcher, and finally
        /// trigger and variant updates. An exception stops the remaining steps and shows an error
        /// box, but isConnectedInitiated is reset in every case.
        /// </summary>
        private void Disconnect(bool isExternal = false)
        {
            SharedFlags.Instance.IsConnected = false;
            try
            {
                mainViewModel.MyDragScope = null;
                // The path is read before the player disconnects and is used only for the settings
                // save below.
                string filePath = mainViewModel.FilePath;
                mainViewModel.MyPlayer.Disconnect();

                if (isExternal)
                {

                    //if filepath=="" then means a failed disconnect
                    if (!string.IsNullOrEmpty(filePath))
                        SerializeViewerFile(filePath);
                }

                ClearAllLists();

                // Releases through the managers' collections, not through allInputs, which
                // ClearAllLists has just emptied.
                BulkReleaseRunInBack();
                mainViewModel.ZoomingHistory.ClearHistory();

                ThemeManager.Instance.ClearAssignedAll();

                // Blocks until UI release and collection clearing finish. An error there is shown
                // in a box, and the steps after the Invoke still run.
                AppResources.MyDispatcher.Invoke(new Action(
                    () =>
                    {
                        try
                        {
                            BulkRekeaseRunOnUI();
                            ClearAllCollections();

                            Commands.ConnectCmd.OnCanExecuteChanged();
                            Commands.DisconnectCmd.OnCanExecuteChanged();
                        }
                        catch (Exception e)
                        {
                            ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                            UIResponseBasic.DisplayModalMessage(new WPFMessageBoxViewModel(ConnectionManager.LoadingErrorCaption, e.Message, MessageBoxButton.OK));

                        }
                        ;
                    }),
                    DispatcherPriority.Normal
                );

                mainViewModel.MyTriggerManager.UpdateForNewInputs();

                mainViewModel.MyHorizontalAxisBasedInputVariantsManager.ClearVariants();

                AppFlagsAndLocks.IsNewSpatialViewRequired = true;
                AppFlagsAndLocks.IsNewSpectralViewRequired = true;
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                UIResponseBasic.DisplayModalMessage(new WPFMessageBoxViewModel(ConnectionManager.LoadingErrorCaption, e.Message, MessageBoxButton.OK));

            }
            isConnectedInitiated = false;
        }

        /// <summary>
        /// The background-thread release of every registered input and present operation;
        /// BulkRekeaseRunOnUI is the UI-thread pass that Disconnect calls afterwards.
        /// </summary>
        private void BulkReleaseRunInBack()
        {
            for (int i = 0; i < mainViewModel.MyInputManager.MyInputs.Count; i++)
                mainViewModel.MyInputManager.MyInputs[i].BulkReleaseRunInBack();

            for (int i = 0; i < mainViewModel.MyOperationManager.AppliedOperationItems.PresentOperations.Count; i++)
                mainViewModel.MyOperationManager.AppliedOperationItems.PresentOperations[i].BulkReleaseRunInBack();
        }

        private void BulkRekeaseRunOnUI()
        {
            for (int i = 0; i < mainViewModel.MyInputManager.MyInputs.Count; i++)
                mainViewModel.MyInputManager.MyInputs[i].BulkReleaseRunOnUI();

            for (int i = 0; i < mainViewModel.MyOperationManager.AppliedOperationItems.PresentOperations.Count; i++)
                mainViewModel.MyOperationManager.AppliedOperationItems.PresentOperations[i].BulkReleaseRunOnUI();
        }

        private void ClearAllLists()
        {
            allInputs.Clear();
            allOperations.Clear();
        }

        /// <summary>
        /// Runs on the UI thread. Scope channel data and operation measurements are cleared before
        /// the managers are disconnected.
        /// </summary>
        private void ClearAllCollections()
        {
            AppResources.MyMainViewModel.MyDualChannelMeasurementManager.Disconnect();

            for (int i = 0; i < mainViewModel.MySharedSpatialScope.MyScope.Channels.Count; i++)
                mainViewModel.MySharedSpatialScope.MyScope.Channels[i].Data.Clear();

            for (int i = 0; i < mainViewModel.MySharedSpectrumScope.MyScope.Channels.Count; i++)
                mainViewModel.MySharedSpectrumScope.MyScope.Channels[i].Data.Clear();


            for (int i = 0; i < mainViewModel.MyOperationManager.AppliedOperationItems.PresentOperations.Count; i++)
            {
                mainViewModel.MyOperationManager.AppliedOperationItems.PresentOperations[i].RemoveMeasurementsRunInBack();
            }

            mainViewModel.MyInputManager.Disconnect();
            AppResources.MyMainViewModel.MySpectrumComputer.AtDisconnect();
            mainViewModel.MyChannelManager.Disconnect();
            mainViewModel.MyOperationManager.Disconnect();
            mainViewModel.MyMeasurements.Clear();
        }

        #endregion Disconnect

        #region Serialization

        /// <summary>
        /// Writes the current input and operation settings into the file, starting at the loader's
        /// SerializationStartLocation and overwriting any bytes already there. Errors are only
        /// logged.
        /// </summary>
        private void SerializeViewerFile(string filePath)
        {
            try
            {
                IFormatter formatter = new BinaryFormatter();

                Serialization.ViewerFileSettingsSerializer ViewerFileSerializer = new Serialization.ViewerFileSettingsSerializer();

                ViewerFileSerializer.MyInputsManager = mainViewModel.MyInputManager;
                ViewerFileSerializer.MyOperationsManager = mainViewModel.MyOperationManager;

                // FileShare.None makes the open fail while another handle holds the file; that
                // failure is caught and logged below.
                using (Stream stream = new FileStream(filePath,
                                                      FileMode.Open,
                                                      FileAccess.ReadWrite,
                                                      FileShare.None)
                                                      )
                {

                    // With an offset of 4096, a 4000-byte file returns without writing, and a
                    // 4096-byte file gets the settings appended at its end.
                    if (stream.Length >= mainViewModel.MyPlayer.Loader.SerializationStartLocation)
                        stream.Seek(mainViewModel.MyPlayer.Loader.SerializationStartLocation, SeekOrigin.Begin);
                    else if (stream.Length < mainViewModel.MyPlayer.Loader.SerializationStartLocation)
                    {
                        return;
                    }

                    formatter.Serialize(stream, ViewerFileSerializer);
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Reads saved settings from the serialization offset and applies them to the current
        /// managers. Any failure is only logged, so the newly connected state stays as built.
        /// </summary>
        private void DeserializeViewerFile()
        {
            // When the loader still has an open reader, its base stream is reused instead of
            // opening the file a second time.
            bool IsReaderPresent = mainViewModel.MyPlayer.Loader.FileReader != null;
            try
            {
                // Types are resolved through ViewerFileSettingsBinder while the object is read.
                IFormatter formatter = new BinaryFormatter { Binder = new Serialization.ViewerFileSettingsBinder() };
                Serialization.ViewerFileSettingsSerializer ViewerFileSerializer;

                if (IsReaderPresent)
                {
                    Stream filestream = mainViewModel.MyPlayer.Loader.FileReader.BaseStream;
                    filestream.Seek(mainViewModel.MyPlayer.Loader.SerializationStartLocation, SeekOrigin.Begin);

                    ViewerFileSerializer = (Serialization.ViewerFileSettingsSerializer)formatter.Deserialize(mainViewModel.MyPlayer.Loader.FileReader.BaseStream);
                }
                else
                {
                    using (Stream stream = new FileStream(mainViewModel.FilePath,
                                                          FileMode.Open,
                                                          FileAccess.Read,
                                                          FileShare.None)
                                                          )
                    {
                        stream.Seek(mainViewModel.MyPlayer.Loader.SerializationStartLocation, SeekOrigin.Begin);

                        ViewerFileSerializer = (Serialization.ViewerFileSettingsSerializer)formatter.Deserialize(stream);
                    }
                }


                // A fresh serializer bound to the live managers receives the object read from the
                // file through DeSerialize.
                Serialization.ViewerFileSettingsSerializer FilewiseSourceIdManager = new Serialization.ViewerFileSettingsSerializer();

                FilewiseSourceIdManager.MyInputsManager = mainViewModel.MyInputManager;
                FilewiseSourceIdManager.MyOperationsManager = mainViewModel.MyOperationManager;

                FilewiseSourceIdManager.DeSerialize(ViewerFileSerializer);
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        #endregion Serialization

        #endregion Methods
    }
}
