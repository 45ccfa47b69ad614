/*
 * Holds the in-memory template catalogue that the populating code fills in. Templates are grouped
 * by main category and then subcategory, indexed by upper-cased name and kept as a flat array.
 * Player names are collected as dictionary keys, and `DisplayTexts` maps identifiers to localized
 * labels. `DisplayTexts` starts out null, so it must be assigned before `FindDisplayName` or
 * `OrderDisplay` is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Talrotro.OfficeTools.DataModel.DbgService;

namespace Talrotro.OfficeTools.DataModel
{
	public class DbgTemplateHeirarchy
	{
		/// <summary>
		/// Top-level categories keyed by their main name; each category can hold one further level
		/// of subcategories.
		/// </summary>
		public Dictionary<string, DbgTemplateCategory> Categories = new Dictionary<string, DbgTemplateCategory>();
		/// <summary>
		/// Only the keys matter here; values are added as null, so this acts as a set of player
		/// names.
		/// </summary>
		public Dictionary<string, object> Players = new Dictionary<string, object>();
        public Dictionary<string, TemplateLibraryReferencesR> DisplayTexts = null;
        /// <summary>
        /// Keys are trimmed and upper-cased template names, so lookups must normalize names the
        /// same way.
        /// </summary>
        public Dictionary<string, DbgTemplate> TemplatesByName = new Dictionary<string, DbgTemplate>();
		/// <summary>
		/// Flat array of templates; each template's `arrayIndex` is its slot in this array.
		/// </summary>
		public DbgTemplate[] Templates = null;
        private bool _isBasv;

        public DbgTemplateHeirarchy(bool isBasv = false)
        {
            _isBasv = isBasv;
        }

		/// <summary>
		/// Returns the localized text for an identifier, or the identifier itself when it has no
		/// entry; for example, an unknown "XYZ" comes back as "XYZ".
		/// </summary>
		public string FindDisplayName(string enumName)
		{
			TemplateLibraryReferencesR refr;
			DisplayTexts.TryGetValue(enumName, out refr);
			if (refr==null)
			{
				return enumName;
			}
			return refr.text;
		}

		/// <summary>
		/// Returns the dictionary's values ordered by display text, falling back to the raw key
		/// when no text exists. Keys are compared with the default string comparer. Two keys that
		/// resolve to the same text make `SortedList.Add` throw an `ArgumentException`.
		/// </summary>
		public List<object> OrderDisplay(Dictionary<string, object> dict)
		{
			List<object> list = new List<object>();
			SortedList<string, object> sl = new SortedList<string, object>();
			foreach(KeyValuePair<string, object> pair in dict)
			{
				TemplateLibraryReferencesR refr;
				DisplayTexts.TryGetValue(pair.Key, out refr);
				if (refr==null)
				{
					sl.Add(pair.Key, pair.Value);
				}
				else
				{
					sl.Add(refr.text, pair.Value);
				}
			}
			list.AddRange(sl.Values);
			return list;
		}
	}

	public class DbgTemplateCategory
	{
		public string Name;
		public List<DbgTemplate> Templates = new List<DbgTemplate>();
		public Dictionary<string, DbgTemplateCategory> SubCategories = new Dictionary<string, DbgTemplateCategory>();

		public DbgTemplateCategory(string category)
		{
			Name = category.ToString();
		}
	}

    /// <summary>
    /// Generic variant whose subcategories are keyed by `S`; each subcategory is itself keyed by
    /// `int`.
    /// </summary>
    public class DbgTemplateCategory<T,S>
    {
        public string Name;
        public List<DbgTemplate> Templates = new List<DbgTemplate>();
		public Dictionary<S, DbgTemplateCategory<S, int>> SubCategories = new Dictionary<S, DbgTemplateCategory<S, int>>();

        public DbgTemplateCategory(T category)
        {
            Name = category.ToString();
        }
    }

	public class DbgTemplate
	{
		public Category[] categories;
		public bool isIncluded = true;
		public string[] players;
        public ModelType[] modelTypes;
        public string progid;
		public string[] keywords;
		public string[] relatedFunctions;
		public string version;
		public string urlBitmap;
		public string url;
		public DbgTemplateType type;
		public string title;
		public string name;
		public string description;
        public DateTime date;
		public int authorUUID;
		public string author;
        public int imageid;
        public string bundleName;
        public string bundleVersion;
        /// <summary>
        /// Position of this template in `DbgTemplateHeirarchy.Templates`, assigned in order as
        /// templates are copied.
        /// </summary>
        public int arrayIndex;
		public override string ToString()
		{
			return name;
		}
	}
}
