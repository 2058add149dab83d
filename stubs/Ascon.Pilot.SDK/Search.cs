// Stand-in for the Pilot-ICE client SDK (Ascon.Pilot.SDK), declared from its callers in SYRELIN.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ascon.Pilot.SDK
{
    /// <summary>
    /// Searches the database for the ids of objects that match a query.
    /// </summary>
    public interface ISearchService
    {
        IQueryBuilder GetEmptyQueryBuilder();

        IQueryBuilder GetObjectQueryBuilder();

        IQueryBuilder GetTaskQueryBuilder();

        IObservable<ISearchResult> Search(IQueryBuilder query);
    }

    /// <summary>
    /// A query: every Must term has to match, and of each MustAnyOf group at least one.
    /// </summary>
    public interface IQueryBuilder
    {
        IQueryBuilder Must(ISearchTerm term);

        IQueryBuilder MustAnyOf(params ISearchTerm[] terms);

        IQueryBuilder MaxResults(int maxResults);
    }

    public interface ISearchResult
    {
        SearchResultKind Kind { get; }

        IEnumerable<Guid> Result { get; }

        long Total { get; }
    }

    /// <summary>
    /// One condition of a query.
    /// </summary>
    public interface ISearchTerm
    {
    }

    /// <summary>
    /// How a search term compares the field with its values.
    /// </summary>
    public enum SearchTermOperation
    {
        /// <summary>Equal to the one value; a string value may hold the wildcards '*' and '?'.</summary>
        Be,
        /// <summary>Equal to any of the values.</summary>
        BeAnyOf,
        /// <summary>Between the two values, both included.</summary>
        BeInRange,
        /// <summary>A string holding every word of the value.</summary>
        ContainsAll
    }

    /// <summary>
    /// A search term as the fields build it: which field, how it compares, and with what.
    /// </summary>
    public class SearchTerm : ISearchTerm
    {
        public SearchTerm(string fieldName, bool isAttribute, SearchTermOperation operation, IEnumerable<object> values)
        {
            FieldName = fieldName;
            IsAttribute = isAttribute;
            Operation = operation;
            Values = values.ToList().AsReadOnly();
        }

        /// <summary>
        /// The attribute name, or for an object field its name in <see cref="ObjectFields"/>.
        /// </summary>
        public string FieldName { get; }

        public bool IsAttribute { get; }

        public SearchTermOperation Operation { get; }

        public IReadOnlyList<object> Values { get; }
    }

    /// <summary>
    /// A field that search terms compare.
    /// </summary>
    public class SearchField<T>
    {
        public SearchField(string name, bool isAttribute)
        {
            Name = name;
            IsAttribute = isAttribute;
        }

        public string Name { get; }

        public bool IsAttribute { get; }

        public ISearchTerm Be(T value)
        {
            return CreateTerm(SearchTermOperation.Be, value);
        }

        public ISearchTerm BeAnyOf(params T[] values)
        {
            return CreateTerm(SearchTermOperation.BeAnyOf, values);
        }

        protected ISearchTerm CreateTerm(SearchTermOperation operation, params T[] values)
        {
            return new SearchTerm(Name, IsAttribute, operation, values.Cast<object>());
        }
    }

    public class DateTimeSearchField : SearchField<DateTime>
    {
        public DateTimeSearchField(string name)
            : base(name, true)
        {
        }

        public ISearchTerm BeInRange(DateTime from, DateTime to)
        {
            return CreateTerm(SearchTermOperation.BeInRange, from, to);
        }
    }

    public class StringSearchField : SearchField<string>
    {
        public StringSearchField(string name)
            : base(name, true)
        {
        }

        public ISearchTerm ContainsAll(string text)
        {
            return CreateTerm(SearchTermOperation.ContainsAll, text);
        }
    }

    /// <summary>
    /// Search fields over the attributes of objects.
    /// </summary>
    public static class AttributeFields
    {
        public static StringSearchField String(string name)
        {
            return new StringSearchField(name);
        }

        public static SearchField<long> Integer(string name)
        {
            return new SearchField<long>(name, true);
        }

        public static DateTimeSearchField DateTime(string name)
        {
            return new DateTimeSearchField(name);
        }

        /// <summary>
        /// An attribute that holds organisation unit (position) ids.
        /// </summary>
        public static SearchField<int> OrgUnit(string name)
        {
            return new SearchField<int>(name, true);
        }

        /// <summary>
        /// A state attribute, whose value is the id of a user state.
        /// </summary>
        public static SearchField<Guid> State(string name)
        {
            return new SearchField<Guid>(name, true);
        }
    }

    /// <summary>
    /// Search fields over the objects themselves.
    /// </summary>
    public static class ObjectFields
    {
        public static readonly SearchField<Guid> ParentId = new SearchField<Guid>(nameof(ParentId), false);

        public static readonly SearchField<int> TypeId = new SearchField<int>(nameof(TypeId), false);

        public static readonly SearchField<ObjectState> ObjectState = new SearchField<ObjectState>(nameof(ObjectState), false);
    }
}
