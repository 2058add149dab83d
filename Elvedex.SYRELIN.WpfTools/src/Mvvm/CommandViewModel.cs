/*
 * Pairs a command with a display name and, when a path is given, a 16 by 16 image loaded from that
 * relative path; a null command is rejected.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Elvedex.SYRELIN.WpfTools.Mvvm
{
	public class CommandViewModel
	{
		public CommandViewModel(ICommand command, string displayName)
		{
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}

			Command = command;
			DisplayName = displayName;
		}

		public CommandViewModel(ICommand command, string displayName, string imagePath)
			: this(command, displayName)
		{
			ImagePath = imagePath;

			// BeginInit and EndInit bracket the UriSource assignment, and EndInit is where the
			// image source is set up from the path.
			var bitmap = new BitmapImage();
			bitmap.BeginInit();
			bitmap.UriSource = new Uri(imagePath, UriKind.Relative);
			bitmap.EndInit();
			Image = new Image
			{
				Width = 16,
				Height = 16,
				Source = bitmap
			};
		}

		public string ImagePath { get; protected set; }

		public string DisplayName { get; protected set; }

		public ICommand Command { get; protected set; }

		public Image Image { get; protected set; }
	}
}
