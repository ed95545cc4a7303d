using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace EvvoTia.BrokeragePlusV2
{
	/// <summary>
	/// The manual page's treatment of a field it does not read.
	///
	/// A template may carry fields the manual page has no widget for. Those pass through the preset
	/// untouched, and the operator's decision on the manual page must not erase them.
	///
	/// This holds only the raw values the page read, as it found them.
	/// </summary>
	public sealed class MmKeptValues
	{
		private readonly Dictionary<string, string> _kept;

		private MmKeptValues(Dictionary<string, string> kept)
		{
			// A null map, from the private callers or from JSON that reads as null, becomes an
			// empty snapshot, so later lookups never meet a null dictionary.
			_kept = kept ?? new Dictionary<string, string>();
		}

		/// <summary>
		/// Reads back what <see cref="ToJson"/> wrote. Anything unreadable is an empty snapshot,
		/// which keeps nothing.
		/// </summary>
		public static MmKeptValues Parse(string json)
		{
			if (string.IsNullOrWhiteSpace(json)) return new MmKeptValues(null);
			try
			{
				// The text "null" deserializes to a null dictionary rather than throwing, and the
				// constructor turns it into an empty snapshot.
				return new MmKeptValues(JsonConvert.DeserializeObject<Dictionary<string, string>>(json));
			}
			catch (Exception)
			{
				return new MmKeptValues(null);
			}
		}

		/// <summary>A stable document: ordinal key order, so the same snapshot always saves the same bytes.</summary>
		public string ToJson()
		{
			return JsonConvert.SerializeObject(
				_kept.OrderBy(p => p.Key, StringComparer.Ordinal).ToDictionary(p => p.Key, p => p.Value));
		}

		/// <summary>Keep one field's value exactly as it was read.</summary>
		public void Keep(string field, object value)
		{
			if (string.IsNullOrEmpty(field)) return;
			// A null value is kept as an empty string, so Has still reports the field as read.
			// Invariant culture keeps a decimal such as 2.5 readable by Number whatever the
			// machine's locale.
			_kept[field] = value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public bool Has(string field) { return _kept.ContainsKey(field); }

		/// <summary>
		/// The kept value as a number, for messages. Empty when it was absent, not a number, or not
		/// a positive number.
		/// </summary>
		public decimal? Number(string field)
		{
			string text;
			if (!_kept.TryGetValue(field, out text)) return null;
			decimal value;
			// Parsed with the same invariant culture Keep wrote with, so "2.5" never reads as 25
			// under a comma-decimal locale.
			if (!decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out value)) return null;
			return value > 0m ? value : (decimal?)null;
		}

		/// <summary>The kept value as text, for selecting a matching item in a list.</summary>
		public string Text(string field)
		{
			string text;
			return _kept.TryGetValue(field, out text) ? text : null;
		}
	}
}
