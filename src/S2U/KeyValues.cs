/*
 * Holds parsed key-value pairs as a flat chain of keys joined by peer links, where each key's sub
 * link names the key whose block encloses it, and a key with no such link counts as a master key.
 * Typed getters parse a key's own value, while the keyed getters look a name up with FindKey and
 * fall back to a default. GetEverythingInKey rebuilds one block's direct members by walking peers
 * and following sub links back up.
 */
using System;
using System.Collections.Generic;

namespace S2U
{
	[Serializable]
	public class KeyValues
	{
		private KeyValues m_pPeer;

		private KeyValues m_pSub;

		private KeyValues m_pChain = null;

		public bool isMasterKey => GetFirstSubKey() == null;

		public bool isSubkey;

		private string m_keyName;

		private string m_sValue;

		public KeyValues(string name, string value)
		{
			SetName(name);
			m_sValue = value;
		}
		public override string ToString(){ return m_keyName + " " + m_sValue; }

		public string GetString()
		{
			return m_sValue;
		}

		public int GetInt()
		{
			return int.Parse(m_sValue);
		}

		public ulong GetUint64()
		{
			return ulong.Parse(m_sValue);
		}

		public float GetFloat()
		{
			return float.Parse(m_sValue, System.Globalization.CultureInfo.InvariantCulture);
		}

		public bool GetBool()
		{
			return bool.Parse(m_sValue);
		}

		public bool IsEmpty()
		{
			return m_keyName == null;
		}

		public interval_t GetInterval()
		{
			return new interval_t(m_sValue);
		}

		/// <summary>
		/// Searches this key and every later peer, not just one block, and returns the first whose
		/// name matches exactly, or null once the chain runs out.
		/// </summary>
		public KeyValues FindKey(string keyName, bool bCreate = false)
		{
			KeyValues head = this;

			do
			{
				if(head.m_keyName == keyName)
				{
					break;
				}

				head = head.GetNext();
			}
			while(head != null);

			return head;
		}

		public KeyValues GetNext(){ return m_pPeer; }

		public KeyValues[] GetEverythingInKey()
		{
			if(!isSubkey && !isMasterKey) return null;
			List<KeyValues> keyValues = new List<KeyValues>();
			KeyValues current = this;
			while((current = current.GetNext()) != null)
			{
				// Keys of a nested block are passed over; the first key outside this block ends it.
				KeyValues block = current.GetFirstSubKey();
				while(block != null && block != this) block = block.GetFirstSubKey();
				// For example, with peers A, B (sub A), C (sub B), D (no sub), starting from A: B
				// is added, C is skipped because its links reach A through B, and D stops the walk
				// because its links end at null.
				if(block == null) break;
				if(current.GetFirstSubKey() == this) keyValues.Add(current);
			}
			return keyValues.ToArray();
		}
		public KeyValues GetFirstSubKey(){ return m_pSub; }

		public void SetName(string name){ m_keyName = name; }

		public string GetName(){ return m_keyName; }

		public void SetNextKey(KeyValues nextKey){ m_pPeer = nextKey; }

		public void SetSubkey(KeyValues subkey){ m_pSub = subkey; }

		public int GetInt(string keyName, int defaultValue = 0)
		{
			KeyValues kvChild = FindKey(keyName);

			// A missing key or an empty value yields the default, but text that does not parse
			// throws.
			if(kvChild != null && !string.IsNullOrEmpty(kvChild.m_sValue))
			{
				return int.Parse(kvChild.m_sValue, System.Globalization.CultureInfo.InvariantCulture);
			}

			return defaultValue;
		}

		public long GetInt64(string keyName, long defaultValue = 0)
		{
			KeyValues kvChild = FindKey(keyName);

			if(kvChild != null && !string.IsNullOrEmpty(kvChild.m_sValue))
			{
				return long.Parse(kvChild.m_sValue, System.Globalization.CultureInfo.InvariantCulture);
			}

			return defaultValue;
		}

		public float GetFloat(string keyName, float defaultValue = 0.0f)
		{
			KeyValues kvChild = FindKey(keyName);

			if(kvChild != null && !string.IsNullOrEmpty(kvChild.m_sValue))
			{
				return float.Parse(kvChild.m_sValue, System.Globalization.CultureInfo.InvariantCulture);
			}

			return defaultValue;
		}

		public string GetString(string keyName, string defaultValue = "")
		{
			KeyValues kvChild = FindKey(keyName);

			// A found key returns its value even when that value is null; the default applies only
			// to a missing name.
			if(kvChild != null)
			{
				return kvChild.m_sValue;
			}

			return defaultValue;
		}

		public string GetWString(string keyName, string defaultValue = "")
		{
			return GetString(keyName, defaultValue);
		}

		public bool GetBool(string keyName, bool defaultValue = false)
		{
			KeyValues kvChild = FindKey(keyName);

			if(kvChild != null && !string.IsNullOrEmpty(kvChild.m_sValue))
			{
				// Only "1" or any casing of "true" gives true; any other non-empty value, such as
				// "yes", gives false rather than the default.
				return (kvChild.m_sValue.Equals("1") || kvChild.m_sValue.ToLower().Equals("true"));
			}

			return defaultValue;
		}
	}
}
