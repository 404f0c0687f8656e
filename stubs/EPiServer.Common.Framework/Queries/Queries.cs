// Stand-in for the common framework's queries (EPiServer.Common.Queries): a query selects stored
// items by its criteria; QueryHandler runs it and pages the result.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EPiServer.Common.Queries
{
    public interface IQuery
    {
        /// <summary>Selects every item that meets the criteria.</summary>
        IEnumerable Execute();
    }

    [Serializable]
    public abstract class CriterionBase
    {
        /// <summary>The value as it is stored.</summary>
        public abstract string StoredValue { get; }
    }

    [Serializable]
    public class StringCriterion : CriterionBase
    {
        public string Value { get; set; }

        public override string StoredValue
        {
            get { return Value; }
        }
    }

    [Serializable]
    public class BooleanCriterion : CriterionBase
    {
        public bool Value { get; set; }

        public override string StoredValue
        {
            get { return Value.ToString(); }
        }
    }

    public class QueryHandler
    {
        private static readonly QueryHandler s_instance = new QueryHandler();

        public static QueryHandler Instance
        {
            get { return s_instance; }
        }

        public TCollection GetQueryResult<T, TCollection>(IQuery query) where TCollection : ICollection<T>, new()
        {
            int total;
            return GetQueryResult<T, TCollection>(query, TimeSpan.Zero, 1, int.MaxValue, out total);
        }

        /// <summary>
        /// One page (numbered from 1) of the result, and the number of all items; the result is not
        /// cached, so cacheTime has no effect here.
        /// </summary>
        public TCollection GetQueryResult<T, TCollection>(IQuery query, TimeSpan cacheTime, int page, int pageSize, out int totalItems) where TCollection : ICollection<T>, new()
        {
            List<T> all = query.Execute().Cast<T>().ToList();
            totalItems = all.Count;
            TCollection result = new TCollection();
            foreach (T item in all.Skip((int)Math.Min(int.MaxValue, (page - 1L) * pageSize)).Take(pageSize))
                result.Add(item);
            return result;
        }
    }
}
