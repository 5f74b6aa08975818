/*
 * Dialog for renaming a log file, and optionally a companion file with a second extension, inside
 * one folder. The window is its own DataContext, so FileName can be bound and raise
 * PropertyChanged. On confirm, each file is moved from location//initialName+extension to
 * location//FileName+extension, deleting an existing target first. Errors are shown in a message
 * box, and the window closes in every case.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace Online.Views
{
	public partial class LogNameGetterWindow : Window, INotifyPropertyChanged
	{
		string location;
		string extension;
		string initialName;
		string extraExtension;
		public string FileName
		{
			get { return this._FileName; }
			set
			{
				this._FileName = value;
				this.OnPropertyChanged("FileName");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			// make a copy to prevent race condition
			PropertyChangedEventHandler handler = this.PropertyChanged;

			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		public LogNameGetterWindow(string initialName, string location, string extension, string extraExtension)
		{
			this.InitializeComponent();
			this.extraExtension = extraExtension;
			this.Owner = Application.Current.MainWindow;
			this.FolderLocation.Text = location;
			// Assigned through the property so bindings get the initial name.
			this.FileName = initialName;
			this.initialName = initialName;
			this.location = location;
			this.extension = extension;
			this.DataContext = this;
		}
		private string _FileName;
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// For example, location "C:\logs", FileName "run2" and extension ".dat" give
				// "C:\logs//run2.dat".
				var path = this.location + "//" + this.FileName + this.extension;
				var initialPath = this.location + "//" + this.initialName + this.extension;
				if (path != initialPath)
				{
					// The case-insensitive check stops a rename that changes only letter case from
					// deleting the source file itself.
					if (File.Exists(path) && !string.Equals(path, initialPath, StringComparison.OrdinalIgnoreCase)) File.Delete(path);
					File.Move(initialPath, path);
				}
			}
			catch (Exception error)
			{
				MessageBox.Show(error.Message);
			}
			// A null extraExtension means there is no companion file; it is renamed in its own
			// try, so a failure on the first file does not skip it.
			if (extraExtension != null)
			{
				try
				{
					var csvpath = this.location + "//" + this.FileName + this.extraExtension;
					var csvinitialPath = this.location + "//" + this.initialName + this.extraExtension;
					if (csvpath != csvinitialPath)
					{
						if (File.Exists(csvpath) && !string.Equals(csvpath, csvinitialPath, StringComparison.OrdinalIgnoreCase)) File.Delete(csvpath);
						File.Move(csvinitialPath, csvpath);
					}
				}
				catch (Exception error)
				{
					MessageBox.Show(error.Message);
				}
			}
			this.Close();
		}
	}
}
