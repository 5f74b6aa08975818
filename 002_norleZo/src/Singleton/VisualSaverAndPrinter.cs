/*
 * Captures the main window's visual area as a bitmap and sends it to the clipboard, to an image
 * file chosen in a save dialog, or to a printer. It also offers helpers that render a WPF element
 * to a numbered file and overlay image files. ColoredUIAsync and BWUIAsync queue the work on the
 * thread pool and count it in the shared queued-changes counter. They hold LockChanges while a
 * modal busy window is up, and run capture and output on the dispatcher thread. The BW path also
 * switches to a print theme when the window asks for it, waits on volatile flags set on the UI
 * thread, captures, then reverts the theme before the output step. One shared instance is exposed
 * through Instance and can be replaced with MakeNewInstance.
 */
using GeneralItems.FlagsAndLocks;
using Microsoft.Win32;
using SharedOnlineAndViewer.Helpers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace norleZo.Singleton
{
    [Serializable]
    public class VisualSaverAndPrinter
    {
        /// <summary>
        /// Returns the current shared instance; after MakeNewInstance, callers still holding the
        /// old reference keep its FileName and FilterIndex.
        /// </summary>
        public static VisualSaverAndPrinter Instance
        {
            get
            {
                return _Instance;
            }
        }

        public static void MakeNewInstance()
        {
            _Instance = new VisualSaverAndPrinter();
        }

        //Tasks####################################################

        #region Tasks
        [NonSerialized]
        private static VisualSaverAndPrinter _Instance = new VisualSaverAndPrinter();
        #endregion

        //Parameters#####################################################
        #region Parameters

        #region Colored
        #endregion

        #region CommonToExports
        public int FilterIndex { get; set; }
        /// <summary>
        /// Base name without extension from the last accepted save dialog, reused as the default
        /// name; the dialog falls back to "Untitled" while it is null.
        /// </summary>
        public string FileName { get; set; }
        #endregion

        /// <summary>
        /// Read once when the instance is built, from the application-wide main view model.
        /// </summary>
        [NonSerialized]
        private MainViewModelMulti mainViewModel = ApplicationWide.AppResources.MyMainViewModel;
        /// <summary>
        /// Volatile because a worker thread reads these flags while the UI thread writes them in
        /// SetPrintThemeIfRequired.
        /// </summary>
        [NonSerialized]
        private volatile bool IsPrintThemeDone = false;
        [NonSerialized]
        private volatile bool IsPrintThemeNeeded = false;
        #endregion

        //Functions#####################################################
        #region Functions
        public VisualSaverAndPrinter()
        {
        }

        /// <summary>
        /// The index picks the output: 0 copies to the clipboard, 1 opens the save dialog, 2
        /// prints; any other value captures but outputs nothing. Returns at once, without waiting
        /// for the work.
        /// </summary>
        public void ColoredUIAsync(int index)
        {
            Task.Run(() =>
            {
                // The increment and the decrement in finally are both taken under
                // LockWorkerCounter, so the counter tracks jobs in flight even when one fails.
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    ColoredRunInBack(index);
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception ex)
                {
                    GeneralItems.Classes.ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                }
                finally
                {
                    lock (BasicFlagsAndLocks.LockWorkerCounter)
                    {
                        BasicFlagsAndLocks.MyQueuedChangesCounter--;
                    }
                }
            });
        }

        private void ColoredRunInBack(int index)
        {
            // Holding LockChanges for the whole export keeps it from overlapping other work that
            // takes the same lock, including a second export.
            lock (BasicFlagsAndLocks.LockChanges)
            {
                mainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Converting.......";
                mainViewModel.MyUIResponseVM.DisplayModalBusyProgressWindow();

                try
                {
                    // WPF visuals and dialogs need the dispatcher thread, so from the pool thread
                    // the work is sent there with a synchronous Invoke and this thread waits for
                    // it; on the dispatcher thread it runs directly.
                    if (ApplicationWide.AppResources.MyDispatcher != System.Windows.Threading.Dispatcher.FromThread(System.Threading.Thread.CurrentThread))
                        ApplicationWide.AppResources.MyDispatcher.Invoke(() =>
                        {
                            ColoredRunOnUI(index);
                        });
                    else
                        ColoredRunOnUI(index);
                }
                catch (Exception sse)
                {
                    GeneralItems.Classes.UIResponseBasic.DisplayModalMessage(new GeneralItems.Classes.WPFMessageBoxViewModel("Error", sse.Message, MessageBoxButton.OK));
                }

                // Runs after both success and a caught error, so the busy window is always closed
                // before the lock is released.
                mainViewModel.MyUIResponseVM.CloseModalBusyProgressWindow();
            }
        }

        void ColoredRunOnUI(int index)
        {
            try
            {
                // Captures with false, while the BW path passes true after setting the print
                // theme.
                Bitmap bmp = ApplicationWide.AppResources.MyMainWindow.GetVisualAreaImage(false);

                switch (index)
                {
                    case 0:
                        SaveImageToClipBoard(bmp);
                        break;

                    case 1:
                        SaveUIAsGraphics(bmp);
                        break;

                    case 2:
                        PrintUIAsGraphics(bmp);
                        break;
                }
            }
            catch (Exception sse)
            {
                // Uses the same-thread message box because this method runs on the dispatcher
                // thread.
                GeneralItems.Classes.UIResponseBasic.DisplayModalMessageSameThread(new GeneralItems.Classes.WPFMessageBoxViewModel("Error", sse.Message, MessageBoxButton.OK));
            }
        }

        /// <summary>
        /// Same index meaning as ColoredUIAsync, but the capture goes through the print theme when
        /// the window needs it.
        /// </summary>
        public void BWUIAsync(int index)
        {
            Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    BWUIRunInBack(index);
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception ex)
                {
                    GeneralItems.Classes.ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                }
                finally
                {
                    lock (BasicFlagsAndLocks.LockWorkerCounter)
                    {
                        BasicFlagsAndLocks.MyQueuedChangesCounter--;
                    }
                }
            });
        }

        private void BWUIRunInBack(int index)
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                mainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Converting.......";
                mainViewModel.MyUIResponseVM.DisplayModalBusyProgressWindow();

                try
                {
                    // Cleared before the theme step, so the wait below cannot be satisfied by a
                    // flag left over from an earlier run.
                    IsPrintThemeDone = false;

                    if (ApplicationWide.AppResources.MyDispatcher != System.Windows.Threading.Dispatcher.FromThread(System.Threading.Thread.CurrentThread))
                    {
                        ApplicationWide.AppResources.MyDispatcher.Invoke(() =>
                        {
                            // Invoke is synchronous, so the theme is applied and the flags are set
                            // by the time it returns.
                            SetPrintThemeIfRequired();
                        });
                    }
                    else
                        SetPrintThemeIfRequired();

                    while (!IsPrintThemeDone) ;

                    // Pauses 100 ms after the theme step reports done, before the capture.
                    System.Threading.Thread.Sleep(100);
                    Bitmap bmp = null;

                    if (ApplicationWide.AppResources.MyDispatcher != System.Windows.Threading.Dispatcher.FromThread(System.Threading.Thread.CurrentThread))
                        ApplicationWide.AppResources.MyDispatcher.Invoke(() =>
                        {
                            try
                            {
                                // A failed capture shows an error and leaves bmp null; the output
                                // methods skip a null bitmap, but the theme is still reverted in
                                // BWRunOnUI.
                                bmp = ApplicationWide.AppResources.MyMainWindow.GetVisualAreaImage(true);
                            }
                            catch (Exception sse)
                            {
                                GeneralItems.Classes.UIResponseBasic.DisplayModalMessageSameThread(new GeneralItems.Classes.WPFMessageBoxViewModel("Error", sse.Message, MessageBoxButton.OK));
                            }
                        });
                    else
                        bmp = ApplicationWide.AppResources.MyMainWindow.GetVisualAreaImage(true);


                    if (ApplicationWide.AppResources.MyDispatcher != System.Windows.Threading.Dispatcher.FromThread(System.Threading.Thread.CurrentThread))
                        ApplicationWide.AppResources.MyDispatcher.Invoke(() =>
                        {
                            // The flag is read here on the worker thread and passed in, so
                            // BWRunOnUI reverts only if this run set the print theme.
                            BWRunOnUI(index, bmp, IsPrintThemeNeeded);
                        });
                    else
                        BWRunOnUI(index, bmp, IsPrintThemeNeeded);
                }
                catch (Exception sse)
                {
                    GeneralItems.Classes.UIResponseBasic.DisplayModalMessage(new GeneralItems.Classes.WPFMessageBoxViewModel("Error", sse.Message, MessageBoxButton.OK));
                }

                mainViewModel.MyUIResponseVM.CloseModalBusyProgressWindow();
            }
        }

        void BWRunOnUI(int index, Bitmap bmp, bool isPrintThemeNeeded)
        {
            try
            {
                // Reverting before the switch means the save dialog or print runs with the normal
                // theme back in place while the captured bitmap keeps the print look.
                if (isPrintThemeNeeded)
                    Themes.Managers.ThemeManager.Instance.RevertFromPrintTheme();

                switch (index)
                {
                    case 0:
                        SaveImageToClipBoard(bmp);
                        break;

                    case 1:
                        SaveUIAsGraphics(bmp);
                        break;

                    case 2:
                        PrintUIAsGraphics(bmp);
                        break;
                }
            }
            catch (Exception sse)
            {
                // Errors here are only logged, not shown, unlike ColoredRunOnUI.
                GeneralItems.Classes.ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, sse);
            }
        }

        void SetPrintThemeIfRequired()
        {
            // IsPrintThemeNeeded is written before IsPrintThemeDone in both branches, so a thread
            // that sees Done as true also sees the Needed value for this run.
            if (ApplicationWide.AppResources.MyMainWindow.IsPrintThemeNeeded(true))
            {
                IsPrintThemeNeeded = true;
                Themes.Managers.ThemeManager.Instance.SetPrintTheme();
                IsPrintThemeDone = true;
            }
            else
            {
                IsPrintThemeNeeded = false;
                IsPrintThemeDone = true;
            }
        }


        private void SaveImageToClipBoard(Bitmap bmp)
        {
            if (bmp != null)
            {
                Clipboard.SetImage(ToBitmapSource(bmp));
            }
        }

        private void SaveUIAsGraphics(Bitmap bmp)
        {
            if (bmp != null)
            {
                // The image is put on the clipboard before the dialog, so it is copied even if the
                // user cancels.
                Clipboard.SetImage(ToBitmapSource(bmp));

                SaveFileDialog dlg = new SaveFileDialog();
                dlg.AddExtension = true;
                dlg.Filter = "Bitmap Image (.bmp)|*.bmp|Gif Image (.gif)|*.gif|JPEG Image (.jpeg)|*.jpeg|" +
                             "Png Image (.png)|*.png|Tiff Image (.tiff)|*.tiff|Wmf Image (.wmf)|*.wmf";
                // FilterIndex is 1-based in the dialog and is kept between calls so the last
                // chosen format is preselected.
                dlg.FilterIndex = FilterIndex;
                dlg.FileName = FileName != null ? FileName : "Untitled";

                if (dlg.ShowDialog().Value)
                {
                    FileName = Path.GetFileNameWithoutExtension(dlg.FileName);
                    FilterIndex = dlg.FilterIndex;
                    try
                    {
                        // The encoder is picked from the selected filter, so the filter choice
                        // sets the output format.
                        ImageFormat[] formats = { ImageFormat.Bmp, ImageFormat.Gif, ImageFormat.Jpeg, ImageFormat.Png, ImageFormat.Tiff, ImageFormat.Wmf };
                        // The 1-based FilterIndex maps onto the array by subtracting one: choosing
                        // the fourth entry, Png, gives index 3 and ImageFormat.Png.
                        bmp.Save(dlg.FileName, formats[dlg.FilterIndex - 1]);
                    }
                    catch (Exception sse)
                    {
                        // A save failure is shown as a message box with the full exception text
                        // instead of being passed to the caller.
                        MessageBox.Show(sse.ToString());
                    }
                }
            }
        }

        private void PrintUIAsGraphics(Bitmap bmp)
        {
            if (bmp != null)
            {
                // Files are named PrintView0.png, PrintView1.png and so on, in the application's
                // file location folder.
                string root = ApplicationWide.AppStrings.FileLocations + "\\PrintView";
                String extension = ".png";
                int itr = 0;
                var path = root + itr.ToString() + extension;

                var isDone = false;

                // A save error on an existing file moves on to the next number; an error on a
                // new file is passed on.
                while (!isDone)
                {
                    // Rebuilt on every pass, so after the loop path names the file that was
                    // written; if PrintView0.png exists and cannot be overwritten, the next pass
                    // writes PrintView1.png.
                    path = root + itr.ToString() + extension;
                    bool existed = File.Exists(path);
                    try
                    {
                        // Bitmap.Save with only a path writes the file in the bitmap's own raw
                        // format, whatever the .png extension says.
                        bmp.Save(path);
                        isDone = true;
                    }
                    catch (Exception)
                    {
                        if (!existed)
                            throw;
                        itr++;
                    }

                }


                PrintUsingExternalPrinter(path);
            }
        }

        /// <summary>
        /// Starts the file's registered Print action as a separate process and does not wait for it
        /// to finish.
        /// </summary>
        private void PrintUsingExternalPrinter(string path)
        {
            System.Diagnostics.Process printJob = new System.Diagnostics.Process();
            printJob.StartInfo.FileName = path;
            printJob.StartInfo.Verb = "Print";
            printJob.Start();
        }


        public string SaveUIAsGraphicFile(UIElement sp, string file, string Extension, int width = -1, int height = -1)
        {
            try
            {

                double dpiX = 96, dpiY = 96;
                PresentationSource source = PresentationSource.FromVisual(ApplicationWide.AppResources.MyMainWindow);

                if (source != null)
                {
                    dpiX = 96.0 * source.CompositionTarget.TransformToDevice.M11;
                    dpiY = 96.0 * source.CompositionTarget.TransformToDevice.M22;
                }

                // Only a FrameworkElement has ActualWidth and ActualHeight, so any other UIElement
                // returns null.
                FrameworkElement el = sp as FrameworkElement;

                if (el == null)
                    return null;

                BitmapEncoder imgEncoder;

                // The match is exact and case-sensitive with the dot: ".jpeg" or ".PNG" fall to
                // the last branch and return null.
                if (Extension == ".gif")
                    imgEncoder = new GifBitmapEncoder();
                else if (Extension == ".png")
                    imgEncoder = new PngBitmapEncoder();
                else if (Extension == ".jpg")
                    imgEncoder = new JpegBitmapEncoder();
                else if (Extension == ".bmp")
                    imgEncoder = new BmpBitmapEncoder();
                else
                    return null;

                RenderTargetBitmap rtb;
                // A width of -1 means the element's current size, truncated to whole pixels;
                // otherwise the given width and height are used together.
                if (width == -1)
                    rtb = new RenderTargetBitmap((int)el.ActualWidth, (int)el.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                else
                    rtb = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);


                // The element is rendered and encoded once, before the file loop, so every retry
                // writes the same frame.
                rtb.Render(el);
                imgEncoder.Frames.Add(BitmapFrame.Create(rtb));

                System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                img.Source = rtb;

                string outputFile;

                int itr = 0;

                while (true)
                {
                    // For file "C:\out\chart" and ".png" the names tried are C:\out\chart(0).png,
                    // then C:\out\chart(1).png; a failure on an existing name moves on, and a
                    // failure on a new name is rethrown to the outer catch.
                    outputFile = file + "(" + itr.ToString() + ")" + Extension;
                    bool existed = File.Exists(outputFile);
                    try
                    {
                        using (Stream stm = File.Create(outputFile))
                        {
                            imgEncoder.Save(stm);
                        }
                        break;
                    }
                    catch (Exception)
                    {
                        if (!existed)
                            throw;
                        itr++;
                    }
                }

                return outputFile;
            }
            catch (Exception sse)
            {
                // Any failure is written to the console and reported to the caller as a null path.
                Console.Write(sse.ToString());
                return null;
            }
        }


        /// <summary>
        /// Overlays the image files, each at its Left/Top offset, on one transparent canvas. The
        /// canvas is the largest offset plus size: a 100x50 image at Left 30 gives a width of 130.
        /// The source Bitmaps are disposed once drawn, so their files are not left locked.
        /// </summary>
        public Bitmap ConcatenateBitmaps(List<ContatenateImagesInfo> concatenatedFiles)
        {
            List<System.Drawing.Image> images = new List<System.Drawing.Image>();


            foreach (ContatenateImagesInfo i in concatenatedFiles)
            {
                // Loads each file by its Name; images and concatenatedFiles stay index-aligned, so
                // the offsets below are read by the same index.
                Bitmap bitmapImage = new Bitmap(i.Name);
                images.Add(bitmapImage);
            }

            int width;
            int height;


            // With an empty list both stay 0, and the Bitmap constructor rejects a zero size with
            // ArgumentException.
            width = 0; height = 0;

            for (int i = 0; i < images.Count; i++)
            {
                if (width < images[i].Width + concatenatedFiles[i].Left) width = images[i].Width + concatenatedFiles[i].Left;
                if (height < images[i].Height + concatenatedFiles[i].Top) height = images[i].Height + concatenatedFiles[i].Top;
            }

            // A 32-bit ARGB canvas starts fully transparent, so areas that no image covers stay
            // transparent.
            Bitmap overlayBmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            using (System.Drawing.Graphics graphicsOverlay = System.Drawing.Graphics.FromImage(overlayBmp))
            {
                // Drawn in list order, so a later image covers an earlier one where they overlap.
                for (int i = 0; i < images.Count; i++)
                    graphicsOverlay.DrawImage(images[i], concatenatedFiles[i].Left, concatenatedFiles[i].Top);
            }
            foreach (System.Drawing.Image image in images)
                image.Dispose();

            return overlayBmp;
        }


        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public BitmapSource ToBitmapSource(System.Drawing.Bitmap source)
        {
            try
            {
                // GetHbitmap creates a GDI handle that is released after conversion; it returns
                // null when the conversion fails with Win32Exception.
                IntPtr hBitmap = source.GetHbitmap();
                try
                {
                    // Int32Rect.Empty converts the whole bitmap, and the size options keep the
                    // source's pixel width and height.
                    return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(source.Width, source.Height));
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {

                return null;
            }
        }
     
        #region EventFunctions
        /// <summary>
        /// The backing field is not serialized, so a deserialized instance starts with no
        /// subscribers.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<EventArgs> ThemeRefreshForcefully;
        /// <summary>
        /// Handlers always run on the dispatcher thread: directly when already there, otherwise
        /// through a synchronous Invoke. The handler is copied to a local before the null check, so
        /// an unsubscribe in between cannot make it null. Only the marshaled path logs handler
        /// exceptions; on the dispatcher thread they reach the caller.
        /// </summary>
        protected void OnThemeRefreshForceFully()
        {
            if (ApplicationWide.AppResources.MyDispatcher == System.Windows.Threading.Dispatcher.FromThread(System.Threading.Thread.CurrentThread))
            {
                EventHandler<EventArgs> handler = ThemeRefreshForcefully;                
                handler?.Invoke(this, null);                
            }
            else
            {
                ApplicationWide.AppResources.MyDispatcher.Invoke(() =>
                {
                    try
                    {
                        EventHandler<EventArgs> handler = ThemeRefreshForcefully;
                        handler?.Invoke(this, null);
                    }
                    catch (Exception sse)
                    {
                        GeneralItems.Classes.ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, sse);
                    }
                });
            }
        }
        #endregion

        #endregion
    }

}
