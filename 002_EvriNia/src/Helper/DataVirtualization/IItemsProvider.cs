using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvriNia.Helper.DataVirtualization
{
    /// <summary>
    /// Interface for types providing items for respective
    /// indices to the view model.
    /// </summary>
    /// <typeparam name="T">The type of the items to fetch.</typeparam>
    public interface IItemsProvider<T>
    {
        /// <summary>
        /// Gets a range of items.
        /// </summary>
        /// <param name="offset">Start of the range.</param>
        /// <param name="pageSize">Number of items to fetch.</param>
        /// <returns></returns>
        Task<IList<T>> FetchRange(int offset, int pageSize);
    }
}
