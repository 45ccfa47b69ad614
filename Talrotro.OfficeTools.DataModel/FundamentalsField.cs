/*
 * Pairs one field with the list of securities it applies to.
 */
using System.Collections.Generic;
using Talrotro.Api.DataTypes;

namespace Talrotro.OfficeTools.DataModel
{
    public struct FundamentalsField
    {
        public Field Fld;
        public List<Security> ApplicableSecurities;
    }
}
