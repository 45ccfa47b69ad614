/*
 * Contract for an editable, reorderable list of menu item strings that raises Changed after each
 * edit.
 */
using System;

namespace Talrotro.OfficeTools.DataModel
{
    public interface ISelectedMarketSectorMenuItemModel : IReorder
    {
        event EventHandler Changed;

        String[] MarketSectorMenuItems { get; }

        void Add(string marketSectorMenuItem);

        void Remove(String[] marketSectorMenuItems);
    }
}
