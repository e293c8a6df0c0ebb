/*
 * Pairs a sequence of items with a total count that may exceed it, so a caller holding one page or
 * a lazily fetched sequence still knows how many matches exist.
 */
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common
{
    public class ReadResult<T>
    {
        private readonly IEnumerable<T> _items;
        private readonly int _totalCount;

        public ReadResult(IEnumerable<T> items, int totalCount)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            _items = items;
            _totalCount = totalCount;
        }

        /// <summary>
        /// The count is taken from the collection itself, so TotalCount always equals the number of
        /// items.
        /// </summary>
        public ReadResult(IReadOnlyCollection<T> items)
        {
            _items = items;
            _totalCount = items.Count;
        }

        public IEnumerable<T> Items => _items;

        public int TotalCount => _totalCount;
    }
}
