using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace EvriNia.Helper.DataVirtualization
{
    /// <summary>
    /// A list filled page by page from a provider: StartLoading starts again from the first page,
    /// LoadMore adds the next one while the last page was full.
    /// </summary>
    public class LazyLoadingCollection<T> : ObservableCollection<T>
    {
        private readonly IItemsProvider<T> _provider;
        private readonly int _pageSize;
        private bool _hasMore;

        public LazyLoadingCollection(IItemsProvider<T> provider, int pageSize)
        {
            _provider = provider;
            _pageSize = pageSize;
        }

        public bool IsLoading { get; private set; }

        public event EventHandler LoadingFinished;

        public void StartLoading()
        {
            Clear();
            _hasMore = true;
            LoadMore();
        }

        public async void LoadMore()
        {
            if (IsLoading || !_hasMore)
                return;
            IsLoading = true;
            try
            {
                var page = await _provider.FetchRange(Count, _pageSize);
                _hasMore = page != null && page.Count == _pageSize;
                if (page != null)
                    foreach (var item in page)
                        Add(item);
            }
            finally
            {
                IsLoading = false;
                LoadingFinished?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
