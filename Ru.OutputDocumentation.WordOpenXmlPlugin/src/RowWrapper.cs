using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Wordprocessing;

namespace WordOpenXmlPlugin
{
  /// <summary>
  /// One row of a Word table and its cells.
  /// </summary>
  public class RowWrapper
  {
    private readonly TableRow _row;

    public RowWrapper(TableRow row)
    {
      _row = row;
    }

    public IEnumerable<TableCell> Cells
    {
      get { return _row.Elements<TableCell>(); }
    }

    public TableCell this[int index]
    {
      get { return Cells.ElementAt(index); }
    }
  }
}
