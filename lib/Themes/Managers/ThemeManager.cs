using System.Collections.Generic;
using System.Windows.Media;
using Themes.Interfaces;
using DrawingColor = System.Drawing.Color;

namespace Themes.Managers
{
    /// <summary>
    /// The colours of the program: the background, text, grid and cursor colours of the scopes,
    /// and one colour per channel handed out by index (a brush for WPF and the same colour for
    /// the WinForms scopes). For printing it switches to black on white and back.
    /// </summary>
    public class ThemeManager
    {
        static ThemeManager _Instance = new ThemeManager();

        /// <summary>
        /// Channel colours; an index past the end starts the list again.
        /// </summary>
        static readonly DrawingColor[] channelColors =
        {
            DrawingColor.Yellow, DrawingColor.Cyan, DrawingColor.Magenta, DrawingColor.LimeGreen,
            DrawingColor.DodgerBlue, DrawingColor.OrangeRed, DrawingColor.Gold, DrawingColor.Violet,
            DrawingColor.SpringGreen, DrawingColor.DeepSkyBlue, DrawingColor.Coral, DrawingColor.Khaki
        };

        /// <summary>
        /// Which colour indices are handed out. A free index is the lowest one not taken, so freed
        /// colours are handed out again first.
        /// </summary>
        private readonly List<bool> taken = new List<bool>();

        /// <summary>
        /// Recolours the program's views for printing and back.
        /// </summary>
        public IAppResourceForTheme myAppResources;

        public static ThemeManager Instance
        {
            get { return _Instance; }
        }

        public static void MakeNewInstance()
        {
            _Instance = new ThemeManager();
        }

        private ThemeManager()
        {
            SetScreenColors();
        }

        #region Theme colours

        public SolidColorBrush BackBrush { get; private set; }

        public SolidColorBrush TextBrush { get; private set; }

        public DrawingColor GridLinesColor { get; private set; }

        public DrawingColor CursorColor { get; private set; }

        public DrawingColor TriggerColor { get; private set; }

        private void SetScreenColors()
        {
            SetColors(DrawingColor.Black, DrawingColor.White, DrawingColor.DimGray, DrawingColor.White, DrawingColor.Orange);
        }

        private void SetColors(DrawingColor back, DrawingColor text, DrawingColor gridLines, DrawingColor cursor, DrawingColor trigger)
        {
            BackBrush = MakeBrush(back);
            TextBrush = MakeBrush(text);
            GridLinesColor = gridLines;
            CursorColor = cursor;
            TriggerColor = trigger;
        }

        /// <summary>
        /// Black on white for printing; the program's views are recoloured after the colours are
        /// switched, so they read the print colours.
        /// </summary>
        public void SetPrintTheme()
        {
            SetColors(DrawingColor.White, DrawingColor.Black, DrawingColor.LightGray, DrawingColor.Black, DrawingColor.Black);
            myAppResources.SetPrintTheme();
        }

        public void RevertFromPrintTheme()
        {
            SetScreenColors();
            myAppResources.RevertPrintTheme();
        }

        #endregion

        #region Channel colours

        /// <summary>
        /// The colour of the given index, which is marked as handed out.
        /// </summary>
        public void GetColor(out SolidColorBrush brush, out DrawingColor colorForWF, int index)
        {
            if (index >= 0)
            {
                lock (taken)
                {
                    while (taken.Count <= index)
                        taken.Add(false);
                    taken[index] = true;
                }
            }
            colorForWF = ChannelColor(index);
            brush = MakeBrush(colorForWF);
        }

        /// <summary>
        /// Hands out the lowest index not in use with its colour; the index is also returned.
        /// </summary>
        public int GetFreeColor(out SolidColorBrush brush, out DrawingColor colorForWF, out int index)
        {
            lock (taken)
            {
                index = taken.IndexOf(false);
                if (index < 0)
                {
                    index = taken.Count;
                    taken.Add(true);
                }
                else
                    taken[index] = true;
            }
            colorForWF = ChannelColor(index);
            brush = MakeBrush(colorForWF);
            return index;
        }

        public void FreeIndex(int index)
        {
            lock (taken)
            {
                if (index >= 0 && index < taken.Count)
                    taken[index] = false;
            }
        }

        /// <summary>
        /// Takes back every colour handed out, at a disconnect or before the connected channels
        /// take their colours again (the callers use both names).
        /// </summary>
        public void FreeAllIndices()
        {
            lock (taken)
            {
                taken.Clear();
            }
        }

        public void ClearAssignedAll()
        {
            FreeAllIndices();
        }

        private static DrawingColor ChannelColor(int index)
        {
            int count = channelColors.Length;
            return channelColors[((index % count) + count) % count];
        }

        #endregion

        /// <summary>
        /// Frozen, so that a brush made on a worker thread can be used by the views.
        /// </summary>
        private static SolidColorBrush MakeBrush(DrawingColor color)
        {
            SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
            brush.Freeze();
            return brush;
        }
    }
}
