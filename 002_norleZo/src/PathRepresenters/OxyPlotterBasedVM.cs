/*
 * Builds two borderless, legend-free plot models that hold one line series per input's data
 * diagram. It then renders the first model off screen into a PNG-backed bitmap for binding. Each
 * input keeps references to its two series, so later changes to them reach the models. All of this
 * happens in the constructor, which reads the input list once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using GeneralItems.Classes;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using PlotView = OxyPlot.Wpf.PlotView;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;

namespace norleZo.PathRepresenters
{
	public class OxyPlotterBasedVM:BindableBase
	{
		public OxyPlotterBasedVM()
		{
			PlotModel model1 = new PlotModel()
			{
				PlotMargins = new OxyThickness(0), IsLegendVisible = false, Padding = new OxyThickness(0), PlotAreaBorderThickness = new OxyThickness(0)
			} , model2 = new PlotModel()
			{
				PlotMargins = new OxyThickness(0), IsLegendVisible = false, Padding = new OxyThickness(0), PlotAreaBorderThickness = new OxyThickness(0)
			};
			


			for (int i = 0; i < ApplicationWide.AppResources.MyMainViewModel.MyInputManager.MyInputs.Count; i++)
			{
				var thisInput = ApplicationWide.AppResources.MyMainViewModel.MyInputManager.MyInputs[i];
				double xValue = 0;
				// Points are spread evenly over x from 0 to 999, e.g. 4 points give a step of 333
				// and x values 0, 333, 666 and 999. A single point sits at 0.
				double xDrift = 999.0 / (thisInput.Info.DataDiagram.Length - 1);
				LineSeries thisLineSeries=new LineSeries();
				// Each model gets its own series because an OxyPlot series can belong to only one
				// model. The same holds for the four axes below.
				var thisDiaLineSeries=new LineSeries();
				for (int j = 0; j < thisInput.Info.DataDiagram.Length; j++)
				{
					thisLineSeries.Points.Add(new DataPoint(xValue, thisInput.Info.DataDiagram[j]));
					thisDiaLineSeries.Points.Add(new DataPoint(xValue, thisInput.Info.DataDiagram[j]));
					xValue+=xDrift;
				}
				thisInput.Series1 = thisLineSeries;
				thisInput.Series2 = thisDiaLineSeries;
				model1.Series.Add(thisLineSeries);
				model2.Series.Add(thisDiaLineSeries);
			}


			// Both models use hidden, fixed axes running 0 to 999 on x and 0 to 100 on y, with
			// panning and zoom off. Diagram values outside 0 to 100 fall outside the plot area.
			LinearAxis ax1 = new LinearAxis()
			{
				TickStyle = TickStyle.Outside, AxisDistance = 0, AxislineThickness = 0, AxisTickToLabelDistance = 0, IsAxisVisible =false, IsPanEnabled = false, IsZoomEnabled = false, Position = AxisPosition.Bottom, Maximum = 999, Minimum = 0
			},
				ax2 = new LinearAxis()
					{
						TickStyle = TickStyle.Outside, AxisDistance = 0, AxislineThickness = 0, AxisTickToLabelDistance = 0
						, IsAxisVisible =false, IsPanEnabled = false, IsZoomEnabled = false, Position = AxisPosition.Left, Maximum = 100, Minimum = 0
					},
				ax3 = new LinearAxis()
					{
						TickStyle = TickStyle.Outside, AxisDistance = 0, AxislineThickness = 0, AxisTickToLabelDistance = 0, IsAxisVisible =false, IsPanEnabled = false, IsZoomEnabled = false, Position = AxisPosition.Bottom, Maximum = 999, Minimum = 0
					},
				ax4 = new LinearAxis()
				{
					TickStyle = TickStyle.Outside, AxisDistance = 0, AxislineThickness =0
					, AxisTickToLabelDistance = 0, IsAxisVisible =false, IsPanEnabled = false, IsZoomEnabled = false
					, Position = AxisPosition.Left, Maximum = 100, Minimum = 0
				};
			model1.Axes.Add(ax1);
			model1.Axes.Add(ax2);

			model2.Axes.Add(ax3);
			model2.Axes.Add(ax4);
			Model1 = model1;
			Model2 = model2;



			int height = 50, width=1200;
			const double dpi = 96d;
			var view = new PlotView(){Background = Brushes.Transparent,Model = model1, Height = height, Width = width};
			Size size = new Size(width, height);
			// The view is in no visual tree, so it is wrapped in a Viewbox and measured, arranged
			// and laid out by hand. Without this, RenderTargetBitmap would draw nothing.
			var vbx = new Viewbox();
			vbx.Child = view;
			vbx.Measure(size);
			vbx.Arrange(new Rect(0, 0, width, height));
			vbx.UpdateLayout();
			var renderBitmap = new RenderTargetBitmap(width, height, dpi, dpi, System.Windows.Media.PixelFormats.Pbgra32);
			renderBitmap.Render(vbx);
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
			var img=new System.Windows.Media.Imaging.BitmapImage();
			using (var stream = new System.IO.MemoryStream())
			{
				encoder.Save(stream);
				// Rewinds after saving so the image decodes from the start of the PNG data.
				stream.Seek(0, System.IO.SeekOrigin.Begin);
				img.BeginInit();
				// OnLoad makes the image read all data at EndInit, which lets the memory stream be
				// disposed right after.
				img.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
				img.StreamSource = stream;
				img.EndInit();
				ImageToDisplay=img;
			}
		}

		private System.Windows.Media.Imaging.BitmapImage _ImageToDisplay;
		public System.Windows.Media.Imaging.BitmapImage ImageToDisplay
		{
			get { return _ImageToDisplay; }set
			{
				if(_ImageToDisplay==value)return;
				_ImageToDisplay=value;OnPropertyChanged("ImageToDisplay");
			}
		}

		public PlotModel Model1 { get; private set; }
		public PlotModel Model2 { get; private set; }
	}
}
