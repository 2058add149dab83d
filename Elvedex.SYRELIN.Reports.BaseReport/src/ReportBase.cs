/*
 * Base for template-driven Word and Excel reports. A subclass implements DoReport and usually
 * calls the protected Report overload with a dictionary of template values. That overload copies a
 * .dotx or .xltx template embedded in the subclass's assembly to the temp folder. It then runs
 * ReportManager with the matching output plugin to write the document next to fileName, and
 * deletes the copied template afterwards. The public Report turns IOExceptions into user-facing
 * errors and lets others propagate. Static helpers format hours, dates, percents and resources as
 * strings for the dictionary values.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ClosedXML.Excel;
using ExcelOpenXmlPlugin;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Specificator.Manager;
using Elvedex.SYRELIN.WpfTools.ReportServices;
using WordOpenXmlPlugin;

namespace Elvedex.SYRELIN.Reports.BaseReport
{
	public abstract class ReportBase : IReport
	{
		public abstract string Description { get; }

		public virtual object ReportView {
			get
			{
				// The placeholder view is built on first access and reused after that. Subclasses
				// with settings override this property.
				var reportView = _defaultReportView;

				if (reportView == null)
					reportView =
						_defaultReportView =
							new UserControl
							{
								Content = new TextBlock
								{
									Text = Ru.SYRELIN.Localization.Properties.Resources.SettingsAreNotRequired,
									HorizontalAlignment = HorizontalAlignment.Center,
									VerticalAlignment = VerticalAlignment.Center
								}
							};

				return reportView;
			}
		}
		private UserControl _defaultReportView;

		protected abstract void DoReport(OutputPluginType outputPluginType, string fileName, bool showWhenDone);

		public void Report(OutputPluginType outputPluginType, string fileName, bool showWhenDone)
		{
			try
			{
				DoReport(outputPluginType, fileName, showWhenDone);
			}
			catch (System.IO.IOException exception)
			{
				ErrorHandler.HandleError(new System.ApplicationException(exception.Message));
			}
		}
		public virtual Task PrepareReportData()
		{
			return Task.Run(() =>
			{
			});
		}

		public virtual void AddData(params object[] objects)
		{
			
		}

		protected void Report(OutputPluginType outputPluginType, string fileName, bool showWhenDone, Dictionary<string, object> dictionary)
		{
			// Fills the dictionary with placeholders when every value is an empty sequence; an
			// empty dictionary also counts. Example: {"Rows": new int[0]} becomes {"Rows": [""]}.
			// A single non-enumerable or non-empty value leaves the dictionary unchanged.
			if (OutputDictionaryIsEmpty(dictionary))
			{
				SetEmptyValuesToOutputDictionary(dictionary);
			}

			// This is the directory of the assembly that holds ReportBase, while the template is
			// read from the subclass's assembly (GetType().Assembly).
			var deploymentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			if (string.IsNullOrEmpty(deploymentDirectory))
			{
				throw new DirectoryNotFoundException("Не удалось определить местоположение сборки.");
			}

			var pluginInfo = new PluginInfo2
			{
				Type = GetPluginType(outputPluginType),
				Async = true
			}; 

			var config = new ReportConfiguration(info2 => true)
			{
				NewDocument = true,
				SilentMode = true,
				IsNeedParse = true,
				IsNeedMerging = false,
				Plugin = pluginInfo,
				ShowWhenDone = showWhenDone
			};

			var extension = GetPluginExtension(outputPluginType);
			var templateFileName = ExtractTemplateFromAssembly(extension);
			// ReportManager is given paths without extensions. For example, "reports\plan.xlsx" is
			// passed as "reports\plan".
			var templatePath = GetFileNameWithoutExtension(templateFileName);
			var reportPath = GetFileNameWithoutExtension(fileName);

			try
			{
				// Any existing output file is removed before generation starts.
				if (File.Exists(fileName))
				{
					File.Delete(fileName);
				}

				var manager = new ReportManager(config)
				{
					Config =
					{
						Plugin = pluginInfo
					}
				};
				manager.CreateDocumentation(
					templatePath,
					dictionary,
					deploymentDirectory,
					reportPath,
					new ProgressReporter());
			}
			finally
			{
				// The temp copy of the template is deleted even when generation fails.
				File.Delete(templateFileName);
			}
		}

		private static string GetFileNameWithoutExtension(string fileName)
		{
			var dir = Path.GetDirectoryName(fileName);
			// A bare file name with no directory part is rejected.
			if (string.IsNullOrEmpty(dir))
			{
				throw new DirectoryNotFoundException(fileName);
			}
			var fn = Path.GetFileNameWithoutExtension(fileName);
			if (string.IsNullOrEmpty(fn))
			{
				throw new FileNotFoundException();
			}
			return Path.Combine(dir, fn);
		}

		private string ExtractTemplateFromAssembly(string extension)
		{
			var assembly = GetType().Assembly;
			// Takes the first manifest resource whose name ends with the extension, so an assembly
			// should embed only one template per type.
			var resource = assembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith(extension));
			if (string.IsNullOrEmpty(resource))
			{
				throw new System.Exception("Не удалось найти доступ к файлу шаблона отчётов с расширением" +
					extension + ".");
			}

			var stream = assembly.GetManifestResourceStream(resource);
			if (stream == null)
				throw new System.Exception("Не удалось получить доступ к ресурсу " + resource + ".");

			var data = new byte[stream.Length];
			stream.Read(data, 0, (int)stream.Length);

			// The temp file is named after the resource and is overwritten when it already exists.
			var path = Path.Combine(Path.GetTempPath(), resource); 
			using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				using (var writer = new BinaryWriter(fs))
				{
					writer.Write(data);
				}
			}

			return path;
		}

		public System.Type GetPluginType(OutputPluginType pluginType)
		{
			switch (pluginType)
			{
				case OutputPluginType.Word:
					return typeof(WordOpenXml);
				case OutputPluginType.Excel:
					return typeof(ExcelOpenXml);
				default:
					throw new System.ArgumentOutOfRangeException("pluginType");
			}
		}

		public string GetPluginExtension(OutputPluginType pluginType)
		{
			switch (pluginType)
			{
				case OutputPluginType.Word:
					return ".dotx";
				case OutputPluginType.Excel:
					return ".xltx";
				default:
					throw new System.ArgumentOutOfRangeException("pluginType");
			}
		}

		public bool OutputDictionaryIsEmpty(Dictionary<string, object> dictionary)
		{
			// A value counts as empty only if it is an IEnumerable with no items.
			return dictionary.Keys.All(key => dictionary[key] is IEnumerable && !((IEnumerable)dictionary[key]).Cast<object>().Any());
		}

		public void SetEmptyValuesToOutputDictionary(Dictionary<string, object> dictionary)
		{
			for (var i = 0; i < dictionary.Keys.Count; i++)
			{
				// Replaces each value with a one-item array holding an empty string.
				dictionary[dictionary.Keys.ElementAt(i)] = new[] { string.Empty };
			}
		}

		protected static string DisplayEffort(double effort)
		{
			// Up to two decimals, culture-formatted. Example: 1.5 gives "1.5 ч" and 2.0 gives "2
			// ч".
			return string.Format("{0:0.##} ч", effort);
		}

		protected static string DisplayEffort(System.TimeSpan? effort)
		{
			if (!effort.HasValue)
			{
				return string.Empty;
			}

			// A TimeSpan is shown as total hours. Example: 90 minutes gives "1.5 ч".
			return DisplayEffort(effort.Value.TotalHours);
		}

		protected static string DisplayDateTime(System.DateTime dateTime)
		{
			// Formats as day.month.two-digit year.
			return dateTime.ToString("dd.MM.yy");
		}

		protected static string DisplayDateTime(System.DateTime? dateTime)
		{
			if (!dateTime.HasValue)
			{
				return string.Empty;
			}

			return DisplayDateTime(dateTime.Value);
		}

		protected static string DisplayPercentValue(double value)
		{
			// Rounds to a whole number. Example: 12.6 gives "13 %".
			return string.Format("{0} %", value.ToString("F0"));
		}

		protected static string DisplayResource(Resource resource)
		{
			if (resource != null)
			{
				return resource.Name;
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns a new dictionary and leaves the input as it is. Only empty arrays get the
		/// empty-string placeholder; other empty collections are kept unchanged.
		/// </summary>
		public static Dictionary<string, object> CheckOnEmptyObjects(Dictionary<string, object> dictionary)
		{
			var newDictionary = new Dictionary<string, object>();
			foreach (var keyValuePair in dictionary)
			{
				if (keyValuePair.Value is System.Array && ((System.Array)keyValuePair.Value).Length == 0)
				{
					newDictionary[keyValuePair.Key] = new[] { string.Empty };
				}
				else
				{
					newDictionary[keyValuePair.Key] = keyValuePair.Value;
				}
			}
			return newDictionary;
		}
	}
}
