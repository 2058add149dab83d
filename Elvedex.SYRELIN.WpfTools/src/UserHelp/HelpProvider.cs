/*
 * Attached Filename and TopicId properties mark elements with a help file and topic, and a Help
 * command binding registered on every FrameworkElement opens that file. Both values are found by
 * walking up the visual tree from the element to the nearest ancestor that sets them. The file
 * name is resolved against the directory of the executing assembly.
 */
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using HelpNavigator = System.Windows.Forms.HelpNavigator;
using WinFormsHelp = System.Windows.Forms.Help;

namespace Elvedex.SYRELIN.WpfTools.UserHelp
{
	public static class HelpProvider
	{
		public static readonly DependencyProperty FilenameProperty;

		public static readonly DependencyProperty TopicIdProperty;

		static HelpProvider()
		{
			FilenameProperty = DependencyProperty.RegisterAttached("Filename", typeof (string),
				typeof (HelpProvider));
			TopicIdProperty = DependencyProperty.RegisterAttached("TopicId", typeof (int?), typeof (HelpProvider),
				new PropertyMetadata(null));

			CommandManager.RegisterClassCommandBinding(typeof (FrameworkElement), new CommandBinding(
				ApplicationCommands.Help, Executed, CanExecute));
		}

		public static string GetFilename(DependencyObject d)
		{
			return (string) d.GetValue(FilenameProperty);
		}

		public static int? GetTopicId(DependencyObject d)
		{
			return (int?) d.GetValue(TopicIdProperty);
		}

		public static void SetFilename(DependencyObject d, string value)
		{
			d.SetValue(FilenameProperty, value);
		}

		public static void SetTopicId(DependencyObject d, int? value)
		{
			d.SetValue(TopicIdProperty, value);
		}

		private static void CanExecute(object sender, CanExecuteRoutedEventArgs args)
		{
			var element = sender as FrameworkElement;

			if (element != null)
			{
				var filename = FindFilename(element);
				// Help is available only when a file name is found and the resolved file exists on
				// disk.
				args.CanExecute = !string.IsNullOrEmpty(filename)
								  && File.Exists(GetFullPath(filename));
			}
		}

		private static void Executed(object sender, ExecutedRoutedEventArgs args)
		{
			var source = args.OriginalSource as DependencyObject;

			var topicId = FindTopicId(source);
			var filename = FindFilename(source);

			// ShowHelp takes a Windows Forms control as its parent, so a form is created just for
			// that.
			var form = new System.Windows.Forms.Form();
			form.CreateControl();

			if (topicId.HasValue)
			{
				// The topic id is formatted with the invariant culture so that the digits do not
				// depend on the user's locale.
				WinFormsHelp.ShowHelp(form, GetFullPath(filename),
					HelpNavigator.TopicId, topicId.Value.ToString(CultureInfo.InvariantCulture));
			}
			else
			{
				WinFormsHelp.ShowHelp(form, GetFullPath(filename));
			}
		}

		private static string FindFilename(DependencyObject sender)
		{
			if (sender != null)
			{
				var filename = GetFilename(sender);
				if (!string.IsNullOrEmpty(filename))
				{
					return filename;
				}

				// An empty name counts as unset, so the search continues with the visual parent up
				// to the root, where null is returned.
				return FindFilename(System.Windows.Media.VisualTreeHelper.GetParent(sender));
			}

			return null;
		}

		private static int? FindTopicId(DependencyObject sender)
		{
			if (sender != null)
			{
				var topicId = GetTopicId(sender);

				if (!topicId.HasValue)
				{
					return FindTopicId(System.Windows.Media.VisualTreeHelper.GetParent(sender));
				}

				return topicId;
			}

			return null;
		}

		private static string GetFullPath(string fileName)
		{
			// If fileName is absolute, Path.Combine returns it unchanged.
			return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
		}
	}
}
