/*
 * Holds the state for choosing fundamentals templates: the available template hierarchy and the
 * list of selected templates. It raises the Model update event whenever either of them changes.
 * Each event carries FundamentalsFieldsModelEventArgs naming which of the two properties changed.
 */
using System;
using System.Collections.Generic;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// Carries the changed property to listeners and cannot be altered after construction.
    /// </summary>
    public class FundamentalsFieldsModelEventArgs : EventArgs
    {
        public FundamentalsFieldsModelEventArgs(FundamentalsFieldsModelProperty property)
        {
            _property = property;
        }

        public FundamentalsFieldsModelProperty Property { get { return _property; } }
        FundamentalsFieldsModelProperty _property;
    }

    public class FundamentalsCategory
    {
        public string Name;
        public List<FundamentalsTemplate> Templates;
    }

    public class FundamentalsFieldsModel : Model
    {
        public static readonly string MODEL_NAME = "FundamentalsFieldsModel";

        public FundamentalsFieldsModel()
        {
            // The selected list starts empty and is created only here. SelectedTemplates has no
            // setter, so this subscription stays on the same list for the model's lifetime, and
            // each Changed event from that list is re-raised as a SelectedTemplates update.
            _selectedTemplates = new TemplateList(new SelectedFundamentalsTemplate[] { });
            _selectedTemplates.Changed += new EventHandler(_selectedTemplates_Changed);
        }

        public List<FundamentalsTemplateHeirarchy> TemplateHeirarchy
        {
            get
            {
                return _templateHeirarchy;
            }
            set
            {
                // The event fires on every assignment, including reassigning the same list or
                // null. Changes made inside the existing list raise nothing.
                _templateHeirarchy = value;
                FireUpdateModelEvent(new FundamentalsFieldsModelEventArgs(FundamentalsFieldsModelProperty.TemplateHeirarchy));
            }
        }

        public TemplateList SelectedTemplates
        {
            get { return _selectedTemplates; }
        }

        void _selectedTemplates_Changed(object sender, EventArgs e)
        {
            FireUpdateModelEvent(new FundamentalsFieldsModelEventArgs(FundamentalsFieldsModelProperty.SelectedTemplates));
        }

        List<FundamentalsTemplateHeirarchy> _templateHeirarchy;
        TemplateList _selectedTemplates;
    }
}
