using System;
using System.Collections.Generic;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// A category of favourite fields: its field mnemonics, and the identifier of the list that
    /// stores it, once it has one.
    /// </summary>
    public class FavoriteFieldsItem
    {
        private readonly List<string> _mnemonics = new List<string>();

        public List<string> Mnemonics { get { return _mnemonics; } }

        public string ListIdentifier { get; set; }
    }

    /// <summary>
    /// A change of the favourite fields: what was done, to which category, and the mnemonics it
    /// concerns; BASServicePersist asks the listener to store the change.
    /// </summary>
    public class FavoriteFieldsModelEventArgs : EventArgs
    {
        public FavoriteFieldsModelEventArgs(FavoriteFieldsModelAction action, string categoryName, FavoriteFieldsItem item)
            : this(action, categoryName, item, new List<string>())
        {
        }

        public FavoriteFieldsModelEventArgs(FavoriteFieldsModelAction action, string categoryName, FavoriteFieldsItem item, List<string> mnemonics)
        {
            Action = action;
            CategoryName = categoryName;
            Item = item;
            Mnemonics = mnemonics;
        }

        public FavoriteFieldsModelAction Action { get; private set; }

        public string CategoryName { get; private set; }

        public FavoriteFieldsItem Item { get; private set; }

        public List<string> Mnemonics { get; private set; }

        public bool BASServicePersist { get; set; }
    }
}
