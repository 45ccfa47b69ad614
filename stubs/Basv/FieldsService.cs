// Stand-in for the desktop fields service ("xlfpsvc" 1.3) and its messages, which the service's
// schema defines. It answers from the field table shipped beside the program (api/bbfields.tbl):
// categories by name, fields by the words of their mnemonic and description, and fields by
// mnemonic.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Talrotro.Api.FieldsProxy
{
    public class FieldsServiceDesktopRequest
    {
        /// <summary>A CategorySearchSpecification, FieldsSearchSpecification or FieldLookupSpecification.</summary>
        public object Item;
    }

    /// <summary>Categories whose name holds the text (all, when it is empty).</summary>
    public class CategorySearchSpecification
    {
        public string SearchText;
    }

    /// <summary>Fields whose mnemonic or description holds every word of the text, in a category if one is named.</summary>
    public class FieldsSearchSpecification
    {
        public string SearchText;
        public string CategoryName;
    }

    public class FieldLookupSpecification
    {
        public string[] Mnemonics;
    }

    public class FieldsServiceDesktopResponse
    {
        public FieldCategory[] Categories = new FieldCategory[0];
        public FieldInformation[] Fields = new FieldInformation[0];
        /// <summary>What the service could not answer, or null.</summary>
        public string Error;
    }

    public class FieldCategory
    {
        public string Name;
        public string[] SubCategories;
    }

    public class FieldInformation
    {
        public string Mnemonic;
        public string Id;
        public string Description;
        public string CategoryName;
        public string SubCategoryName;
    }
}

namespace Talrotro.OfficeTools.DataModel.Basv
{
    using Talrotro.Api.FieldsProxy;

    internal static class FieldsService
    {
        public const string Name = "xlfpsvc";
        public const byte MajorVersion = 1;

        /// <summary>The table, read on the first request that finds it.</summary>
        private static readonly Lazy<List<FieldInformation>> Fields = new Lazy<List<FieldInformation>>(Table, System.Threading.LazyThreadSafetyMode.PublicationOnly);

        /// <summary>The table's fields; a line is category id|category|sub id|sub category|id|description|mnemonic|...</summary>
        private static List<FieldInformation> Table()
        {
            string file = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "api"), "bbfields.tbl");
            List<FieldInformation> fields = new List<FieldInformation>();
            foreach (string line in File.ReadAllLines(file))
            {
                string[] parts = line.Split('|');
                if (parts.Length > 6 && parts[0] != "0")
                    fields.Add(new FieldInformation { CategoryName = parts[1], SubCategoryName = parts[3], Id = parts[4], Description = parts[5], Mnemonic = parts[6] });
            }
            return fields;
        }

        public static FieldsServiceDesktopResponse Answer(FieldsServiceDesktopRequest request)
        {
            List<FieldInformation> table = Fields.Value;
            FieldsServiceDesktopResponse response = new FieldsServiceDesktopResponse();
            CategorySearchSpecification categorySearch = request.Item as CategorySearchSpecification;
            FieldsSearchSpecification fieldsSearch = request.Item as FieldsSearchSpecification;
            FieldLookupSpecification lookup = request.Item as FieldLookupSpecification;
            if (categorySearch != null)
            {
                string text = categorySearch.SearchText ?? "";
                response.Categories = table.GroupBy(f => f.CategoryName)
                    .Where(g => g.Key.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    .Select(g => new FieldCategory { Name = g.Key, SubCategories = g.Select(f => f.SubCategoryName).Distinct().ToArray() })
                    .ToArray();
            }
            else if (fieldsSearch != null)
            {
                string[] words = (fieldsSearch.SearchText ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                response.Fields = table.Where(f => string.IsNullOrEmpty(fieldsSearch.CategoryName) || string.Equals(f.CategoryName, fieldsSearch.CategoryName, StringComparison.OrdinalIgnoreCase))
                    .Where(f => words.All(w => (f.Mnemonic + " " + f.Description).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                    .ToArray();
            }
            else if (lookup != null)
            {
                List<FieldInformation> found = new List<FieldInformation>();
                List<string> unknown = new List<string>();
                foreach (string mnemonic in lookup.Mnemonics ?? new string[0])
                {
                    FieldInformation field = table.FirstOrDefault(f => string.Equals(f.Mnemonic, mnemonic, StringComparison.OrdinalIgnoreCase));
                    if (field != null)
                        found.Add(field);
                    else
                        unknown.Add(mnemonic);
                }
                response.Fields = found.ToArray();
                if (unknown.Count > 0)
                    response.Error = "Unknown field: " + string.Join(", ", unknown);
            }
            else
            {
                response.Error = "Unknown request " + (request.Item == null ? "(none)" : request.Item.GetType().Name);
            }
            return response;
        }
    }
}
