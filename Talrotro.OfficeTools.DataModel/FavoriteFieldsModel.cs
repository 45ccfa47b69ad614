/*
 * Keeps favorite fields in memory as named categories, each mapped to a FavoriteFieldsItem that
 * holds a list of field mnemonics and a list identifier. Every public method locks the single
 * dictionary. Changes are announced through FavoriteFieldsStateChanged with
 * FavoriteFieldsModelEventArgs naming the action, the category and its item, plus the mnemonics
 * affected for field changes. The event is raised while the lock is still held, so handlers run
 * inside it and callers on other threads wait until they return. RegisterListIdentifier changes an
 * item without raising the event.
 */
using System.Collections.Generic;
using System;

namespace Talrotro.OfficeTools.DataModel
{
    public sealed class FavoriteFieldsModel
    {
        public delegate void FavoriteFieldsModelHandler (object sender, EventArgs e);  
        public event FavoriteFieldsModelHandler FavoriteFieldsStateChanged;
        
        public FavoriteFieldsModel()
        {
            _favoritesDictionary = new Dictionary<string, FavoriteFieldsItem>();
        }

        /// <summary>
        /// Creates a category with the given mnemonics only when the name is new, then returns true
        /// and raises AddCategory with BASServicePersist set to true. An existing category is left
        /// untouched, and the method returns false with no event. Duplicates inside fieldMnemonics
        /// are copied as they come, unlike AddField and AddFields.
        /// </summary>
        public bool AddCategory(string categoryName, List<string> fieldMnemonics)
        {
            lock (_favoritesDictionary)
            {
                FavoriteFieldsItem item;
                
                if (!_favoritesDictionary.TryGetValue(categoryName, out item))
                {
                    item = new FavoriteFieldsItem();
                    foreach (string mnemonic in fieldMnemonics) 
                    {
                        item.Mnemonics.Add(mnemonic);
                    }
                    _favoritesDictionary[categoryName] = item; 

                    FavoriteFieldsModelEventArgs eventArgs = new FavoriteFieldsModelEventArgs(FavoriteFieldsModelAction.AddCategory, categoryName, item);
                    eventArgs.BASServicePersist = true;
                    FireUpdateModelEvent (eventArgs);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Unlike the list overload, this one reuses an existing category and overwrites its
        /// ListIdentifier. It raises AddCategory in both cases and leaves BASServicePersist unset.
        /// </summary>
        public void AddCategory(string categoryName, string listIdentifier)
        {
            lock (_favoritesDictionary)
            {
                FavoriteFieldsItem item;
                
                if (!_favoritesDictionary.TryGetValue(categoryName, out item))
                {
                    item = new FavoriteFieldsItem();
                    _favoritesDictionary[categoryName] = item; 
                }
                item.ListIdentifier = listIdentifier;

                FireUpdateModelEvent(new FavoriteFieldsModelEventArgs(FavoriteFieldsModelAction.AddCategory,categoryName, item));
            }

        }
        
        public List<string> GetCategories()
        {
            lock (_favoritesDictionary)
            { 
                List<string> categories = new List<string>();
                foreach (string categoryName in _favoritesDictionary.Keys)
                {
                     categories.Add(categoryName);
                }
                return categories;
            }
        }
        
        public void AddField(string categoryName, string fieldMnemonic, bool basServicePersist)
        {
            lock (_favoritesDictionary)
            {
                FavoriteFieldsItem item;

                if (!_favoritesDictionary.TryGetValue(categoryName, out item))
                {
                    item = new FavoriteFieldsItem();
                    _favoritesDictionary[categoryName] = item; 
                }
                // The match uses string.Equals, so it is case-sensitive: with "ABC" stored, "abc"
                // is still added. A mnemonic that is already present causes neither a change nor
                // an event.
                if (!item.Mnemonics.Exists(delegate(string s) { return s.Equals(fieldMnemonic); }))
                {
                    item.Mnemonics.Add(fieldMnemonic);
                    // The event carries a one-element list with just the added mnemonic, not the
                    // item's full list.
                    List<string> mnemonics = new List<string>();
                    mnemonics.Add(fieldMnemonic);
                    FavoriteFieldsModelEventArgs fieldsModelEventArgs = new FavoriteFieldsModelEventArgs(FavoriteFieldsModelAction.AddField, categoryName, item, mnemonics);
                    fieldsModelEventArgs.BASServicePersist = basServicePersist;
                    FireUpdateModelEvent(fieldsModelEventArgs);
                }
            }

        }
        
        public void AddFields(string categoryName, List<string> fieldMnemonics, bool basServicePersist)
        {
            lock (_favoritesDictionary)
            {
                FavoriteFieldsItem item;
                
                if (!_favoritesDictionary.TryGetValue(categoryName, out item))
                {
                    item = new FavoriteFieldsItem();
                    _favoritesDictionary[categoryName] = item; 
                }
                // Collects only the mnemonics that were actually added. Example: the item holds
                // {A} and the input is {A, B, B}. A is skipped, the first B is added, and Exists
                // then finds the second B, so the event carries {B}.
                List<string> mnemonics = new List<string>();
                foreach (string fieldMnemonic in fieldMnemonics)
                {
                    if (!item.Mnemonics.Exists(delegate(string s) { return s.Equals(fieldMnemonic); }))
                    {
                        item.Mnemonics.Add(fieldMnemonic);
                        mnemonics.Add(fieldMnemonic);
                    }
                }
                // The event is raised even when nothing was added, carrying an empty mnemonic
                // list. A missing category has already been created by this point.
                FavoriteFieldsModelEventArgs fieldsModelEventArgs = new FavoriteFieldsModelEventArgs(FavoriteFieldsModelAction.AddField, categoryName, item, mnemonics);
                fieldsModelEventArgs.BASServicePersist = basServicePersist;
                FireUpdateModelEvent(fieldsModelEventArgs);
            }

        }

        /// <summary>
        /// Clears the item's mnemonics before dropping it, so a handler or any holder of the item
        /// sees an empty list. The RemoveCategory event is raised even for an unknown name, with a
        /// null item.
        /// </summary>
        public void RemoveCategory(string categoryName)
        {
            lock (_favoritesDictionary)
            {
                FavoriteFieldsItem item;

                if (_favoritesDictionary.TryGetValue(categoryName, out item))
                {
                    item.Mnemonics.Clear();
                }
                _favoritesDictionary.Remove(categoryName);

                FireUpdateModelEvent(new FavoriteFieldsModelEventArgs(FavoriteFieldsModelAction.RemoveCategory, categoryName, item));
            }
        }
        
        public void RemoveField(string categoryName, string fieldMnemonic)
        {
            lock (_favoritesDictionary)
            {
                FavoriteFieldsItem item;
                
                if (_favoritesDictionary.TryGetValue(categoryName, out item))
                {
                    // The RemoveField event fires whenever the category exists, even if
                    // fieldMnemonic was not in its list. An unknown category raises nothing.
                    item.Mnemonics.Remove(fieldMnemonic);
                    List<string> mnemonics = new List<string>();
                    mnemonics.Add(fieldMnemonic);
                    FireUpdateModelEvent(new FavoriteFieldsModelEventArgs(FavoriteFieldsModelAction.RemoveField, categoryName, item, mnemonics));
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown category. Otherwise it returns item.Mnemonics directly,
        /// whereas GetCategories builds a new list.
        /// </summary>
        public List<string> GetFieldMnemonics(string categoryName)
        {
            lock (_favoritesDictionary)
            {
                FavoriteFieldsItem item;
                _favoritesDictionary.TryGetValue(categoryName, out item);

                if (item == null)
                {
                    return null;
                }
                else
                {
                    return item.Mnemonics;
                }
            }


        }

        public FavoriteFieldsItem GetFavoriteFieldsItem(string categoryName)
        {
            lock(_favoritesDictionary)
            {
                FavoriteFieldsItem item;
                _favoritesDictionary.TryGetValue(categoryName, out item);

                if (item == null)
                {
                    return null;
                }
                else
                {
                    return item;
                }
            }
        }

        /// <summary>
        /// Sets the list identifier only on a category that already exists and reports whether it
        /// did. Unlike AddCategory(string, string), it neither creates the category nor raises an
        /// event.
        /// </summary>
        public bool RegisterListIdentifier(string categoryName, string listIdentifier)
        {
            lock (_favoritesDictionary)
            {

                FavoriteFieldsItem item;
                if (_favoritesDictionary.TryGetValue(categoryName, out item))
                {
                    item.ListIdentifier = listIdentifier;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        private void FireUpdateModelEvent(EventArgs eventArgs)
        {
            if (FavoriteFieldsStateChanged != null)
            {
                FavoriteFieldsStateChanged(this, eventArgs);
            }
        }

        /// <summary>
        /// Maps category name to item. Null names throw as keys. This same object is the lock for
        /// every public method.
        /// </summary>
        private Dictionary<string, FavoriteFieldsItem> _favoritesDictionary;
    }
}
