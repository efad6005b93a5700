using System;
using System.Collections;
using System.Globalization;

namespace DB
{
	/// <summary>
	/// Copies values out of the tables the server sends into typed fields. Each UpdateData with a ref
	/// field leaves the field alone when the key is missing or the value cannot be read as the
	/// field's type, and answers whether the field now holds a different value. The out forms set the
	/// field to its default first and answer whether a value was read.
	/// </summary>
	public static class DatabaseTools
	{
		#region Conversion
		static bool IsNumber(object value)
		{
			return value is long || value is int || value is double || value is float || value is short
				|| value is byte || value is sbyte || value is ushort || value is uint || value is ulong || value is decimal;
		}

		static bool TryGetLong(object value, out long result)
		{
			result = 0;
			if (value == null)
				return false;
			if (value is bool)
			{
				result = (bool)value ? 1 : 0;
				return true;
			}
			if (value is double || value is float || value is decimal)
			{
				result = (long)Convert.ToDouble(value, CultureInfo.InvariantCulture);
				return true;
			}
			if (IsNumber(value))
			{
				result = Convert.ToInt64(value, CultureInfo.InvariantCulture);
				return true;
			}
			if (value is Enum)
			{
				result = Convert.ToInt64(value, CultureInfo.InvariantCulture);
				return true;
			}
			string text = value.ToString().Trim();
			if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
				return true;
			double d;
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
			{
				result = (long)d;
				return true;
			}
			bool b;
			if (bool.TryParse(text, out b))
			{
				result = b ? 1 : 0;
				return true;
			}
			return false;
		}

		static bool TryGetDouble(object value, out double result)
		{
			result = 0;
			if (value == null)
				return false;
			if (value is bool)
			{
				result = (bool)value ? 1 : 0;
				return true;
			}
			if (IsNumber(value))
			{
				result = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				return true;
			}
			return double.TryParse(value.ToString().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
		}

		static bool TryGetBool(object value, out bool result)
		{
			result = false;
			if (value == null)
				return false;
			if (value is bool)
			{
				result = (bool)value;
				return true;
			}
			string text = value.ToString().Trim();
			if (bool.TryParse(text, out result))
				return true;
			double d;
			if (TryGetDouble(value, out d))
			{
				result = d != 0;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads value as the given type: numbers from numbers or numeric text, enums from their number
		/// or name, strings from any value, other types when the value already is one.
		/// </summary>
		public static bool TryConvert(object value, Type type, out object result)
		{
			result = null;
			if (value == null)
				return false;
			if (type == typeof(object) || (type != typeof(string) && type.IsInstanceOfType(value) && !type.IsValueType))
			{
				result = value;
				return true;
			}
			if (type == typeof(string))
			{
				result = value is IFormattable ? ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture) : value.ToString();
				return true;
			}
			if (type == typeof(bool))
			{
				bool b;
				if (!TryGetBool(value, out b))
					return false;
				result = b;
				return true;
			}
			if (type.IsEnum)
			{
				long n;
				if (TryGetLong(value, out n))
				{
					result = Enum.ToObject(type, n);
					return true;
				}
				try
				{
					result = Enum.Parse(type, value.ToString().Trim(), true);
					return true;
				}
				catch (ArgumentException)
				{
					return false;
				}
			}
			if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
			{
				double d;
				if (!TryGetDouble(value, out d))
					return false;
				result = Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
				return true;
			}
			if (type.IsPrimitive)
			{
				long n;
				if (!TryGetLong(value, out n))
					return false;
				try
				{
					result = Convert.ChangeType(n, type, CultureInfo.InvariantCulture);
				}
				catch (OverflowException)
				{
					return false;
				}
				return true;
			}
			if (type.IsInstanceOfType(value))
			{
				result = value;
				return true;
			}
			return false;
		}

		static bool Read<T>(object value, ref T field)
		{
			object result;
			if (!TryConvert(value, typeof(T), out result))
				return false;
			T newValue = (T)result;
			if (object.Equals(newValue, field))
				return false;
			field = newValue;
			return true;
		}

		static bool Read<T>(Hashtable data, string key, ref T field)
		{
			if (data == null || key == null || !data.ContainsKey(key))
				return false;
			return Read(data[key], ref field);
		}
		#endregion

		#region Value in a table under a key
		public static bool UpdateData(Hashtable data, string key, ref long field) { return Read(data, key, ref field); }
		public static bool UpdateData(Hashtable data, string key, ref int field) { return Read(data, key, ref field); }
		public static bool UpdateData(Hashtable data, string key, ref short field) { return Read(data, key, ref field); }
		public static bool UpdateData(Hashtable data, string key, ref byte field) { return Read(data, key, ref field); }
		public static bool UpdateData(Hashtable data, string key, ref uint field) { return Read(data, key, ref field); }
		public static bool UpdateData(Hashtable data, string key, ref ulong field) { return Read(data, key, ref field); }
		public static bool UpdateData(Hashtable data, string key, ref float field) { return Read(data, key, ref field); }
		public static bool UpdateData(Hashtable data, string key, ref double field) { return Read(data, key, ref field); }
		public static bool UpdateData(Hashtable data, string key, ref bool field) { return Read(data, key, ref field); }
		public static bool UpdateData(Hashtable data, string key, ref string field) { return Read(data, key, ref field); }
		public static bool UpdateData(Hashtable data, string key, ref ArrayList field) { return Read(data, key, ref field); }
		public static bool UpdateData(Hashtable data, string key, ref Hashtable field) { return Read(data, key, ref field); }
		public static bool UpdateData(Hashtable data, string key, ref object field) { return Read(data, key, ref field); }

		/// <summary>
		/// Sets field to the value under key read as T, or to T's default when there is none.
		/// </summary>
		public static bool UpdateData<T>(Hashtable data, string key, out T field)
		{
			field = default(T);
			if (data == null || key == null || !data.ContainsKey(key))
				return false;
			return UpdateData(data[key], out field);
		}
		#endregion

		#region Single value
		public static bool UpdateData(object value, ref long field) { return Read(value, ref field); }
		public static bool UpdateData(object value, ref int field) { return Read(value, ref field); }
		public static bool UpdateData(object value, ref short field) { return Read(value, ref field); }
		public static bool UpdateData(object value, ref byte field) { return Read(value, ref field); }
		public static bool UpdateData(object value, ref uint field) { return Read(value, ref field); }
		public static bool UpdateData(object value, ref ulong field) { return Read(value, ref field); }
		public static bool UpdateData(object value, ref float field) { return Read(value, ref field); }
		public static bool UpdateData(object value, ref double field) { return Read(value, ref field); }
		public static bool UpdateData(object value, ref bool field) { return Read(value, ref field); }
		public static bool UpdateData(object value, ref string field) { return Read(value, ref field); }

		/// <summary>
		/// Sets field to value read as T, or to T's default when it cannot be read.
		/// </summary>
		public static bool UpdateData<T>(object value, out T field)
		{
			field = default(T);
			object result;
			if (!TryConvert(value, typeof(T), out result))
				return false;
			field = (T)result;
			return true;
		}
		#endregion

		#region Keys
		/// <summary>
		/// The key of one entry of a "del" list: the entry itself when it is a plain value, else its
		/// value under keyName. 0 when there is none.
		/// </summary>
		internal static long GetKey(object entry, string keyName)
		{
			long key = 0;
			Hashtable table = entry as Hashtable;
			if (table != null)
				UpdateData(table, keyName, ref key);
			else
				UpdateData(entry, ref key);
			return key;
		}
		#endregion

		#region Row helpers
		/// <summary>
		/// Sets an enum field from the value under key (its number or name); answers whether it
		/// changed.
		/// </summary>
		internal static bool UpdateEnum<T>(Hashtable data, string key, ref T field) where T : struct
		{
			return Read(data, key, ref field);
		}

		/// <summary>
		/// Replaces dict with the table under key, each key and value read as TKey and TValue;
		/// answers whether the table was there.
		/// </summary>
		internal static bool UpdateDictionary<TKey, TValue>(Hashtable data, string key, System.Collections.Generic.Dictionary<TKey, TValue> dict)
		{
			Hashtable table = data != null && key != null ? data[key] as Hashtable : null;
			if (table == null)
				return false;
			dict.Clear();
			foreach (DictionaryEntry entry in table)
			{
				TKey k;
				TValue v;
				if (UpdateData(entry.Key, out k) && UpdateData(entry.Value, out v))
					dict[k] = v;
			}
			return true;
		}

		/// <summary>
		/// Replaces list with the list under key, each item read as T; answers whether the list was
		/// there.
		/// </summary>
		internal static bool UpdateList<T>(Hashtable data, string key, System.Collections.Generic.List<T> list)
		{
			ArrayList items = data != null && key != null ? data[key] as ArrayList : null;
			if (items == null)
				return false;
			list.Clear();
			for (int i = 0; i < items.Count; ++i)
			{
				T item;
				if (UpdateData(items[i], out item))
					list.Add(item);
			}
			return true;
		}
		#endregion

		#region Containers
		/// <summary>
		/// Hands orgData on as a table; answers whether it is one.
		/// </summary>
		public static bool CheckAndParseOrgData(object orgData, out Hashtable data)
		{
			data = orgData as Hashtable;
			return data != null;
		}

		/// <summary>
		/// Hands orgData on as a list; answers whether it is one.
		/// </summary>
		public static bool CheckAndParseOrgData(object orgData, out ArrayList data)
		{
			data = orgData as ArrayList;
			return data != null;
		}
		#endregion
	}
}
