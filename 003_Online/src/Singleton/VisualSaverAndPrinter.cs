/*
 * Captures the main window's visual area and sends it to the clipboard, to a chosen image file, or
 * to the printer, and also renders single elements to files and joins image files into one bitmap.
 * The public Async entry points run on a thread-pool task that counts itself in a shared
 * queued-work counter. The RunInBack steps then hold the shared change lock, show a busy window
 * and marshal each UI step onto the application dispatcher. The black-and-white path first
 * switches to a print theme when the window asks for one, waits for that step, captures, then
 * reverts before acting. FilterIndex and FileName carry the last save choices between calls on the
 * shared instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using GeneralItems.Classes;
using GeneralItems.FlagsAndLocks;
using Online.ApplicationWide;
using SharedOnlineAndViewer.Helpers;
using Themes.Managers;
namespace Online.Singleton
{
    [Serializable]
    public class VisualSaverAndPrinter
    {
        [NonSerialized]
        static VisualSaverAndPrinter _Instance = new VisualSaverAndPrinter();
        public static VisualSaverAndPrinter Instance
        {
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// Swaps in a new shared instance, which also resets the remembered FilterIndex and
        /// FileName, and earlier references keep the old object.
        /// </summary>
        public static void MakeNewInstance()
        {
            _Instance = new VisualSaverAndPrinter();
        }

        public VisualSaverAndPrinter()
        {

        }

        #region Colored

        /// <summary>
        /// These persist across saves: SaveUIAsGraphics seeds the dialog with them and writes back
        /// the chosen filter and the chosen name without its extension.
        /// </summary>
        public int FilterIndex { get; set; }
        public String FileName { get; set; }

        /// <summary>
        /// index selects the action: 0 clipboard, 1 save to file, 2 print, and any other value
        /// captures but does nothing more. The counter is raised before the work and lowered in
        /// finally, so it stays balanced whether the work finishes, is cancelled or throws.
        /// Cancellation is ignored and other exceptions are written to the error log.
        /// </summary>
        public void ColoredUIAsync(int index)
        {
            Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    try
                    {
                        ColoredRunInBack(index);
                    }
                    catch (TaskCanceledException)
                    {
                    }
                    catch (Exception ex)
                    {
                        ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                    }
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

        void ColoredRunInBack(int index)
        {
            // Holding LockChanges for the whole operation keeps it from running alongside other
            // code that takes the same lock, and the busy window stays up until the capture and
            // the action finish.
            lock (BasicFlagsAndLocks.LockChanges)
            {
                AppResources.MyMainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Converting.......";
                AppResources.MyMainViewModel.MyUIResponseVM.DisplayModalBusyProgressWindow();
                try
                {
                    // A thread-pool thread has no dispatcher, so Dispatcher.FromThread returns
                    // null and the work goes to the AppResources dispatcher through the blocking
                    // Invoke. When already on that dispatcher's thread, it runs directly.
                    if (!Object.ReferenceEquals(AppResources.MyDispatcher, System.Windows.Threading.Dispatcher.FromThread(Thread.CurrentThread)))
                        AppResources.MyDispatcher.Invoke(() =>
                        {
                            ColoredRunOnUI(index);
                        });
                    else ColoredRunOnUI(index);
                }
                catch (Exception e)
                {
                    UIResponseBasic.DisplayModalMessage(new WPFMessageBoxViewModel("Error", e.Message, MessageBoxButton.OK));
                }
                // This runs after the catch, so the busy window closes whether the action
                // succeeded or failed.
                AppResources.MyMainViewModel.MyUIResponseVM.CloseModalBusyProgressWindow();
            }
        }

        void ColoredRunOnUI(int index)
        {
            try
            {
                Bitmap bmp = null;
                bmp = AppResources.MyMainWindow.GetVisualAreaImage(false);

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
            catch (Exception e)
            {
                // Capture and action errors are reported here, so the outer catch in
                // ColoredRunInBack does not see them.
                UIResponseBasic.DisplayModalMessageSameThread(new WPFMessageBoxViewModel("Error", e.Message, MessageBoxButton.OK));
            }
        }

        #endregion Colored

        #region BW

        /// <summary>
        /// These are written on the UI thread by SetPrintThemeIfRequired and read by the waiting
        /// background thread. Volatile keeps the wait loop reading fresh values.
        /// </summary>
        [NonSerialized]
        volatile bool IsPrintThemeDone = false;
        [NonSerialized]
        volatile bool IsPrintThemeNeeded = false;
        /// <summary>
        /// Uses the same counting, cancellation and logging wrapper as ColoredUIAsync to run the
        /// black-and-white path, with the same index meanings.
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
                    try
                    {
                        BWUIRunInBack(index);
                    }
                    catch (TaskCanceledException)
                    {
                    }
                    catch (Exception ex)
                    {
                        ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                    }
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

        void BWUIRunInBack(int index)
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                AppResources.MyMainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Converting.......";
                AppResources.MyMainViewModel.MyUIResponseVM.DisplayModalBusyProgressWindow();
                try
                {
                    // Reset before the theme step, so the wait loop below ends only when this
                    // run's SetPrintThemeIfRequired has finished and not on a value left from an
                    // earlier run.
                    IsPrintThemeDone = false;
                    if (!Object.ReferenceEquals(AppResources.MyDispatcher, System.Windows.Threading.Dispatcher.FromThread(Thread.CurrentThread)))
                    {
                        AppResources.MyDispatcher.Invoke(() =>
                        {
                            SetPrintThemeIfRequired();
                        });
                    }
                    else
                        SetPrintThemeIfRequired();

                    while (!IsPrintThemeDone) ;
                    Thread.Sleep(100);
                    Bitmap bmp = null;
                    // If the capture throws on the UI thread, the error is shown there and bmp
                    // stays null. The action handlers all check for null, so they then do nothing,
                    // while BWRunOnUI still reverts the theme.
                    if (!Object.ReferenceEquals(AppResources.MyDispatcher, System.Windows.Threading.Dispatcher.FromThread(Thread.CurrentThread)))
                        AppResources.MyDispatcher.Invoke(() =>
                        {
                            try
                            {
                                bmp = AppResources.MyMainWindow.GetVisualAreaImage(true);
                            }
                            catch (Exception e)
                            {
                                UIResponseBasic.DisplayModalMessageSameThread(new WPFMessageBoxViewModel("Error", e.Message, MessageBoxButton.OK));
                            }
                        });
                    else bmp = AppResources.MyMainWindow.GetVisualAreaImage(true);
                    if (!Object.ReferenceEquals(AppResources.MyDispatcher, System.Windows.Threading.Dispatcher.FromThread(Thread.CurrentThread)))
                        AppResources.MyDispatcher.Invoke(() =>
                        {
                            // IsPrintThemeNeeded is read at call time and passed in, so BWRunOnUI
                            // reverts only when this run applied the print theme.
                            BWRunOnUI(index, bmp, IsPrintThemeNeeded);
                        });
                    else BWRunOnUI(index, bmp, IsPrintThemeNeeded);

                }
                catch (Exception e)
                {
                    UIResponseBasic.DisplayModalMessage(new WPFMessageBoxViewModel("Error", e.Message, MessageBoxButton.OK));

                }
                AppResources.MyMainViewModel.MyUIResponseVM.CloseModalBusyProgressWindow();
            }
        }

        void BWRunOnUI(int index, Bitmap bmp, bool isPrintThemeNeeded)
        {
            try
            {
                // The theme is reverted before the action, which works from the already captured
                // bitmap. An exception from the revert skips the action and, like action errors,
                // is only logged, not shown.
                if (isPrintThemeNeeded)
                    ThemeManager.Instance.RevertFromPrintTheme();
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
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Both branches set IsPrintThemeNeeded before IsPrintThemeDone, so once the waiting thread
        /// sees Done it also sees this run's Needed value.
        /// </summary>
        private void SetPrintThemeIfRequired()
        {
            if (AppResources.MyMainWindow.IsPrintThemeNeeded(true))
            {
                IsPrintThemeNeeded = true;
                ThemeManager.Instance.SetPrintTheme();
                IsPrintThemeDone = true;
            }
            else
            {
                IsPrintThemeNeeded = false;
                IsPrintThemeDone = true;
            }
        }

        #endregion BW

        #region New

        void SaveImageToClipBoard(System.Drawing.Bitmap bmp)
        {
            if (bmp != null)
            {
                // The clipboard receives a WPF BitmapSource converted from the GDI+ bitmap, and a
                // null bitmap is ignored.
                Clipboard.SetImage(ToBitmapSource(bmp));
            }
        }
        void SaveUIAsGraphics(System.Drawing.Bitmap bmp)
        {
            if (bmp != null)
            {
                // The image is copied to the clipboard before the dialog opens, so it lands there
                // even when the save is cancelled.
                Clipboard.SetImage(ToBitmapSource(bmp));

                SaveFileDialog SFD = new SaveFileDialog();
                SFD.AddExtension = true;
                SFD.Filter = "Bitmap Image (.bmp)|*.bmp|Gif Image (.gif)|*.gif|JPEG Image (.jpeg)|*.jpeg|Png Image (.png)|*.png|Tiff Image (.tiff)|*.tiff|Wmf Image (.wmf)|*.wmf";
                SFD.FilterIndex = FilterIndex;
                // The first save offers Untitled, and later saves offer the last chosen name,
                // which is stored without its extension.
                SFD.FileName = FileName == null ? "Untitled" : FileName;
                if (SFD.ShowDialog().Value)
                {
                    FileName = Path.GetFileNameWithoutExtension(SFD.FileName);
                    FilterIndex = SFD.FilterIndex;
                    try
                    {
                        // The format follows the file name's extension, not the selected filter: a
                        // name ending in .gif under the PNG filter is saved as GIF, and an
                        // extension GetImageFormat does not list falls back to PNG.
                        bmp.Save(SFD.FileName, GetImageFormat(SFD.FileName));
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
        }
        void PrintUIAsGraphics(System.Drawing.Bitmap bmp)
        {
            if (bmp != null)
            {
                string path = AppStrings.FileLocations + @"\PrintView";
                string Extension = ".png";
                // Tries PrintView0.png, PrintView1.png and so on under the file-locations folder.
                // It moves to the next number only when saving fails on a file that already
                // exists, so if PrintView0.png exists but cannot be written, PrintView1.png is
                // tried. When the failing file did not exist, the exception is rethrown, so a
                // folder that cannot be written ends the loop with an exception.
                int num = 0;
                string temppath = path + num.ToString() + Extension;
                bool isSaved = false;
                while (!isSaved)
                {
                    temppath = path + num.ToString() + Extension;
                    bool existed = File.Exists(temppath);
                    try
                    {
                        bmp.Save(temppath);
                        isSaved = true;
                    }
                    catch (Exception)
                    {
                        if (!existed) throw;
                        num++;
                    }
                }
                PrintUsingExternalPrinter(temppath);
            }
        }

        void PrintUsingExternalPrinter(string path)
        {
            Process process = new Process();
            // With the Print verb the shell hands the file to the application registered to print
            // its type, and the call returns once that process starts, without waiting for
            // printing.
            process.StartInfo.FileName = path;
            process.StartInfo.Verb = "Print";
            process.Start();
        }
        #endregion New

        /// <summary>
        ///Saves UIElement as a GraphicFile.
        /// </summary>
        public string SaveUIAsGraphicFile(UIElement sp, string file, string Extension, int width = -1, int height = -1)
        {
            // Returns the path written, or null in these cases: sp is not a FrameworkElement, the
            // extension is not exactly .gif, .png, .jpg or .bmp (so .PNG or .jpeg give null), or
            // any step throws, in which case the exception is written to the console.
            try
            {
                double dpiX = 96, dpiY = 96;
                PresentationSource pre = PresentationSource.FromVisual(AppResources.MyMainWindow);
                if (pre != null)
                {
                    dpiX = 96 * pre.CompositionTarget.TransformToDevice.M11;
                    dpiY = 96 * pre.CompositionTarget.TransformToDevice.M22;
                }
                FrameworkElement f = sp as FrameworkElement;
                if (f == null) return null;

                BitmapEncoder enc;
                if (Extension == ".gif")
                    enc = new GifBitmapEncoder();
                else if (Extension == ".png")
                    enc = new PngBitmapEncoder();
                else if (Extension == ".jpg")
                    enc = new JpegBitmapEncoder();
                else if (Extension == ".bmp")
                    enc = new BmpBitmapEncoder();
                else return null;

                RenderTargetBitmap screenShot;

                // With the default width of -1 the element's actual size is truncated to whole
                // pixels, e.g. 200.7 by 100.2 renders at 200 by 100. Otherwise width and height
                // are both taken as given. Both branches render at 96 DPI.
                if (width == -1)
                    screenShot = new RenderTargetBitmap((int)f.ActualWidth, (int)f.ActualHeight, 96, 96,
                    PixelFormats.Pbgra32);
                else
                    screenShot = new RenderTargetBitmap(width, height, 96, 96,
                    PixelFormats.Pbgra32);
                screenShot.Render(f);

                enc.Frames.Add(BitmapFrame.Create(screenShot));

                System.Windows.Controls.Image ig = new System.Windows.Controls.Image();
                ig.Source = screenShot;
                
                // Writes file + "(v)" + Extension, e.g. "plot" and ".png" give "plot(0).png".
                // File.Create overwrites, so (0) is reused whenever it can be opened; v only rises
                // when an existing file cannot be opened.
                int v = 0;
                string tempfile;
                while (true)
                {
                    tempfile = file + "(" + v.ToString() + ")" + Extension;
                    FileStream f_;
                    try
                    {
                        f_ = File.Create(tempfile);
                    }
                    catch (Exception ) { if (!File.Exists(tempfile)) throw; v++; continue; }
                    // Disposing the stream after the encoder writes closes the file before its
                    // path is returned.
                    using (f_)
                    {
                        enc.Save(f_);
                    }
                    break;
                }

                return tempfile;
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Draws the listed image files onto one bitmap at their offsets.
        /// </summary>
        public Bitmap ConcatenateBitmaps(List<ContatenateImagesInfo> concatenatedFiles)
        {
            // Each entry's Name is opened as an image file, and entries are paired with the loaded
            // images by index.
            List<System.Drawing.Image> l = new List<System.Drawing.Image>();
            foreach (ContatenateImagesInfo c in concatenatedFiles)
            {
                Bitmap b = new Bitmap(c.Name);
                l.Add(b);
            }
            // The canvas is the smallest one that holds every image at its offset: a
            // 100-pixel-wide image at Left 0 and a 50-pixel-wide one at Left 120 give width 170.
            // An empty list leaves both sizes at 0, which the Bitmap constructor rejects with
            // ArgumentException.
            int height = 0, width = 0;
            for (int i = 0; i < l.Count; i++)
            {
                if (width < l[i].Width + concatenatedFiles[i].Left)
                    width = l[i].Width + concatenatedFiles[i].Left;
                if (height < l[i].Height + concatenatedFiles[i].Top)
                    height = l[i].Height + concatenatedFiles[i].Top;
            }
            Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                for (int i = 0; i < l.Count; i++)
                    g.DrawImage(l[i], concatenatedFiles[i].Left, concatenatedFiles[i].Top);
            }
            // The source images are disposed after drawing so their files are released, and the
            // caller owns the returned bitmap.
            foreach (System.Drawing.Image img in l)
                img.Dispose();
            return bitmap;
        }

        public BitmapSource ToBitmapSource(System.Drawing.Bitmap source)
        {
            // Returns null when a Win32Exception is raised, and other exceptions propagate to the
            // caller.
            try
            {
                // GetHbitmap creates a GDI bitmap handle that the garbage collector does not free,
                // and the finally block deletes it whether or not the conversion succeeds.
                IntPtr hBitmap = source.GetHbitmap();
                try
                {
                    return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                        hBitmap,
                        IntPtr.Zero,
                        Int32Rect.Empty,
                        BitmapSizeOptions.FromWidthAndHeight(source.Width, source.Height));
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
            catch (Win32Exception) { return null; }
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// The extension is compared in lower case, so Plot.JPG maps to Jpeg, and an unknown or
        /// missing extension maps to Png.
        /// </summary>
        private static System.Drawing.Imaging.ImageFormat GetImageFormat(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".bmp": return System.Drawing.Imaging.ImageFormat.Bmp;
                case ".gif": return System.Drawing.Imaging.ImageFormat.Gif;
                case ".jpg":
                case ".jpeg": return System.Drawing.Imaging.ImageFormat.Jpeg;
                case ".tif":
                case ".tiff": return System.Drawing.Imaging.ImageFormat.Tiff;
                case ".wmf": return System.Drawing.Imaging.ImageFormat.Wmf;
                default: return System.Drawing.Imaging.ImageFormat.Png;
            }
        }
    }
}
