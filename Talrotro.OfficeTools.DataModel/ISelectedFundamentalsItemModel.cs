/*
 * Declares a reorderable collection of selected fundamentals items with Add, bulk Remove and a
 * Changed event.
 */
using System;

namespace Talrotro.OfficeTools.DataModel
{
    public interface ISelectedFundamentalsItemModel : IReorder
    {
        event EventHandler Changed;

        // Elements the tree control should use
        FundamentalsItem[] FundamentalsItems { get; }

        void Add(FundamentalsItem fundamentalsItem);

        void Remove(FundamentalsItem[] fundamentalsItems);
    }
}
