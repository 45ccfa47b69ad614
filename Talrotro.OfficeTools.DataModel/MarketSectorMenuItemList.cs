/*
 * Holds an ordered, mutable list of menu item strings and raises Changed after every Add, Remove
 * or Reorder, so a listener can copy the new contents elsewhere.
 */
using System;
using System.Collections.Generic;

namespace Talrotro.OfficeTools.DataModel
{
    public class MarketSectorMenuItemList : ISelectedMarketSectorMenuItemModel, IReorder
    {
        private readonly List<string> marketSectorMenuItems;

        #region Constructors
        /// <summary>
        /// Copies the given items into a new list; with no arguments the list starts empty.
        /// </summary>
        public MarketSectorMenuItemList(params string[] items)
        {
            marketSectorMenuItems = new List<string>(items);
        }
        #endregion

        #region Public Methods
        public event EventHandler Changed;

        /// <summary>
        /// Returns a fresh array on each read, so changing that array does not touch the stored
        /// list.
        /// </summary>
        public string[] MarketSectorMenuItems
        {
            get
            {
                return marketSectorMenuItems.ToArray();
            }
        }
        public void Add(string marketSectorMenuItem)
        {
            marketSectorMenuItems.Add(marketSectorMenuItem);

            OnChanged();
        }

        /// <summary>
        /// Removes the first match of each string and skips strings that are absent; Changed is
        /// raised once even if nothing was removed.
        /// </summary>
        public void Remove(params string[] marketSectorMenuItemsToRemove)
        {
            for (int i = 0; i < marketSectorMenuItemsToRemove.Length; ++i)
            {
                marketSectorMenuItems.Remove(marketSectorMenuItemsToRemove[i]);
            }

            OnChanged();
        }

        /// <summary>
        /// The target index counts positions after the source item is removed: for [A,B,C],
        /// Reorder(0,2) gives [B,C,A] and Reorder(2,0) gives [C,A,B].
        /// </summary>
        public void Reorder(int sourceIndex, int targetIndex)
        {
            String sourceItem = marketSectorMenuItems[sourceIndex];
            marketSectorMenuItems.RemoveAt(sourceIndex);
            marketSectorMenuItems.Insert(targetIndex, sourceItem);
            OnChanged();
        }

        #endregion

        #region Private Methods

        private void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, new EventArgs());
            }
        }
        #endregion
    }
}
