/*
 * Holds the regex patterns for tags written as #{NAME...}, with optional [index], [R] or [D]
 * brackets and an optional suffix such as :N2, and builds tag text. TableTag composes a pattern
 * for a given number of brackets and caches it per count in one of two static dictionaries.
 * CreateTag writes the concrete tag from a name, an index list and an optional format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ExcelOpenXmlPlugin
{
	public static class TagsHelper
	{
		/// <summary>
		/// Cached by dimension; this cache holds patterns built with isCompleteTag false, and
		/// _completeTableTags holds those built with it true.
		/// </summary>
		private static readonly Dictionary<int, Regex> _tableTags = new Dictionary<int, Regex>();
		private static readonly Dictionary<int, Regex> _completeTableTags = new Dictionary<int, Regex>();
		/// <summary>
		/// The lazy match keeps #{A}#{B} as two tags, not one.
		/// </summary>
		public static Regex TagFull = new Regex(@"#\{.+?\}");

		public static Regex TagNameFull =
			new Regex(@"\w+(\[\d+\]){2}|\w+\[\d+\]|\w+", RegexOptions.Compiled);

		public static Regex TagNameShort = new Regex(@"(\w+)\[(.+?)?\](.*)", RegexOptions.Compiled);
		public static Regex CompleteDimension = new Regex(@"\[([0-9]+)?\]", RegexOptions.Compiled);
		public static Regex Dimension = new Regex(@"\[(R|D)?\]", RegexOptions.Compiled);
		public static Regex TagName = new Regex(@"[A-Z,0-9,-,_]+", RegexOptions.Compiled);
		public static Regex TagFormatting = new Regex(@"(:\w\d?)", RegexOptions.Compiled);
		/// <summary>
		/// Concatenating a Regex inserts its pattern text, so these compose the shared pieces.
		/// </summary>
		public static Regex ExpandRightTag = new Regex(@"#\{" + TagName + @"\[R\]" + TagFormatting + "?" + @"\}", RegexOptions.Compiled);
		public static Regex ExpandDownTag = new Regex(@"#\{" + TagName + @"\[D\]" + TagFormatting + "?" + @"\}", RegexOptions.Compiled);

		public static Regex TableTag(int dimension, bool isCompleteTag)
		{
			if (dimension < 0) { throw new ArgumentOutOfRangeException(); }

			var cache = isCompleteTag ? _completeTableTags : _tableTags;
			if (!cache.ContainsKey(dimension))
			{
				// Example: dimension 2 with complete tags needs two numeric brackets, as in
				// #{NAME[3][4]}; dimension 0 matches #{NAME}.
				string dimenRegex = "(" + (isCompleteTag ? CompleteDimension : Dimension) + "){" + dimension + "}";
				if (dimension > 1 && !isCompleteTag)
				{
					// Incomplete tags of two or more dimensions take numeric indices first and
					// then one [R], [D] or [] last, e.g. #{NAME[3][D]}.
					dimenRegex = "(" + CompleteDimension + "){" + (dimension - 1) + "}(" + Dimension + "){1}";
				}

				string tag = @"#\{" + TagName + dimenRegex + TagFormatting + "?" + @"\}";
				cache[dimension] = new Regex(tag, RegexOptions.Compiled);
			}

			return cache[dimension];
		}

		public static string CreateTag(string tagName, int[] dimIndexes, string format = null)
		{
			// Example: NAME with {1, 2} and N2 gives #{NAME[1][2]:N2}; a null or empty format
			// leaves out the colon.
			var dimensions = dimIndexes.Aggregate(string.Empty, (current, dimIndex) => current + "[" + dimIndex + "]");
			if (!string.IsNullOrEmpty(format))
				return "#{" + string.Format("{0}{1}:{2}", tagName, dimensions, format) + "}";

			return "#{" + string.Format("{0}{1}", tagName, dimensions) + "}";
		}
	}
}
