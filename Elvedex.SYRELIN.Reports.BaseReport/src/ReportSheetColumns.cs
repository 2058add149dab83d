/*
 * Describes header columns as a tree and builds it. ReportSheetHeaderBuilder collects columns,
 * then GetResult assigns sheet positions. Flatten turns the tree into one list so data cells can
 * be matched to columns by Sid.
 */
using System.Collections.Generic;
using System.Linq;

namespace Elvedex.SYRELIN.Reports.BaseReport
{
	public class ReportSheetColumn
	{
		public string Sid { get; set; }
		public string Title { get; set; }
		public int ColSpan { get; set; }
		public ReportSheetCellOptions CellOptions { get; set; }
		public IEnumerable<ReportSheetColumn> Children { get; set; }
		public bool IsTotal { get; set; }
		public int Position { get; set; }
		public bool Merged { get; set; }
		public bool IsFreeze { get; set; }
		public bool ShowAutoFilter { get; set; } = true;
	}

	public static class ReportSheetColumnExtensions
	{
		public static IEnumerable<ReportSheetColumn> Flatten(this IEnumerable<ReportSheetColumn> source)
		{
			// Child columns come before their parents, recursively. Example: [A, B(b1, b2)] gives
			// b1, b2, A, B.
			return source
				.Where(x => x.Children != null)
				.SelectMany(x => x.Children.Flatten())
				.Concat(source);
		}
	}

	public class ReportSheetHeaderBuilder
	{
		private List<ReportSheetColumn> _columns = new List<ReportSheetColumn>();
		public bool IsFreeze { get; set; }

		public void AddColumn(string title, string sid, ReportSheetCellOptions headerCellOptions, bool isFreeze = false)
		{
			_columns.Add(new ReportSheetColumn
			{
				Sid = sid,
				Title = title,
				CellOptions = headerCellOptions,
				IsFreeze = isFreeze
			});
		}

		/// <summary>
		/// The first Sid carries the title, options and a ColSpan covering all the Sids. The others
		/// are marked Merged so that MakeHeader does not merge them again.
		/// </summary>
		public void AddMergedColumns(string title, ReportSheetCellOptions options, params string[] sids)
		{
			foreach (var sid in sids)
			{
				var column = new ReportSheetColumn {Sid = sid};
				if (sid == sids.First())
				{
					column.CellOptions = options;
					column.Title = title;
					column.ColSpan = sids.Length;
				}
				else
				{
					column.Merged = true;
				}
				_columns.Add(column);
			}
		}

		public void AddGenericColumns(string title, string[] childSids, string[] childTitles)
		{
			var column = new ReportSheetColumn
			{
				Title = title,
				IsTotal = true
			};
			_columns.Add(column);

			// childTitles needs at least as many items as childSids.
			var children = new ReportSheetColumn[childSids.Length];
			for (var i = 0; i < childSids.Length; i++)
			{
				children[i] = new ReportSheetColumn
				{
					Sid = childSids[i],
					Title = childTitles[i],
					IsTotal = true
				};
			}
			column.Children = children;
		}

		public IEnumerable<ReportSheetColumn> GetResult()
		{
			// Positions are assigned lazily, only as the result is enumerated, and again on every
			// enumeration.
			return ProcessColumns(_columns, 1);
		}

		public IEnumerable<ReportSheetColumn> ProcessColumns(IEnumerable<ReportSheetColumn> columns, int startPos)
		{
			foreach (var col in columns)
			{
				// Children start at their parent's position, and the next column moves past all of
				// them. Example: A, B(b1, b2), C gives A=1, B=2, b1=2, b2=3, C=4.
				col.Position = startPos;
				yield return col;
				if (col.Children != null && col.Children.Any())
				{
					var length = col.Children.Count();
					col.Children = ProcessColumns(col.Children, startPos);
					startPos += length;
				}
				else
				{
					startPos++;
				}
			}
		} 

		/// <summary>
		/// Searches top-level columns only.
		/// </summary>
		public ReportSheetColumn this[string sid] => _columns.FirstOrDefault(col => col.Sid == sid);
	}
}
