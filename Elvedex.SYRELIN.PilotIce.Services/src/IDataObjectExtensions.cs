/*
 * Helpers for Pilot data: filtering objects by type, writing typed values to an object builder
 * with rules for null, reading attributes with a default when absent, and converting long values.
 * The removeIfNull overloads decide what null means and delegate non-null values to the plain
 * overloads. Those convert the value and then call the builder's own SetAttribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ascon.Pilot.SDK;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public static class IDataObjectExtensions
    {
        /// <summary>
        /// The filters are lazy Where calls; two compare the type id and one compares the type
        /// name.
        /// </summary>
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

        /// <summary>
        /// A null date leaves the attribute untouched.
        /// </summary>
        public static IObjectBuilder SetAttribute(this IObjectBuilder builder, string name, DateTime? value)
        {
            if (value == null)
                return builder;
            var val = value ?? new DateTime();
            builder.SetAttribute(name, val);
            return builder;
        }

        /// <summary>
        /// Booleans are stored as integers, true as 1 and false as 0.
        /// </summary>
        public static IObjectBuilder SetAttribute(this IObjectBuilder builder, string name, bool value)
        {
            builder.SetAttribute(name, Convert.ToInt32(value));
            return builder;
        }

        /// <summary>
        /// Unlike the date overload, null is written as 0 rather than skipped.
        /// </summary>
        public static IObjectBuilder SetAttribute(this IObjectBuilder builder, string name, int? value)
        {
            var val = value ?? 0;
            builder.SetAttribute(name, val);
            return builder;
        }

        /// <summary>
        /// For a null value, removeIfNull true removes the attribute and false leaves it as it was.
        /// </summary>
        public static IObjectBuilder SetAttribute(this IObjectBuilder builder, string name, string value,
                                                  bool removeIfNull)
        {
            if (value == null)
            {
                if (removeIfNull == true)
                    builder.RemoveAttribute(name);
                return builder;
            }
            builder.SetAttribute(name, value);
            return builder;
        }

        public static IObjectBuilder SetAttribute(this IObjectBuilder builder, string name, DateTime? value,
                                                  bool removeIfNull)
        {
            if (value == null)
            {
                if (removeIfNull == true)
                    builder.RemoveAttribute(name);
                return builder;
            }
            SetAttribute(builder,name,value);
            return builder;
        }


        /// <summary>
        /// Null is handled here, so the delegated int? overload never writes its 0 for it.
        /// </summary>
        public static IObjectBuilder SetAttribute(this IObjectBuilder builder, string name, int? value,
                                                  bool removeIfNull)
        {
            if (value == null)
            {
                if (removeIfNull == true)
                    builder.RemoveAttribute(name);
                return builder;
            }
            SetAttribute(builder, name, value);
            return builder;
        }        
        
        /// <summary>
        /// A missing key gives default(T). Otherwise the stored object is cast to T, which throws
        /// InvalidCastException unless T matches the value's runtime type; a boxed long cannot be
        /// read as int.
        /// </summary>
        public static T GetAttribute<T>(this IDataObject obj, string name)
        {
            if (obj.Attributes.ContainsKey(name) == false)
                return default(T);
            return (T)(obj.Attributes[name]);
        }        
        
        /// <summary>
        /// Also returns default(T) when the task has no attribute dictionary.
        /// </summary>
        public static T GetAttribute<T>(this ITaskObject obj, string name)
        {
            if (obj.Attributes == null)
                return default(T);
            if (obj.Attributes.ContainsKey(name) == false)
                return default(T);
            return (T)(obj.Attributes[name]);
        }

        /// <summary>
        /// Union drops duplicates, so an id attached by both sides appears once, with executor
        /// attachments first; null lists are skipped.
        /// </summary>
        public static IEnumerable<Guid> GetAllAttachments(this ITaskObject taskObj)
        {
            var res = Enumerable.Empty<Guid>();
            if (taskObj.ExecutorAttachments != null)
                res = res.Union(taskObj.ExecutorAttachments); 
            if (taskObj.InitiatorAttachments != null)
                res = res.Union(taskObj.InitiatorAttachments);
            return res;
        }
        /// <summary>
        /// Any nonzero value gives true.
        /// </summary>
        public static bool ToBoolean(this long value)
        {
            return Convert.ToBoolean(value);
        }
        /// <summary>
        /// Convert.ToInt32 throws OverflowException outside the int range.
        /// </summary>
        public static int ToInt(this long value)
        {
            return Convert.ToInt32(value);
        }
        /// <summary>
        /// Null stays null; a value converts as in ToInt.
        /// </summary>
        public static int? ToInt(this long? value)
        {
            if (value != null)
                return Convert.ToInt32(value);
            return (int?)value;
        }
    }
}
