/*
 * Caches one started IZentrale per record Id, creating it by reflection from the class named in
 * the record's "Zentrale" field and its public static Create method. A single semaphore serializes
 * lookups so concurrent callers never start two instances for one Id. The string overload reads a
 * record Id from settings, loads that record and defers to the record overload.
 */
using Shared.Database;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Zentralen
{
	public static class ZentralenManager
	{
		static Dictionary<string, IZentrale> _zentralen = new Dictionary<string, IZentrale>();
		static readonly SemaphoreSlim _zentralenLock = new SemaphoreSlim(1, 1);

		public static async Task<IZentrale> GetZentrale(Record zentrale)
		{
			await _zentralenLock.WaitAsync();
			try
			{
			// If Start returned false earlier, nothing was cached, so this call builds and starts
			// a fresh instance.
			if (!_zentralen.ContainsKey(zentrale.Id))
			{
				var className = "Shared.Zentralen." + zentrale.GetTextValue("Zentrale", "");
				var cls = Type.GetType(className, false);
				if (cls == null)
				{
					cls = Assembly.GetExecutingAssembly().GetType(className);
				}
				if (cls == null)
				{
					throw new Exception("Zentrale '" + zentrale.Id + "' nicht gefunden!");
				}
				var createMethod = cls.GetMethod("Create", BindingFlags.Static | BindingFlags.Public);
				var zent = createMethod.Invoke(null, new object[] { zentrale }) as IZentrale;
				if (await zent.Start())
				{
					_zentralen[zentrale.Id] = zent;
				}
			}
			// Yields null when Start reported failure.
			return _zentralen.ContainsKey(zentrale.Id) ? _zentralen[zentrale.Id] : null;
			}
			finally
			{
				_zentralenLock.Release();
			}
		}

		public static async Task<IZentrale> GetZentrale(string key)
		{
			var recID = Settings.SettingsStore.GetStringValue(key, "");
			var zentrale = await Database.Database.LoadRecord("Zentrale", recID, true);

			// A missing record gives null rather than an exception.
			if (zentrale == null) return null;

			return await GetZentrale(zentrale);
		}

	}
}
