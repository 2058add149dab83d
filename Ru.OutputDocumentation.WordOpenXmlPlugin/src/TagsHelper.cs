using System.Text.RegularExpressions;

namespace WordOpenXmlPlugin
{
  /// <summary>
  /// Tags of a Word template: #{NAME}, #{NAME[1]}, #{NAME[1][2]}, with an optional ":format"
  /// suffix. In tables, [D] in place of an index copies the row and [R] copies the cell for each
  /// array element.
  /// </summary>
  public static class TagsHelper
  {
    public static Regex TagFull = new Regex(@"#\{.+?\}");

    /// <summary>
    /// Alternatives are ordered longest first so a two index name is not cut to its bare word.
    /// </summary>
    public static Regex TagNameFull = new Regex(@"\w+(\[\d+\]){2}|\w+\[\d+\]|\w+", RegexOptions.Compiled);

    /// <summary>
    /// Group 2 is the format without the colon: "N2" in #{SUM:N2}.
    /// </summary>
    public static Regex TagFormatting = new Regex(@"#\{[^}:]*(:(\w\d?))\}", RegexOptions.Compiled);

    /// <summary>
    /// A tag whose first index is [D]; group 1 is the name.
    /// </summary>
    public static Regex ExpandDownTag = new Regex(@"#\{(\w+)\[D\]", RegexOptions.Compiled);

    /// <summary>
    /// A tag whose second index is [D] and first index is a number; group 1 is the name, group 2
    /// the first index.
    /// </summary>
    public static Regex ExpandNestedTag = new Regex(@"#\{(\w+)\[(\d+)\]\[D\]", RegexOptions.Compiled);

    /// <summary>
    /// A tag whose last index is [R]; group 1 is the name, group 3 the first index, if any.
    /// </summary>
    public static Regex ExpandRightTag = new Regex(@"#\{(\w+)(\[(\d+)\])?\[R\]", RegexOptions.Compiled);
  }
}
