/*
 * Extension helpers over the Pilot SDK data model: they filter objects by type, write attributes
 * through an object builder with explicit rules for null values, and read typed attributes back
 * from objects, tasks or plain dictionaries. Text payloads are stored as versioned files.
 * UpdateFile adds a copy named with a tick suffix and prunes older copies. GetFile uses the same
 * naming match to read the newest copy back. All file reads share one static lock, so they run one
 * at a time. Small conversion and chunking helpers round out the set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elvedex.SYRELIN.Common.Helpers;
using Ascon.Pilot.SDK;
using Microsoft.Practices.ServiceLocation;
using System.Text;
using Elvedex.SYRELIN.Common;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi
{
	// ReSharper disable once InconsistentNaming
	// В настоящее время таким методам явно не место, но они используются практически везде,
	// где необходим доступ к данным. Есть задумка реализовать свой собственный менеджер данных (Возможно со своей СУБД),
	// тогда все эти методы отправляются в сервисы.

	#region Extensions
	public static class IDataObjectExtensions
	{
		/// <summary>
		/// StreamReader buffer of 512 KiB used by GetFile for reading stored payloads.
		/// </summary>
		private const int BufferSize = 524288;

		public static IEnumerable<IDataObject> GetDocumentsByType(this IEnumerable<IDataObject> source, IType type)
		{
			return source.Where(obj => obj.Type.Id == type.Id);
		}
		public static IEnumerable<IDataObject> GetDocumentsByType(this IEnumerable<IDataObject> source, string name)
		{
			return source.Where(obj => obj.Type.Name == name);
		}
		public static IEnumerable<IDataObject> GetDocumentsByType(this IEnumerable<IDataObject> source, int id)
		{
			return source.Where(obj => obj.Type.Id == id);
		}

		public static IObjectBuilder SetAttribute(this IObjectBuilder builder, string name, DateTime? value)
		{
			// A null date leaves the attribute untouched rather than clearing it.
			if (!value.HasValue)
				return builder;

			builder.SetAttribute(name, value ?? default(DateTime));
			return builder;
		}
		public static IObjectBuilder SetAttribute(this IObjectBuilder builder, string name, bool value)
		{
			// Booleans are stored as integers, so true becomes 1 and false becomes 0.
			builder.SetAttribute(name, Convert.ToInt32(value));
			return builder;
		}
		public static IObjectBuilder SetAttribute(this IObjectBuilder builder, string name, int? value)
		{
			// Unlike the removeIfNull overload, a null here is written as 0 instead of being
			// skipped.
			builder.SetAttribute(name, value ?? 0);
			return builder;
		}

		public static IObjectBuilder SetAttribute(this IObjectBuilder builder, string name, string value, bool removeIfNull)
		{
			// With removeIfNull false, a null value leaves any existing attribute as it is.
			if (value == null)
			{
				if (removeIfNull)
					builder.RemoveAttribute(name);

				return builder;
			}

			builder.SetAttribute(name, value);
			return builder;
		}
		public static IObjectBuilder SetAttribute(this IObjectBuilder builder, string name, DateTime? value, bool removeIfNull)
		{
			if (!value.HasValue)
			{
				if (removeIfNull)
					builder.RemoveAttribute(name);

				return builder;
			}

			builder.SetAttribute(name, value);
			return builder;
		}
		public static IObjectBuilder SetAttribute(this IObjectBuilder builder, string name, int? value, bool removeIfNull)
		{
			if (!value.HasValue)
			{
				if (removeIfNull)
					builder.RemoveAttribute(name);

				return builder;
			}

			builder.SetAttribute(name, value);
			return builder;
		}

		private static readonly object GetFileLocker=new object();
		/// <summary>
		/// Returns the stored copy with the latest Created time, or null if the object, its file
		/// list or any match is missing. On a tie, the first match in list order wins.
		/// </summary>
		private static IFile GetFileInfo(this IDataObject dataObject, string fileName)
		{
			// Only the base name itself or the base name with a tick suffix matches, e.g. "plan"
			// matches "plan_638..." but not "planB_...".
			var files = dataObject?.Files?.Where(f => IsSameFile(f.Name, fileName)).ToList();

			if (files == null || files.Count <= 0)
				return null;

			var maxDate = files.Max(f => f.Created);
			return files.FirstOrDefault(f => f.Created == maxDate );
		}

		private static bool IsSameFile(string name, string fileName)
		{
			if (name == fileName)
				return true;

			// Matches the exact name, or the name plus "_" plus a suffix that parses as a long,
			// which is the form UpdateFile writes.
			return name.StartsWith(fileName + "_") && long.TryParse(name.Substring(fileName.Length + 1), out _);
		}


		/// <summary>
		/// Удаляет старые файлы с тем же именем.
		/// </summary>
		/// <param name="builder">A builder.</param>
		/// <param name="fileName">Имя файла для базового поиска.</param>
		/// <param name="stayOnly">Оставить только.</param>
		private static void RemoveOldSameFiles(this IObjectBuilder builder, string fileName, int stayOnly=10)
		{
			// A negative stayOnly disables pruning. Zero removes every matching copy.
			if (builder.DataObject?.Files == null || stayOnly<0)
				return;

			// Copies are sorted newest first, so the ones past index stayOnly are the oldest. With
			// 12 copies and the default of 10, indices 10 and 11 are removed.
			var files = builder.DataObject.Files.Where(f => IsSameFile(f.Name, fileName)).OrderByDescending(f => f.Created)
				.ToList();

			if (files.Count <= stayOnly)
				return;

			for (int i = stayOnly; i < files.Count; i++)
				builder.RemoveFile(files[i].Id);
		}


		public static IObjectBuilder UpdateFile(this IObjectBuilder builder, string fileName, string value)
		{
			using (Stream dataStream = value.GenerateStreamFromString())
			{
				// The tick suffix gives each write a distinct name that IsSameFile still matches.
				// GetFile then picks the newest copy by its Created time.
				builder.AddFile($"{fileName}_{DateTime.Now.Ticks}", dataStream, DateTime.Now, DateTime.Now, DateTime.Now);
			}

			RemoveOldSameFiles(builder, fileName);
			return builder;
		}

		public static string GetFile(this IDataObject dataObject, string fileName, bool throwOnFileIsNotExist = true)
		{
			// One static lock serializes file reads from every caller, whatever the object.
			lock (GetFileLocker)
			{
				var file = GetFileInfo(dataObject, fileName);

				if (file == null)
				{
					// If the file is missing, the caller chooses between an exception and an empty
					// string.
					if (throwOnFileIsNotExist)
						throw new ApplicationException(Resources.LoadPlanFromSourceError);

					return string.Empty;
				}

				IFileProvider fileProvider = ServiceLocator.Current.GetInstance<IAsconApiFacade>().GetFileProvider();
				try
				{
					using (var streamReader = new StreamReader(fileProvider.OpenRead(file), Encoding.UTF8, false, BufferSize))
					{
						return streamReader.ReadToEnd();
					}
				}
				catch (Exception e)
				{
					// Any read failure is rethrown as an ApplicationException carrying only the
					// original message.
					throw new ApplicationException(e.Message);
				}
			}
		}

		public static T GetAttribute<T>(this IDataObject obj, string name)
		{
			if (obj.Attributes == null)
				return default;

			if (!obj.Attributes.TryGetValue(name, out var value))
				return default;

			// This is a direct cast or unbox, so the stored type must match T exactly. For
			// example, a boxed long read as int throws InvalidCastException.
			return (T) value;
		}

		public static T GetAttribute<T>(this ITaskObject obj, string name)
		{
			if (obj.Attributes == null)
				return default;

			if (!obj.Attributes.TryGetValue(name, out var value))
				return default;

			return (T)value;
		}

		public static bool GetIsProject(this IDataObject obj)
		{
			bool? result = obj?.Type?.IsProject;

			// When the type does not report IsProject, the code falls back to a case-insensitive
			// comparison of the type name with "Project".
			if (result == null)
				return string.Equals(obj?.Type?.Name, "Project", StringComparison.OrdinalIgnoreCase);

			return result.GetValueOrDefault();
		}

		public static IEnumerable<Guid> GetAllAttachments(this ITaskObject taskObj)
		{
			IEnumerable<Guid> taskAttachments = Enumerable.Empty<Guid>();

			// Union drops duplicate ids, so an attachment listed by both executor and initiator
			// appears once. The result is evaluated lazily.
			if (taskObj.ExecutorAttachments != null)
				taskAttachments = taskAttachments.Union(taskObj.ExecutorAttachments);

			if (taskObj.InitiatorAttachments != null)
				taskAttachments = taskAttachments.Union(taskObj.InitiatorAttachments);

			return taskAttachments;
		}

		public static T GetAttribute<T>(this IDictionary<string, object> attributes, string name)
		{
			if (attributes == null)
				return default;

			if (!attributes.TryGetValue(name, out var value))
				return default;

			return (T)value;
		}

		public static bool ToBoolean(this long value)
		{
			// Any nonzero value gives true.
			return Convert.ToBoolean(value);
		}
		public static int ToInt(this long value)
		{
			// Values outside the int range throw OverflowException.
			return Convert.ToInt32(value);
		}
		public static int? ToInt(this long? value)
		{
			return value != null ? Convert.ToInt32(value) : (int?)value;
		}

		/// <summary>
        ///     Разбивает последовватиельность на куски определенной длины
        /// </summary>
        /// <typeparam name="T"> Первоначальный тип последовательности. </typeparam>
        /// <param name="source"> Последовательность которую нужно разбить. </param>
        /// <param name="chunkSize"> Размер кусков. Если 0, то возвращается последовательность из одного куска. </param>
		/// 		<returns> Разбитая последовательность. </returns>
		public static List<List<T>> ChunkBy<T>(this IEnumerable<T> source, uint chunkSize = 50)
        {
            // A null source yields null rather than an empty list.
            if (source == null) return null;
            var arrayedSource = (source as T[]) ?? source.ToArray();
            // An empty source yields one empty chunk. 120 items with the default size of 50 give
            // chunks of 50, 50 and 20, because index divided by chunkSize selects the group.
            return chunkSize == 0 || arrayedSource.Count() <= chunkSize
                ? new List<List<T>> { arrayedSource.ToList() }
                : arrayedSource.Select((x, i) => new { Index = i, Value = x })
                    .GroupBy(x => x.Index / chunkSize)
                    .Select(x => x.Select(v => v.Value).ToList()).ToList();
        }

	}
	#endregion

}
