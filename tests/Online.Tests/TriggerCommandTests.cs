using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Threading;
using Online.Helpers;
using Xunit;

namespace Online.Tests
{
    /// <summary>
    /// O7 trigger: a change of source sets IsSetable on a worker that holds the locks; the step
    /// buttons bound to IncreaseCommand hear of it on the UI thread, and the worker goes on.
    /// </summary>
    public class TriggerCommandTests
    {
        [Fact]
        public void ASourceSetOnAWorkerRefreshesTheStepCommandsOnTheUIThreadWithoutWaiting()
        {
            // This thread stands for the UI thread, on which the main view model makes the
            // commands. The constructor needs the running program, so they are made on a bare one.
            Dispatcher ui = Dispatcher.CurrentDispatcher;
            var trigger = (TriggerManager)FormatterServices.GetUninitializedObject(typeof(TriggerManager));
            typeof(TriggerManager).GetMethod("InitializeCommands", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(trigger, null);
            Thread raisedOn = null;
            trigger.IncreaseCommand.CanExecuteChanged += (s, e) => raisedOn = Thread.CurrentThread;

            // The UI thread is busy until the worker is done.
            Thread worker = new Thread(() => trigger.IsSetable = true);
            worker.Start();
            Assert.True(worker.Join(5000));
            DispatcherFrame frame = new DispatcherFrame();
            ui.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
            ui.InvokeShutdown();

            Assert.Same(Thread.CurrentThread, raisedOn);
            Assert.True(trigger.IncreaseCommand.CanExecute(null));
        }
    }
}
