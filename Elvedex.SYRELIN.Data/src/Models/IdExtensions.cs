using System;

namespace Elvedex.SYRELIN.Data.Models
{
    public static class IdExtensions
    {
		/// <summary>
		/// Значение или null
		/// </summary>
		public static Guid? GetOptValue(this Id? value)
		{
			if (value != null)
			{
				return value.Value.Value;
			}
			return null;
		}

		/// <summary>
		/// Id или null
		/// </summary>
		public static Id? GetId(Guid? value)
		{
			if (value != null)
			{
				return new Id((Guid)value);
			}
			return null;
		}
        
        /// <summary>
        /// Deserialize value, could return null
        /// </summary>
        public static Id? DeserializeOpt(string serialized)
        {
            // Only null is turned away early; an empty string still goes to Id.Deserialize.
            if (serialized == null)
                return null;

            var result = Id.Deserialize(serialized);
            // An Id equal to Id.Empty is reported as null, so callers never see an empty Id from
            // this method.
            if (result == Id.Empty)
                return null;

            return result;
        }
        
        /// <summary>
        /// Serialize data or null
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string SerializeOpt(this Id? id)
        {
            return id?.Serialize();
        }
    }
}
