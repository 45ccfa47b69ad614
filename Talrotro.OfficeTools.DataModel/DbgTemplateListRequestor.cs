/*
 * Fetches the template catalogue XML from a local or configured web service and deserializes it
 * into `DBGTemplates`. `PopulateHeirarchy` then copies each entry into a `DbgTemplateHeirarchy`,
 * filling the flat array, the name index and the category tree. Set `HostIP` before
 * `RequestTemplates` to target a host other than loopback. Any request failure is logged and
 * rethrown as `TemplateRequestException`, so deserialization runs only after a successful call.
 */
using System;
using System.IO;
using System.Globalization;
using System.Net;
using System.Xml;
using System.Xml.Serialization;

using Talrotro.OfficeTools.DataModel.DbgService;
using Talrotro.SCIF;

using NLog;

namespace Talrotro.OfficeTools.DataModel
{
    [Obsolete("See remarks on RequestTemplate() and PopulateHierarchy() methods")]
	public class DbgTemplateListRequestor
	{
		/// <summary>
		/// Replaced with a new service instance on every `RequestTemplates` call.
		/// </summary>
		private Service dbgService;
        readonly static Logger LOGGER = LogManager.GetCurrentClassLogger();
        private string _hostIP = null;
        /// <summary>
        /// Connections are opened under this group name so the group can be closed as soon as the
        /// response arrives.
        /// </summary>
        const string CONNECTION_GROUP = "DbgServices";

        /// <summary>
        /// Must use Talrotro.OfficeTools.DocumentTemplateTool.Accessors.ITemplateInventoryAccessor
        /// because only the UI layer should ever call this class.
        /// </summary>
        [Obsolete("See Talrotro.OfficeTools.DocumentTemplateTool.Accessors.ITemplateInventoryAccessor")]
		public void RequestTemplates(DbgTemplateHeirarchy model, CultureInfo uiCulture)
		{
            string resultString = "";

			dbgService = new Service();
            dbgService.ConnectionGroupName = CONNECTION_GROUP;
            try
            {
                string url;
                if (!string.IsNullOrEmpty(_hostIP))
                {
                    url = "http://" + _hostIP + "/webservices/faweb/DbgServices/Service.asmx";
                }
                else
                {
                    url = "http://127.0.0.1:8290/webservices/faweb/DbgServices/Service.asmx";
                }

                dbgService.Url = url.Replace("8290", SCPortFactory.Factory().Value.ToString());
                // English cultures request "DbgTemplates2.xml", while fr-FR requests
                // "DbgTemplates2_fr-FR.xml".
                string languageAppendString = uiCulture.TwoLetterISOLanguageName == "en" ? "" : "_" + uiCulture.Name;
                string fileName = string.Format("DbgTemplates2{0}.xml", languageAppendString);
                resultString = dbgService.GetDbgTemplates(fileName);
                // The connection group is closed only on the success path; when the call throws,
                // the catch blocks rethrow without closing it.
                ServicePointManager.FindServicePoint(new Uri(dbgService.Url)).CloseConnectionGroup(CONNECTION_GROUP);
            }
            catch (System.Net.WebException e)
            {
                LOGGER.ErrorException("DBG Template request web exception while requesting " + dbgService.Url, e);
                // Wrapping web errors separately keeps network failures distinguishable from the
                // catch-all case below.
                throw new TemplateRequestException("DBG Template request web exception", e);
            }
            catch (Exception ex)
            {
                LOGGER.ErrorException("CatchAll exception while requesting " + dbgService.Url, ex);
                throw new TemplateRequestException("CatchAll:" + ex.Message, ex);
            }
            StringReader strReader = new StringReader(resultString);
            XmlSerializer deserializer = new XmlSerializer(typeof(DBGTemplates));

            XmlReader xmlReader = XmlReader.Create(strReader);
            // The `as` cast yields null when the root type does not match, and `PopulateHeirarchy`
            // would then fail on `templates.Template`.
            DBGTemplates templates = deserializer.Deserialize(xmlReader) as DBGTemplates;
            PopulateHeirarchy(templates, model);
        }

        /// <summary>
        /// Write-only; when left null or empty, the loopback address is used.
        /// </summary>
        public string HostIP
        {
            set { _hostIP = value; }
        }
        /// <summary>
        /// Use Talrotro.OfficeTools.DataModel.TemplateHierarchyFactory to populate the model
        /// </summary>
        [Obsolete("See Talrotro.OfficeTools.DataModel.TemplateHierarchyFactory")]
        public void PopulateHeirarchy(DBGTemplates templates, DbgTemplateHeirarchy model)
        {
			// The array is sized to the source count, and each slot is filled before any field is
			// copied. A template whose copy throws partway therefore stays in the array, partly
			// filled.
			model.Templates = new DbgTemplate[templates.Template.Length];
			int arrayIndex = 0;
			foreach(Template template in templates.Template)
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
					if(template.Keywords != null)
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
					dbgTemplate.players= template.Players;
					dbgTemplate.modelTypes = template.ModelTypes;
                    // A null name or a duplicate normalized name throws here and is logged by the
                    // catch. The template is then kept in `Templates` but not in
                    // `TemplatesByName`, though it is still placed in categories below.
                    model.TemplatesByName.Add(dbgTemplate.name.Trim().ToUpper(), dbgTemplate);
				}
				catch (Exception ex)
				{
                    LOGGER.ErrorException("Template data error. ",ex); 
					// Will almost certainly file because of no title, no bitmap etc etc but reporting will give this away
				}
                	
				// `categories` stays null when no market path had any entry, so an empty array
				// stands in for it.
				foreach(Category category in dbgTemplate.categories ?? new Category[0])
				{
					try
					{
						// A template with a subcategory is added only under that subcategory; its
						// main category is still created if missing, but it does not list the
						// template directly.
						if(String.IsNullOrEmpty(category.sub))
						{
							DbgTemplateHierarchyFactory.UpdateInsert(model.Categories, category.main).Templates.Add(dbgTemplate);
						}
						else
						{
							DbgTemplateHierarchyFactory.UpdateInsert(DbgTemplateHierarchyFactory.UpdateInsert(model.Categories, category.main).SubCategories, category.sub).Templates.Add(dbgTemplate);
						}
					}
						catch (Exception ex)
					{
						// typically this is because that data is not adhering to the current dataModel.
						// ie there are 3 or more directories in the categories.
                        LOGGER.ErrorException("Template category error. ",ex); 
						// Will almost certainly file because of no title, no bitmap etc etc but reporting will give this away
					}
				}
			}

        }

        /// <summary>
        /// For each path, the first entry becomes `main`, and every later entry overwrites `sub`,
        /// so only the last one remains. For example, {"Equity","Options","Exotic"} gives main
        /// "Equity" and sub "Exotic". The array is allocated on the first entry found, so paths
        /// that are all empty leave `dst` null.
        /// </summary>
        private void CopyCategories(TPath[] src, ref Category[] dst)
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
    }
}
