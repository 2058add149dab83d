/*
 * Holds the texts and logo of an about dialog as plain settable properties without change
 * notification; LinkMail, LinkUri and TitleWindow are computed on each read from other properties.
 */
using System.Windows.Media;

namespace Elvedex.Common.WpfTools.About
{
	/// <summary>
	/// Хранение данных, представляющих информацию о программном приложении.
	/// </summary>
	public class DataAbout
	{
		public string AutorsForDialog { get; set; }

		public string Company { get; set; }

		public string Copyright { get; set; }

		public string Description { get; set; }

		public string LinkMail
		{
			// With LinkMailText null, this yields only the scheme prefix.
			get { return "mailto://" + LinkMailText; }
		}

		public string LinkMailText { get; set; }

		public string LinkUri
		{
			get { return "http://" + LinkUriText; }
		}

		public string LinkUriText { get; set; }

		public string Location { get; set; }

		public ImageSource Logo { get; set; }

		public string Name { get; set; }

		public string Phone { get; set; }

		public string Register { get; set; }

		public string TitleAutorsForDialog { get; set; }

		public string TitleRegisrgy { get; set; }

		public string TitleWindow
		{
			// A null Name leaves empty quotes after the resource text.
			get { return string.Format("{0} \"{1}\"", Properties.Resources.AboutProgram, Name); }
		}

		public string Version { get; set; }
	}
}
