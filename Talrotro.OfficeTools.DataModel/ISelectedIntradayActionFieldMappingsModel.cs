/*
 * Declares a model of chosen intraday action types and their field mappings, exposed as lists. Add
 * takes a single action type, Remove takes an array, and a Changed event is declared.
 */
using System;
using System.Collections.Generic;

namespace Talrotro.OfficeTools.DataModel
{
    public interface ISelectedIntradayActionFieldMappingsModel
    {
        event EventHandler Changed;
        
        List<FieldMapping> IntradayActionFieldMappings { get; }

        List<IntradayActionFieldMapping.IntradayActionType> IntradayActionTypes { get; }

        void Add(IntradayActionFieldMapping.IntradayActionType intradayAction);

        void Remove(IntradayActionFieldMapping.IntradayActionType[] intradayActions);
    }
}
