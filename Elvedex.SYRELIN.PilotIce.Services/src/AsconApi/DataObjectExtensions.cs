/*
 * Extension helpers for Pilot data objects and object builders. They filter objects by type, set
 * typed attributes with optional removal, keep text files as timestamped versions, read attributes
 * with a default fallback, convert longs and split sequences into chunks. UpdateFile and GetFile
 * share one naming scheme. Each write adds "name_ticks" and trims matching files to the ten
 * newest. Each read picks the newest file whose name is either the bare name or that suffixed
 * form. GetFile runs its reads one at a time through a static lock.
 */
using Ascon.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elvedex.SYRELIN.Common.Helpers;
using Ro = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi
{
    public static class DataObjectExtensions
    {
        /// <summary>
        /// Buffer of 512 KiB for the StreamReader in GetFile.
        /// </summary>
        private const int BufferSize = 1024 * 512;
        /// <summary>
        /// Static, so GetFile calls from every thread and every object wait on the same lock.
        /// </summary>
        private static readonly object s_getFileLocker = new object();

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



        #region IObjectBuilder
        /// <summary>
        /// A null value leaves the builder untouched. A present value goes to the SDK's DateTime
        /// overload.
        /// </summary>
        public static IObjectBuilder SetAttribute(this IObjectBuilder builder, string name, DateTime? value)
        {
            if (!value.HasValue)
            {
                return builder;
            }

            var dateTime = value.GetValueOrDefault();
            builder.SetAttribute(name, dateTime);

            return builder;
        }

        public static IObjectBuilder SetAttribute(this IObjectBuilder builder, string name, bool value)
        {
            // Stores the bool as the integer 1 or 0.
            builder.SetAttribute(name, Convert.ToInt32(value));

            return builder;
        }

        public static IObjectBuilder SetAttribute(this IObjectBuilder builder, string name, int? value)
        {
            // Null is written as 0, unlike the removeIfNull overload, which leaves or removes the
            // attribute instead.
            var i = value.GetValueOrDefault();
            builder.SetAttribute(name, i);

            return builder;
        }

        public static IObjectBuilder SetAttribute(this IObjectBuilder builder, string name, string value, bool removeIfNull)
        {
            // Null with removeIfNull removes the attribute. Null without it keeps whatever value
            // is already there.
            if (value == null)
            {
                if (removeIfNull)
                {
                    builder.RemoveAttribute(name);
                }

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
                {
                    builder.RemoveAttribute(name);
                }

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
                {
                    builder.RemoveAttribute(name);
                }

                return builder;
            }

            builder.SetAttribute(name, value);
            return builder;
        }

        /// <summary>
        /// Matches the name itself or the name with the tick suffix UpdateFile adds, and picks the
        /// newest by Created. On a tie, list order wins.
        /// </summary>
        private static IFile GetFileInfo(this IDataObject dataObject, string fileName)
        {
            var files = dataObject?.Files?.Where(f => IsSameFile(f.Name, fileName)).ToList();
            if (files == null || files.Count <= 0)
            {
                return null;
            }

            var maxDate = files.Max(f => f.Created);
            return files.FirstOrDefault(f => f.Created == maxDate);
        }

        /// <summary>
        /// Example: for fileName "plan", the names "plan" and "plan_638000" match. "plan_v2" does
        /// not match because its suffix must parse as a long, and "planA" does not match either.
        /// </summary>
        private static bool IsSameFile(string name, string fileName)
        {
            return name == fileName
                || name.StartsWith(fileName + "_") && long.TryParse(name.Substring(fileName.Length + 1), out _);
        }

        /// <summary>
        /// Keeps the stayOnly newest matching files and removes the rest. A negative stayOnly does
        /// nothing. Example: 12 matches with stayOnly 10 remove list positions 10 and 11, the two
        /// oldest by Created.
        /// </summary>
        private static void RemoveOldSameFiles(this IObjectBuilder builder, string fileName, int stayOnly = 10)
        {
            if (builder.DataObject?.Files == null || stayOnly < 0)
            {
                return;
            }

            var files = builder.DataObject.Files.Where(f => IsSameFile(f.Name, fileName)).OrderByDescending(f => f.Created).ToList();
            if (files.Count <= stayOnly)
            {
                return;
            }

            for (var i = stayOnly; i < files.Count; i++)
            {
                builder.RemoveFile(files[i].Id);
            }
        }

        public static IObjectBuilder UpdateFile(this IObjectBuilder builder, string fileName, string value)
        {
            using (var stream = XmlHelper.GenerateStreamFromString(value))
            {
                // The ticks suffix gives each write a distinct name that IsSameFile still
                // recognises. All three timestamps use the current local time.
                builder.AddFile($"{fileName}_{DateTime.Now.Ticks}", stream, DateTime.Now, DateTime.Now, DateTime.Now);
            }

            // Trimming runs after the add with the default of ten versions kept.
            builder.RemoveOldSameFiles(fileName);

            return builder;
        }

        /// <summary>
        /// A missing file throws the localized load error when throwOnFileIsNotExist is set, and
        /// otherwise returns an empty string. Read failures are rethrown as ApplicationException
        /// carrying only the original message.
        /// </summary>
        public static string GetFile(this IDataObject dataObject, IAsconApiFacade asconApi, string fileName, bool throwOnFileIsNotExist = true)
        {
            lock (s_getFileLocker)
            {
                var targetFile = dataObject.GetFileInfo(fileName);
                if (targetFile == null)
                {
                    if (throwOnFileIsNotExist)
                    {
                        throw new ApplicationException(Ro.LoadPlanFromSourceError);
                    }

                    return string.Empty;
                }

                var fileProvider = asconApi.GetFileProvider();
                try
                {
                    // Decodes as UTF-8 with byte-order-mark detection turned off.
                    return new System.IO.StreamReader(fileProvider.OpenRead(targetFile), Encoding.UTF8, false, BufferSize).ReadToEnd();
                }
                catch (Exception e)
                {
                    throw new ApplicationException(e.Message);
                }
            }
        }

        /// <summary>
        /// Reads the "state" attribute. Returns Guid.Empty when there are no attributes or the key
        /// is absent. A stored value of another type throws on the unboxing cast.
        /// </summary>
        public static Guid GetState(this IDataObject obj)
        {
            if (obj.Attributes == null)
            {
                return Guid.Empty;
            }

            if (!obj.Attributes.TryGetValue("state", out var value))
            {
                return Guid.Empty;
            }

            return (Guid)value;
        }

        #endregion

        #region IDataObject
        /// <summary>
        /// A null attribute dictionary or a missing name yields default(T). The cast is a direct
        /// unbox, so the stored type must match T exactly; a boxed long read as int throws.
        /// </summary>
        public static T GetAttribute<T>(this IDataObject obj, string name)
        {
            if (obj.Attributes == null)
            {
                return default(T);
            }

            if (!obj.Attributes.TryGetValue(name, out var value))
            {
                return default(T);
            }

            return (T)value;
        }

        public static T GetAttribute<T>(this ITaskObject obj, string name)
        {
            if (obj.Attributes == null)
            {
                return default(T);
            }

            if (!obj.Attributes.TryGetValue(name, out var value))
            {
                return default(T);
            }

            return (T)value;
        }

        /// <summary>
        /// The result comes from Type.IsProject. The case-insensitive "Project" name check runs
        /// only when that expression yields null.
        /// </summary>
        public static bool GetIsProject(this IDataObject obj) => obj?.Type?.IsProject ?? string.Equals(obj?.Type?.Name, "Project", StringComparison.OrdinalIgnoreCase);
        #endregion

        /// <summary>
        /// Lazily yields the TargetId of each relation of type Attachment.
        /// </summary>
        public static IEnumerable<Guid> GetAllAttachments(this IDataObject taskObj) => taskObj.Relations.Where(r => r.Type == ObjectRelationType.Attachment)
                                                                                        .Select(r => r.TargetId);

        #region IDictionary<string, object>
        public static T GetAttribute<T>(this IDictionary<string, object> attributes, string name)
        {
            if (attributes == null)
            {
                return default(T);
            }

            if (!attributes.TryGetValue(name, out var value))
            {
                return default(T);
            }

            return (T)value;
        }
        #endregion

        #region long
        /// <summary>
        /// Any nonzero value gives true.
        /// </summary>
        public static bool ToBoolean(this long value) => Convert.ToBoolean(value);

        /// <summary>
        /// Convert.ToInt32 throws OverflowException for values outside the int range.
        /// </summary>
        public static int ToInt(this long value) => Convert.ToInt32(value);

        public static int? ToInt(this long? value) => value.HasValue ? Convert.ToInt32(value.Value) : (int?)null;
        #endregion

        #region IEnumerable<T>
        /// <summary>
        /// A null source returns null. A chunkSize of 0, or a source no longer than chunkSize,
        /// gives one chunk; an empty source gives one empty chunk. Example: 120 items with the
        /// default 50 give chunks of 50, 50 and 20.
        /// </summary>
        public static List<List<T>> ChunkBy<T>(this IEnumerable<T> source, uint chunkSize = 50)
        {
            if (source == null)
            {
                return null;
            }

            // Materializes the source once so the count and the grouping don't enumerate it twice.
            var enumerable = source as T[] ?? source.ToArray();
            if (chunkSize == 0 || enumerable.Count() <= chunkSize)
            {
                return new List<List<T>> { enumerable.ToList() };
            }

            return enumerable
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / chunkSize)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }
        #endregion
    }
}
