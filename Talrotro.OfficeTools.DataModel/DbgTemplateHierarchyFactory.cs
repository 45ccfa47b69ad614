using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Talrotro.OfficeTools.DataModel.DbgService;
using Talrotro.OfficeTools.DataModel.Xltsvsvc;

using NLog;

namespace Talrotro.OfficeTools.DataModel
{
	/// <summary>
	/// Turns template library metadata into a DbgTemplateHeirarchy: category tree, name index, role
	/// list and display texts.
	/// </summary>
	public class DbgTemplateHierarchyFactory
	{
	    private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();
        static DbgTemplateHierarchyFactory()
		{
			// The field initializer above already assigns the same logger.
			LOGGER = LogManager.GetCurrentClassLogger();
		}

        /// <summary>
        /// Fills model from localized metadata. With isDerivTemplates, only templates that have
        /// keyword "DLIB" and the derivatives asset-class id are kept. Templates that are skipped
        /// take no arrayIndex.
        /// </summary>
        public static void PopulateHierarchy(localizedTemplateMetadata_t library, DbgTemplateHeirarchy model, bool isDerivTemplates = false)
        {
            DbgTemplateReferenceLookup dbgTemplateReferenceLookup = new DbgTemplateReferenceLookup(library);

            // Display texts are rebuilt from the asset classes. A duplicate key throws, because
            // Add is used.
            model.DisplayTexts = new Dictionary<string, TemplateLibraryReferencesR>();
            foreach (var assetClass in dbgTemplateReferenceLookup.AssetClasses)
            {
                TemplateLibraryReferencesR refr = new TemplateLibraryReferencesR();
                refr.id = assetClass.Key;
                refr.text = assetClass.Value;
                model.DisplayTexts.Add(refr.id, refr);
            }

            var templates = new List<DbgTemplate>();
            int arrayIndex = 0;
            foreach (var template in library.templateMetadata)
            {
                DbgTemplate dbgTemplate = new DbgTemplate();
                // If this fails partway, the template stays in the list with the fields set so far
                // and is left out of TemplatesByName. Its categories and players are still used
                // below.
                try
                {
                    if (isDerivTemplates)
                    {
                        // Skip over templates that aren't derivatives in their own asset class.
                        if (!template.keywords.Contains("DLIB") || !template.ASSET_CLASSES_LABELS_STRING.Contains("420840"))
                            continue;
                    }

                    // The template is added before its fields are filled, so arrayIndex matches
                    // its position in templates even if a later step throws.
                    templates.Add(dbgTemplate);
                    dbgTemplate.arrayIndex = arrayIndex++;
                    dbgTemplate.date = DateTime.Parse(template.date, CultureInfo.InvariantCulture);
                    dbgTemplate.description = template.description;
                    int len = template.keywords == null ? 0 : template.keywords.Length;
                    dbgTemplate.keywords = new string[len];
                    if (template.keywords != null)
                    {
                        // Keywords arrive with spaces written as "\20". For example, "rate\20swap"
                        // becomes "rate swap".
                        dbgTemplate.keywords = template.keywords.Select(s => s.Replace("\\20", " ")).ToArray();
                    }
                    CopyCategories(template, ref dbgTemplate.categories, isDerivTemplates);
                    dbgTemplate.name = template.name;
                    dbgTemplate.title = template.title;
                    dbgTemplate.type = DbgTemplateType.xls;
                    dbgTemplate.bundleName = template.bundleName;
                    dbgTemplate.bundleVersion = template.bundleVersion;
                    dbgTemplate.imageid = template.imageid;
                    dbgTemplate.version = template.version.ToString();
                    dbgTemplate.players = GetPlayersArray(template, dbgTemplateReferenceLookup);
                    dbgTemplate.modelTypes = new ModelType[] { ModelType.NotApplicable };
                    dbgTemplate.progid = template.progid;
                    // Names are keyed upper-case and trimmed. A duplicate name throws, the error
                    // is logged, and the later template is left out of the index.
                    model.TemplatesByName.Add(dbgTemplate.name.Trim().ToUpper(), dbgTemplate);
                }
                catch (Exception ex)
                {
                    LOGGER.ErrorException("Template data error. ", ex);
                    // Will almost certainly file because of no title, no bitmap etc etc but reporting will give this away
                }

                // categories stays null when the template lists no asset class, so an empty array
                // stands in for it.
                foreach (Category category in dbgTemplate.categories ?? new Category[0])
                {
                    try
                    {

                        DbgTemplateCategory mainCategory = UpdateInsert(model.Categories, category.main);
                        if (String.IsNullOrEmpty(category.sub))
                        {
                            mainCategory.Templates.Add(dbgTemplate);
                        }
                        else
                        {
                            DbgTemplateCategory subcategory = UpdateInsert(
                                mainCategory.SubCategories,
                                category.sub);
                            subcategory.Templates.Add(dbgTemplate);
                        }
                    }
                    catch (Exception ex)
                    {
                        // typically this is because that data is not adhering to the current dataModel.
                        // ie there are 3 or more directories in the categories.
                        LOGGER.ErrorException("Template category error. ", ex);
                        // Will almost certainly file because of no title, no bitmap etc etc but reporting will give this away
                    }
                }

                // players is only set late in the try. If an earlier step threw it is null, so an
                // empty array stands in for it.
                foreach (string player in dbgTemplate.players ?? new string[0])
                {
                    if (!model.Players.ContainsKey(player))
                    {
                        model.Players.Add(player, null);
                    }
                }
            }
            model.Templates = templates.ToArray();
        }

        /// <summary>
        /// Older library format. Categories come from Markets paths, and players and model types
        /// come straight from the source.
        /// </summary>
        public static void PopulateHierarchy(TemplateLibrary library, DbgTemplateHeirarchy model)
        {
            model.DisplayTexts = new Dictionary<string, TemplateLibraryReferencesR>();
            foreach (TemplateLibraryReferencesR refr in library.References.R)
            {
                model.DisplayTexts.Add(refr.id, refr);
            }

            // The array is sized to all templates, so every slot is filled even when a template
            // fails partway.
            model.Templates = new DbgTemplate[library.DBGTemplates.Length];
            int arrayIndex = 0;
            foreach (Template template in library.DBGTemplates)
            {
                DbgTemplate dbgTemplate = new DbgTemplate();
                try
                {
                    model.Templates[arrayIndex] = dbgTemplate;
                    dbgTemplate.arrayIndex = arrayIndex++;
                    dbgTemplate.author = template.author;
                    dbgTemplate.authorUUID = template.authorUUID;
                    dbgTemplate.date = template.date;
                    dbgTemplate.description = template.description;
                    int len = template.Keywords == null ? 0 : template.Keywords.Length;
                    dbgTemplate.keywords = new string[len];
                    if (template.Keywords != null)
                    {
                        Array.Copy(template.Keywords, dbgTemplate.keywords, len);
                    }
                    CopyCategories(template.Markets, ref dbgTemplate.categories);
                    dbgTemplate.name = template.name;
                    dbgTemplate.title = template.title;
                    dbgTemplate.type = (DbgTemplateType)Enum.Parse(typeof(DbgTemplateType), template.type.ToString());
                    dbgTemplate.url = template.url;
                    dbgTemplate.urlBitmap = template.urlBitmap;
                    dbgTemplate.version = template.version;
                    dbgTemplate.players = template.Players;
                    dbgTemplate.modelTypes = template.ModelTypes;
                    dbgTemplate.progid = template.progid;
                    model.TemplatesByName.Add(dbgTemplate.name.Trim().ToUpper(), dbgTemplate);
                }
                catch (Exception ex)
                {
                    LOGGER.ErrorException("Template data error. ", ex);
                    // Will almost certainly file because of no title, no bitmap etc etc but reporting will give this away
                }

                // categories stays null when Markets held no path with at least one entry, so an
                // empty array stands in for it.
                foreach (Category category in dbgTemplate.categories ?? new Category[0])
                {
                    try
                    {

                        DbgTemplateCategory mainCategory = UpdateInsert(model.Categories, category.main);
                        if (String.IsNullOrEmpty(category.sub))
                        {
                            mainCategory.Templates.Add(dbgTemplate);
                        }
                        else
                        {
                            DbgTemplateCategory subcategory = UpdateInsert(
                                mainCategory.SubCategories,
                                category.sub);
                            subcategory.Templates.Add(dbgTemplate);
                        }
                    }
                    catch (Exception ex)
                    {
                        // typically this is because that data is not adhering to the current dataModel.
                        // ie there are 3 or more directories in the categories.
                        LOGGER.ErrorException("Template category error. ", ex);
                        // Will almost certainly file because of no title, no bitmap etc etc but reporting will give this away
                    }
                }

                foreach (string player in dbgTemplate.players ?? new string[0])
                {
                    if (!model.Players.ContainsKey(player))
                    {
                        model.Players.Add(player, null);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the existing category for the key, or adds a new one and returns it.
        /// </summary>
        internal static DbgTemplateCategory UpdateInsert(Dictionary<string, DbgTemplateCategory> dict, string category)
        {
            DbgTemplateCategory ret;
            dict.TryGetValue(category, out ret);
            if (ret == null)
            {
                ret = new DbgTemplateCategory(category);
                dict.Add(category, ret);
            }
            return ret;
        }

        /// <summary>
        /// Each path becomes one Category. F[0] is the main category, and every later entry
        /// overwrites sub, so ["A","B","C"] gives main "A" and sub "C". dst is only allocated once
        /// some path has an entry.
        /// </summary>
        private static void CopyCategories(TPath[] src, ref Category[] dst)
        {
            for (int i = 0; i < src.Length; i++)
            {
                for (int f = 0; f < src[i].F.Length; f++)
                {
                    if (dst == null) { dst = new Category[src.Length]; }
                    if (f == 0)
                    {
                        dst[i].main = src[i].F[f];
                    }
                    else
                    {
                        dst[i].sub = src[i].F[f];
                    }
                }
            }
        }

        /// <summary>
        /// One category for each AOI label. If there is no asset class, categories is left
        /// unchanged, so it can stay null.
        /// </summary>
        private static void CopyCategories(templateMetadata_t srcTemplate, ref Category[] categories, bool isDerivTemplates = false)
        {
            var asset_classes_labels = SplitLabelString(srcTemplate.ASSET_CLASSES_LABELS_STRING);
            if (asset_classes_labels.Length < 1)
            {
                // This template has no asset class listed.
                return;
            }
            var aoi_labels = SplitLabelString(srcTemplate.AOI_LABEL_STRING);
            // An existing array is kept. If it is shorter than the AOI label list, indexing throws
            // below.
            if (categories == null)
            {
                categories = new Category[aoi_labels.Length];
            }

            for (int i = 0; i < aoi_labels.Length; i++)
            {
                if (isDerivTemplates)
                {
                    // For some reason, derivatives aren't organized into a single asset class, so only use the aoi label for categories.
                    categories[i].main = aoi_labels[i];
                }
                else
                {
                    // First label is the asset class for this template.
                    categories[i].main = asset_classes_labels[0];
                    // Second label is the aoi specific to this asset class.
                    categories[i].sub = aoi_labels[i];
                }
            }
        }

        /// <summary>
        /// Role labels are mapped to their English names where the lookup knows them. Unknown
        /// labels are kept as they are.
        /// </summary>
        private static string[] GetPlayersArray(templateMetadata_t srcTemplate, DbgTemplateReferenceLookup dbgTemplateReferenceLookup)
        {
            string[] playerLabels = SplitLabelString(srcTemplate.ROLE_LABEL_STRING);

            // Try to look up the players in a language independent way.
            for (var i = 0; i < playerLabels.Length; i++)
            {
                string english;
                if (dbgTemplateReferenceLookup.TryGetRole(playerLabels[i], out english))
                {
                    playerLabels[i] = english;
                }
            }
            return playerLabels;
        }

        /// <summary>
        /// Splits on commas, drops empty entries and trims. For example, " a, ,b," gives ["a","b"].
        /// A null input throws.
        /// </summary>
        private static string[] SplitLabelString(string str)
        {
            return str.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
        }
	}
}
