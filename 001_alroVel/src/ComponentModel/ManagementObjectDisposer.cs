using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace alroVel.ComponentModel
{
    /// <summary>
    /// Runs WMI queries and disposes every searcher and result object it handed out when it is
    /// disposed.
    /// </summary>
    public class ManagementObjectDisposer : IDisposable
    {
        private readonly List<IDisposable> disposables = new List<IDisposable>();

        public IEnumerable<ManagementBaseObject> Search(string query)
        {
            var searcher = new ManagementObjectSearcher(query);
            disposables.Add(searcher);
            var results = searcher.Get();
            disposables.Add(results);
            List<ManagementBaseObject> list = results.Cast<ManagementBaseObject>().ToList();
            disposables.AddRange(list);
            return list;
        }

        public void Dispose()
        {
            foreach (IDisposable d in Enumerable.Reverse(disposables))
                d.Dispose();
            disposables.Clear();
        }
    }
}
