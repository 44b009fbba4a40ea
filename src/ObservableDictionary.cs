/*
 * Wraps Dictionary with change notifications. KeyValueChangedArgs carries the action and the
 * string forms of the key and value. ObservableDictionary hides the indexer, Add, Remove and Clear
 * with versions that first change the base dictionary and then raise events. Adds and replaces
 * raise KeyValueChanged. CollectionChanged reports the item's position in the current key order.
 * PropertyChanged fires for "Count" whenever entries may be added or removed. Because these
 * members hide the base ones with new instead of overriding them, calls made through a Dictionary
 * or IDictionary reference reach the base members and raise no events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

public class KeyValueChangedArgs : EventArgs
{
    public NotifyCollectionChangedAction Action;
    public string Key;
    /// <summary>
    /// Null when the stored value is null; otherwise it is the value's ToString.
    /// </summary>
    public string Value;

    public KeyValueChangedArgs(NotifyCollectionChangedAction action, string key, string value)
    {
        Action = action;
        Key = key;
        Value = value;
    }
}

public class ObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
{
    #region ctors

    public ObservableDictionary() : base() { }
    public ObservableDictionary(int capacity) : base(capacity) { }
    public ObservableDictionary(IEqualityComparer<TKey> comparer) : base(comparer) { }
    public ObservableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary) { }
    public ObservableDictionary(int capacity, IEqualityComparer<TKey> comparer) : base(capacity, comparer) { }
    public ObservableDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer) : base(dictionary, comparer) { }

    #endregion ctors

    #region Public

    public event KeyValueChangedEventHandler KeyValueChanged;
    public event NotifyCollectionChangedEventHandler CollectionChanged;
    public event PropertyChangedEventHandler PropertyChanged;

    public new TValue this[TKey key]
    {
        get { return base[key]; }
        set
        {
            TValue oldValue;
            // For a new key, oldValue is the type's default and oldItem goes unused.
            bool keyExists = base.TryGetValue(key, out oldValue);
            var oldItem = new KeyValuePair<TKey, TValue>(key, oldValue);

            base[key] = value;
            var newItem = new KeyValuePair<TKey, TValue>(key, value);

            // Replace is raised even when the new value equals the old one. Count is not raised
            // here, since the number of entries is unchanged.
            if (keyExists)
            {
                OnKeyValueChanged(new KeyValueChangedArgs(NotifyCollectionChangedAction.Replace, key.ToString(), value?.ToString()));
                // The position is found by copying all keys into a list, so each change costs time
                // in proportion to the dictionary's size.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItem, oldItem, this.Keys.ToList().IndexOf(key)));
            }
            else
            {
                OnKeyValueChanged(new KeyValueChangedArgs(NotifyCollectionChangedAction.Add, key.ToString(), value?.ToString()));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItem, this.Keys.ToList().IndexOf(key)));
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            }
        }
    }

    /// <summary>
    /// An existing key is silently ignored, with no exception and no events, unlike Dictionary.Add.
    /// </summary>
    public new void Add(TKey key, TValue value)
    {
        if (!base.ContainsKey(key))
        {
            var item = new KeyValuePair<TKey, TValue>(key, value);

            base.Add(key, value);
            OnKeyValueChanged(new KeyValueChangedArgs(NotifyCollectionChangedAction.Add, key.ToString(), value?.ToString()));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, this.Keys.ToList().IndexOf(key)));

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
        }
    }

    /// <summary>
    /// Removal raises CollectionChanged and Count only, not KeyValueChanged. A missing key returns
    /// false and raises nothing.
    /// </summary>
    public new bool Remove(TKey key)
    {
        TValue tValue;

        if (base.TryGetValue(key, out tValue))
        {
            var item = new KeyValuePair<TKey, TValue>(key, base[key]);
            // The index is taken before the key leaves the dictionary.
            var index = this.Keys.ToList().IndexOf(key);
            var results = base.Remove(key);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            return results;
        }

        return false;
    }

    public new void Clear()
    {
        base.Clear();
        // Reset and Count are raised even if the dictionary was already empty.
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        OnPropertyChanged(new PropertyChangedEventArgs("Count"));
    }

    #endregion Public

    #region Private

    /// <summary>
    /// The raisers are virtual so a subclass can intercept them; each does nothing when no handler
    /// is attached.
    /// </summary>
    protected virtual void OnKeyValueChanged(KeyValueChangedArgs args)
    {
        if (KeyValueChanged != null) KeyValueChanged(args);
    }

    protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        if (CollectionChanged != null) CollectionChanged(this, e);
    }

    protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        if (PropertyChanged != null) PropertyChanged(this, e);
    }

    #endregion Private
}
