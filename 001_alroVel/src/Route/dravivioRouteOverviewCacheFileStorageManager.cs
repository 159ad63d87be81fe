/*
 * Persists the route-overview cache as RouteOverviews.xml in the user's data subdirectory. The
 * constructor subscribes to the cache's onSave, so every save request rewrites the whole file.
 * LoadFromStorage reads the file and adds its overviews to the cache. Items are written sorted by
 * ID as repeated RouteOverview elements.
 */
using alroVel.IO;
using alroVel.User;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.Route
{
	public class dravivioRouteOverviewCacheFileStorageManager : dravivioSimpleStorageManager<dravivioRouteOverviewCache>
	{
		public class RouteOverviews
		{
			[XmlElement("RouteOverview")]
			public dravivioRouteOverview[] Items { get; set; }
		}

		private FileInfo saveFile;
		private dravivioRouteOverviewCache cache;

		public dravivioRouteOverviewCacheFileStorageManager(alroVel.User.dravivioUser user, dravivioRouteOverviewCache cache)
		{
			this.cache = cache;
			this.cache.onSave += SaveCaller_onSave;

			DirectoryInfo dir = dravivioApplicationBackend.CreateUserDataSubdir(user.Id);

			saveFile = dir.CreateFileInfo("RouteOverviews.xml");
		}

		private void SaveCaller_onSave(dravivioIStorable storageObject)
		{
			SaveToStorage();
		}

		public void LoadFromStorage()
		{
			RouteOverviews items = dravivioFileLoader<RouteOverviews>.LoadFromFile(saveFile);

			// Keeps the deserialized file object until ReleaseLoadedObject, which the route
			// manager calls right after loading.
			loadedObject = items;

			// A null result or a null item array leaves the cache untouched.
			if (items == null || items.Items == null)
				return;

			cache.AddRange(items.Items);
		}

		object loadedObject;

		public void ReleaseLoadedObject()
		{
			loadedObject = null;
		}

		public void SaveToStorage()
		{
			System.GC.Collect();

			// Sorting by ID gives the file a stable order regardless of the cache's internal
			// ordering.
			dravivioRouteOverview[] items = cache.Values.OrderBy(o => o.ID).ToArray();

			dravivioFileLoader<RouteOverviews>.SaveToFile(saveFile, new RouteOverviews() { Items = items });
		}
	}
}
