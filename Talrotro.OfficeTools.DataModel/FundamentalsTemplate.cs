using System;
using System.Collections.Generic;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// A fundamentals report template: its id at the report service, and its name.
    /// </summary>
    public class FundamentalsTemplate
    {
        public int Id;
        public string Name;
    }

    /// <summary>
    /// The templates of one kind (a template level), by category.
    /// </summary>
    public class FundamentalsTemplateHeirarchy
    {
        public string Name;
        public List<FundamentalsCategory> Categories;
    }

    /// <summary>
    /// A template the user chose.
    /// </summary>
    public class SelectedFundamentalsTemplate
    {
        public FundamentalsTemplate Template;
    }

    /// <summary>
    /// The chosen templates in order; every change raises Changed.
    /// </summary>
    public class TemplateList
    {
        private readonly List<SelectedFundamentalsTemplate> templates;

        public TemplateList(params SelectedFundamentalsTemplate[] templates)
        {
            this.templates = new List<SelectedFundamentalsTemplate>(templates);
        }

        public event EventHandler Changed;

        public SelectedFundamentalsTemplate[] Templates
        {
            get { return templates.ToArray(); }
        }

        public void Add(SelectedFundamentalsTemplate template)
        {
            templates.Add(template);
            OnChanged();
        }

        public void Remove(params SelectedFundamentalsTemplate[] templatesToRemove)
        {
            foreach (SelectedFundamentalsTemplate template in templatesToRemove)
            {
                templates.Remove(template);
            }
            OnChanged();
        }

        private void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, new EventArgs());
            }
        }
    }
}
