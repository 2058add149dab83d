// Stand-in for the Pilot-ICE client (a host program): answers searches from its in-memory objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    /// <summary>
    /// Finds the objects that match a query, in the order they were created. Task queries look at tasks
    /// only (objects whose type name starts with "task_"), object queries at the other objects.
    /// </summary>
    public class SearchService : ISearchService
    {
        private readonly PilotClient _client;

        public SearchService(PilotClient client)
        {
            _client = client;
        }

        public IQueryBuilder GetEmptyQueryBuilder()
        {
            return new QueryBuilder(null);
        }

        public IQueryBuilder GetObjectQueryBuilder()
        {
            return new QueryBuilder(false);
        }

        public IQueryBuilder GetTaskQueryBuilder()
        {
            return new QueryBuilder(true);
        }

        /// <summary>
        /// Sends one result, from the server (not the local cache), when subscribed.
        /// </summary>
        public IObservable<ISearchResult> Search(IQueryBuilder query)
        {
            var builder = (QueryBuilder)query;
            return new Observable<ISearchResult>(observer =>
            {
                List<Guid> found;
                lock (_client.Sync)
                {
                    found = _client.Records.Values
                        .Where(r => r.Id != SystemObjectIds.RootObjectId)
                        .OrderBy(r => r.Sequence)
                        .Where(builder.Matches)
                        .Select(r => r.Id)
                        .ToList();
                }

                observer.OnNext(new SearchResult(SearchResultKind.Remote, found.Take(builder.Limit).ToList(), found.Count));
                return new NoSubscription();
            });
        }
    }

    public class QueryBuilder : IQueryBuilder
    {
        private readonly bool? _tasks;
        private readonly List<ISearchTerm[]> _groups = new List<ISearchTerm[]>();

        internal QueryBuilder(bool? tasks)
        {
            _tasks = tasks;
            Limit = int.MaxValue;
        }

        internal int Limit { get; private set; }

        public IQueryBuilder Must(ISearchTerm term)
        {
            _groups.Add(new[] { term });
            return this;
        }

        public IQueryBuilder MustAnyOf(params ISearchTerm[] terms)
        {
            _groups.Add(terms);
            return this;
        }

        public IQueryBuilder MaxResults(int maxResults)
        {
            Limit = maxResults;
            return this;
        }

        internal bool Matches(ObjectRecord record)
        {
            if (_tasks.HasValue && record.Type.Name.StartsWith("task_", StringComparison.OrdinalIgnoreCase) != _tasks.Value)
            {
                return false;
            }

            return _groups.All(group => group.Any(term => Matches((SearchTerm)term, record)));
        }

        private static bool Matches(SearchTerm term, ObjectRecord record)
        {
            object value;
            if (term.IsAttribute)
            {
                if (!record.Attributes.TryGetValue(term.FieldName, out value))
                {
                    return false;
                }
            }
            else
            {
                switch (term.FieldName)
                {
                    case nameof(ObjectFields.ParentId):
                        value = record.ParentId;
                        break;
                    case nameof(ObjectFields.TypeId):
                        value = record.Type.Id;
                        break;
                    case nameof(ObjectFields.ObjectState):
                        value = record.StateInfo.State;
                        break;
                    default:
                        throw new NotSupportedException($"Search field {term.FieldName}");
                }
            }

            // An attribute holding several values (such as position ids) matches when one of them does.
            var values = value is int[] array ? array.Cast<object>().ToList() : new List<object> { value };
            switch (term.Operation)
            {
                case SearchTermOperation.Be:
                case SearchTermOperation.BeAnyOf:
                    return values.Any(v => term.Values.Any(t => AreEqual(v, t)));
                case SearchTermOperation.BeInRange:
                    return values.OfType<IComparable>().Any(v => v.CompareTo(term.Values[0]) >= 0 && v.CompareTo(term.Values[1]) <= 0);
                case SearchTermOperation.ContainsAll:
                    var words = ((string)term.Values[0]).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    return values.OfType<string>().Any(v => words.All(w => v.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0));
                default:
                    throw new NotSupportedException($"Search operation {term.Operation}");
            }
        }

        /// <summary>
        /// Numbers compare by value. A string in double quotes is a phrase that must equal the whole value;
        /// other strings may hold the wildcards '*' (any text) and '?' (one character). Strings ignore case.
        /// </summary>
        private static bool AreEqual(object stored, object wanted)
        {
            if (wanted is string pattern)
            {
                var text = stored as string;
                if (text == null)
                {
                    return false;
                }

                if (pattern.Length >= 2 && pattern.StartsWith("\"") && pattern.EndsWith("\""))
                {
                    return string.Equals(text, pattern.Substring(1, pattern.Length - 2), StringComparison.OrdinalIgnoreCase);
                }

                var regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
                return Regex.IsMatch(text, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }

            if (IsNumber(stored) && IsNumber(wanted))
            {
                return Convert.ToDecimal(stored) == Convert.ToDecimal(wanted);
            }

            return Equals(stored, wanted);
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is double || value is decimal || value is Enum;
        }
    }

    public class SearchResult : ISearchResult
    {
        internal SearchResult(SearchResultKind kind, IList<Guid> result, long total)
        {
            Kind = kind;
            Result = new List<Guid>(result).AsReadOnly();
            Total = total;
        }

        public SearchResultKind Kind { get; }

        public IEnumerable<Guid> Result { get; }

        /// <summary>
        /// The number of matching objects, which may be more than the results sent.
        /// </summary>
        public long Total { get; }
    }
}
