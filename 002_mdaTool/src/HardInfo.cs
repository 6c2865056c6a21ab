/*
 * Runs a WMI "SELECT * FROM" query for one class once, at construction, and caches the results.
 * Its methods then return that class's string-typed property values. If the query fails, the cache
 * is null and both getters return null rather than an empty sequence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace mdaTool
{
	public class HardInfo
	{
		private readonly IEnumerable<ManagementObject> _managementObject;

		public HardInfo(string wmiClass)
		{
			using (var searcher = new ManagementObjectSearcher("SELECT * FROM " + wmiClass))
			{
				try
				{
					using (var collection = searcher.Get())
					{
						_managementObject = collection.Cast<ManagementObject>().ToList();
					}
				}
				catch
				{
					_managementObject = null;
					Util.Log("ManagementObjectSearcher change failed");
				}
			}
		}

		public IEnumerable<string> GetWmiProperties(string wmiProperty)
		{
			// OfType<string> drops null values and values that are not strings.
			return _managementObject?.Select(x => x.GetPropertyValue(wmiProperty)).OfType<string>();
		}

		public IEnumerable<string> GetWmiProperties(string wmiProperty, System.Func<ManagementObject, bool> filter)
		{
			return _managementObject?.Where(filter).Select(x => x.GetPropertyValue(wmiProperty)).OfType<string>();
		}
	}
}
