using System;
using Talrotro.Api.FieldsProxy;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// The fields service: category search, field search and field lookup, each begun and then
    /// ended with the IAsyncResult its Begin call gave.
    /// </summary>
    public interface IFieldsServiceProxy : IDisposable
    {
        IAsyncResult BeginCategorySearch(CategorySearchSpecification categorySearchSpec, AsyncCallback callerCb, object callerState);

        FieldsServiceDesktopResponse EndCategorySearch(IAsyncResult ar);

        IAsyncResult BeginFieldsSearch(FieldsSearchSpecification fieldsSearchSpec, AsyncCallback callerCb, object callerState);

        FieldsServiceDesktopResponse EndFieldsSearch(IAsyncResult ar);

        IAsyncResult BeginFieldsLookup(FieldLookupSpecification lookupSpec, AsyncCallback callerCb, object callerState);

        FieldsServiceDesktopResponse EndFieldsLookup(IAsyncResult ar);
    }
}
