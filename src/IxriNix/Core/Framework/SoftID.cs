/*
 * Reads one PlayerPrefs key on each access; the first read finds nothing, so it makes a random id
 * and saves it for later reads.
 */
using System;
using UnityEngine;

namespace IxriNix.Core.Framework
{
	/// <summary>This install's id: made once, then kept in PlayerPrefs.</summary>
	public static class SoftID
	{
		const string PrefsKey = "soft_id";

		public static string id
		{
			get
			{
				string value = PlayerPrefs.GetString(PrefsKey);
				if (string.IsNullOrEmpty(value))
				{
					// The "N" format gives 32 hex digits with no hyphens.
					value = Guid.NewGuid().ToString("N");
					PlayerPrefs.SetString(PrefsKey, value);
					PlayerPrefs.Save();
				}
				return value;
			}
		}
	}
}
