/*
 * Walks a deserialized scenario tree by a path of indices to produce one scenario's field list,
 * turning each field name into an IField through the supplied factory. Each GetFieldList call also
 * records that scenario's excluded override names, which GetFilteredOverrides later uses. When the
 * top-level category changes, it converts the category's market list into the MARKETSECTOR values
 * exposed by ApplicableMarketSectors. Callers therefore need GetFieldList before the other two
 * give results; before that call, ApplicableMarketSectors returns null and GetFilteredOverrides
 * returns the overrides unfiltered.
 */
using System;
using Talrotro.Api.DataTypes;
using Talrotro.Api.Metadata;
using System.Collections.Generic;

namespace Talrotro.OfficeTools.DataModel
{
    public class ScenarioSelectionModel
    {
        #region Private Members
        private readonly Scenarios _scenarios = null;
        private readonly Converter<String, IField> fieldFactory;
        private readonly FieldList _selectedFieldList;
        /// <summary>
        /// Starts at int.MinValue, which no list index matches, so the first GetFieldList call
        /// always fills the category market sectors.
        /// </summary>
        private int _categoryIndex = int.MinValue;
        private MARKETSECTOR[] _categoryMarketSectors = null;
        /// <summary>
        /// Set from the scenario chosen by the last GetFieldList call; null or empty means no
        /// override is filtered out.
        /// </summary>
        private string[] _excludedOverrideFields = null;
        #endregion

        public ScenarioSelectionModel(Scenarios scenarios, Converter<String, IField> fieldFactory)
        {
            _scenarios = scenarios;
            this.fieldFactory = fieldFactory;
            _selectedFieldList = new FieldList(new IField[] { });
        }

        #region Public member properties
        public FieldList SelectedFieldList
        {
            get
            {
                return _selectedFieldList;
            }
        }

        public Scenarios AvailableScenarios
        {
            get
            {
                return _scenarios;
            }
        }

        public MARKETSECTOR[] ApplicableMarketSectors
        {
            get
            {
                return _categoryMarketSectors;
            }
        }

        /// <summary>
        /// Returns the overrides that equal none of the excluded fields; excluded names that the
        /// factory turns into null match nothing. With no exclusions, the same array instance comes
        /// back.
        /// </summary>
        public IField[] GetFilteredOverrides(IField[] overrides)
        {
            if (this._excludedOverrideFields != null && this._excludedOverrideFields.Length > 0)
            {
                var excluded = Array.ConvertAll(this._excludedOverrideFields, fieldFactory);
                return Array.FindAll(overrides, field => !Array.Exists(excluded, delegate(IField test)
                {
                    if (test == null) return false;
                    return test.Equals(field);
                }));
            }
            else
            {
                return overrides;
            }
        }
        #endregion

        #region Public Methods
        public void ClearFieldList()
        {
            if (!_selectedFieldList.Empty()) _selectedFieldList.Remove(_selectedFieldList.Fields);
        }

        /// <summary>
        /// The path is category, then function scenario, then any nested CategoryScenario levels;
        /// e.g. {0,1,2} selects MarketSectorCategory[0].FunctionScenario[1].Items[2]. The first
        /// item of the final level must be a BidAskScenario when isBid has a value, or a plain
        /// Scenario when it is null, or the cast throws.
        /// </summary>
        public IField[] GetFieldList(bool? isBid, List<int> indicies)
        {
            ClearFieldList();
            List<IField> fields = new List<IField>();
            FunctionScenarioType functionScenario;
            ScenarioType scenario;

            int indiciesLength = indicies.Count;
            if(indiciesLength < 2) throw new System.ArgumentException("Error: GetFieldList called with less than 2 index levels.");

            //first index is the market sector category
            int index = indicies[0];
            functionScenario = _scenarios.MarketSectorCategory[index].FunctionScenario[indicies[1]];
            
            //additional indicies are for nested functions
            for (int i = 2; i < indiciesLength; ++i)
            {
                functionScenario = (FunctionScenarioType)functionScenario.Items[indicies[i]];
            }

            // check if this is a bid/ask scenario
            if (isBid.HasValue)
            {
                if (isBid.Value)
                    scenario = ((BidAskScenarioType)functionScenario.Items[0]).BidScenario;
                else
                    scenario = ((BidAskScenarioType)functionScenario.Items[0]).AskScenario;
            }
            else
                scenario = (ScenarioType)functionScenario.Items[0];

            foreach (String fieldString in scenario.Field)
            {
                // Names the factory cannot convert come back null and are left out of the result.
                IField field = fieldFactory(fieldString);
                if (field != null)
                {
                    fields.Add(field);
                }
            }

            // Market sectors are rebuilt only when the category differs from the one used in the
            // previous call.
            if (index != _categoryIndex)
            {
                _categoryIndex = index;
                SetCategoryMarketSectors(_scenarios.MarketSectorCategory[index].YellowKey);
            }
            _excludedOverrideFields = scenario.ExcludedOverrideField;

            return fields.ToArray();
        }

        #endregion

        #region Private Methods
        private void SetCategoryMarketSectors(Market[] markets)
        {
            int length = markets.Length;
            _categoryMarketSectors = new MARKETSECTOR[length];
            for (int i = 0; i < length; ++i)
            {
                _categoryMarketSectors[i] = MarketToMARKETSECTOR(markets[i]);
            }
        }

        /// <summary>
        /// Maps each of the ten Market values one to one, with Mmkt going to M_Mkt; any other
        /// numeric value throws ArgumentException.
        /// </summary>
        private MARKETSECTOR MarketToMARKETSECTOR(Market market)
        {
            switch(market)
            {
                case Market.Comdty:
                    return MARKETSECTOR.Comdty;
                case Market.Corp:
                    return MARKETSECTOR.Corp;
                case Market.Curncy:
                    return MARKETSECTOR.Curncy;
                case Market.Equity:
                    return MARKETSECTOR.Equity;
                case Market.Govt:
                    return MARKETSECTOR.Govt;
                case Market.Index:
                    return MARKETSECTOR.Index;
                case Market.Mmkt:
                    return MARKETSECTOR.M_Mkt;
                case Market.Mtge:
                    return MARKETSECTOR.Mtge;
                case Market.Muni:
                    return MARKETSECTOR.Muni;
                case Market.Pfd:
                    return MARKETSECTOR.Pfd;
                default:
                    throw new System.ArgumentException("Unsupported Value");
            }
        }
        #endregion
    }
}
