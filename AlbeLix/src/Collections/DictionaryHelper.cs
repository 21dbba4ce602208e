/*
 * Merges dictionaries without overwriting and parses command-line arguments into key/value pairs,
 * rejoining quoted values that were split at spaces.
 */
using System.Collections.Generic;
using System;

namespace AlbeLix.Collections
{
	public class DictionaryHelper<T, U>
	{
		/// <summary>
		/// Adds only keys missing from the target, so its existing values win: {a:1,b:2} into {b:9}
		/// gives {b:9,a:1}.
		/// </summary>
		public static void Merge(Dictionary<T, U> thisone, ref Dictionary<T, U> intothatone)
		{
			foreach (T key in thisone.Keys)
			{
				if (!intothatone.ContainsKey(key))
				{
					intothatone.Add(key, thisone[key]);
				}
			}
		}
	}

	public class DictionaryHelper
	{
		/// <summary>
		/// Keys whose lowercase form is in the list are stored lowercased; a later duplicate
		/// replaces an earlier one.
		/// </summary>
		public static Dictionary<string, string> CommandLineArgsToDictionary(string[] args, List<string> possibleCommandLineArgKeys)
		{
			var dict = new Dictionary<string, string>();
			string s = string.Empty;
			string key = string.Empty;
			foreach (var arg in args)
			{
				if (!string.IsNullOrEmpty(arg))
				{
					// A bare word outside a pending quoted value becomes a key with a null value.
					if (!arg.Contains("=") && string.IsNullOrEmpty(s))
					{
						if (dict.ContainsKey(arg))
							dict.Remove(arg);
						dict.Add(arg, null);
					}
					else
					{
						if (string.IsNullOrEmpty(s))
						{
							string[] tmp = arg.Split(new char[] { '=' }, 2);
							string k = tmp[0];
							string v = tmp[1];
							// An opening quote without a closing one starts collecting: Name="My
							// followed by App" yields the value My App for Name.
							if (v.StartsWith("\"") && !v.EndsWith("\""))
							{
								s = v;
								if (possibleCommandLineArgKeys.Contains(k.ToLower()))
								{
									k = k.ToLower();
								}
								key = k;
							}
							else
							{
								k = k.Trim(new char[] { '"' });
								if (possibleCommandLineArgKeys.Contains(k.ToLower()))
								{
									k = k.ToLower();
								}
								v = v.Trim(new char[] { '"' });
								if (dict.ContainsKey(k))
									dict.Remove(k);
								dict.Add(k, v);
							}
						}
						else
						{
							if (arg.EndsWith("\""))
							{
								s = string.Format("{0} {1}", s, arg);
								var k = key.Trim(new char[] { '"' });
								if (dict.ContainsKey(k))
									dict.Remove(k);
								dict.Add(k, s.Trim(new char[] { '"' }));
								key = string.Empty;
								s = string.Empty;
							}
							else
								s = string.Format("{0} {1}", s, arg);
						}
					}
				}
			}
			return dict;
		}
	}
}
