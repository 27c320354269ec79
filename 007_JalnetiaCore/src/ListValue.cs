/*
 * ListValue<T> is a collection whose insert, set, remove and clear overrides renew a Timestamp
 * and, except when replacing a mutable item, raise PropertyChanged with a
 * CollectionPropertyChangedEventArgs. When ValueType.IsMutableValue says T is mutable, the list
 * stores its own default instance, copies each incoming value into it, and subscribes to that
 * instance so changes inside an item are reported as list changes. ListValueConverter parses
 * brace-delimited strings into such lists and writes them back, converting each item through
 * Jalnetia.Reflection.Utils.Convert.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Text;

using Jalnetia.Timing;
using Jalnetia.Reflection;

namespace Jalnetia.Core
{
  [TypeConverter(typeof(ListValueConverter))]
  public class ListValue<T> : Collection<T>, IMutableValue, IPropertyChanged
  {
    /// <summary>
    /// Replaced with a new Timestamp after each insert, set, remove or clear, so a reference held
    /// from before a change no longer matches this one.
    /// </summary>
    private Timestamp m_timestamp = new Timestamp();

    private Boolean m_readOnly = false;

    public ListValue()
    {
    }

    /// <summary>
    /// Converts the string into a temporary ListValue&lt;T&gt; and copies its items in; AssignRaw
    /// raises no event.
    /// </summary>
    public ListValue(string value)
    {
      AssignRaw((ListValue<T>) Jalnetia.Reflection.Utils.Convert(value, typeof(ListValue<T>)));
    }

    public Boolean ReadOnly
    {
      get
      {
        return m_readOnly;
      }
    }

    /// <summary>
    /// The source must be a ListValue&lt;T&gt;, or the cast in AssignRaw throws; the copy raises
    /// exactly one change event.
    /// </summary>
    public void Assign(IMutableValue source)
    {
      AssignRaw(source);
      OnPropertyChanged(new CollectionPropertyChangedEventArgs());
    }

    public Timestamp Timestamp
    {
      get
      {
        return m_timestamp;
      }
    }

    public event EventHandler<PropertyChangedEventArgs> PropertyChanged;

    protected void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, e);
    }

    /// <summary>
    /// Add and Insert from Collection&lt;T&gt; arrive here, so each single insert gets its own
    /// timestamp and event.
    /// </summary>
    protected override void InsertItem(int index, T newItem)
    {
      if (ValueType.IsMutableValue(typeof(T))) 
      {
        InsertMutableItem(index, newItem);
      }
      else 
      {
        base.InsertItem(index, newItem);
      }
      m_timestamp = new Timestamp();
      OnPropertyChanged(new CollectionPropertyChangedEventArgs());
    }

    protected override void SetItem(int index, T newItem)
    {
      T oldItem = this.Items[index];
      m_timestamp = new Timestamp();
      if (ValueType.IsMutableValue(typeof(T))) 
      {
        // The stored instance and its subscription are kept; only its value is overwritten from
        // newItem.
        ValueType.Assign(this.Items[index], newItem);
      }
      else 
      {
        base.SetItem(index, newItem);
	OnPropertyChanged(new CollectionPropertyChangedEventArgs());	
      }
    }

    protected override void RemoveItem(int index)
    {
      T oldItem = this.Items[index];
      if (ValueType.IsMutableValue(typeof(T))) 
      {
        RemoveMutableItem(index);
      }
      else 
      {
        base.RemoveItem(index);
      }
      m_timestamp = new Timestamp();
      OnPropertyChanged(new CollectionPropertyChangedEventArgs());
    }

    protected override void ClearItems()
    {
      if (ValueType.IsMutableValue(typeof(T))) 
      {
        // Unsubscribing first stops removed items from forwarding their later changes to this
        // list.
        foreach (T item in this.Items) 
        {
          ((IPropertyChanged) item).PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(this.ItemChangedHandler);
        }
      }
      base.ClearItems();
      m_timestamp = new Timestamp();
      OnPropertyChanged(new CollectionPropertyChangedEventArgs());
    }

    /// <summary>
    /// Calls base.InsertItem or InsertMutableItem directly, so the whole batch yields one timestamp
    /// and one event, even for an empty collection. Advancing index keeps source order: inserting
    /// [a, b] at 1 into [x, y] gives [x, a, b, y].
    /// </summary>
    public void InsertRange(int index, IEnumerable<T> collection)
    {
      foreach (T newItem in collection) 
      {
        if (ValueType.IsMutableValue(typeof(T))) 
        {
          InsertMutableItem(index, newItem);
        }
        else 
        {
          base.InsertItem(index, newItem);
        }
        ++index;
      }
      m_timestamp = new Timestamp();
      OnPropertyChanged(new CollectionPropertyChangedEventArgs());
    }

    public void AddRange(IEnumerable<T> collection)
    {
      foreach(T newItem in collection) 
      {
        if (ValueType.IsMutableValue(typeof(T))) 
        {
          // Count grows after each insert, so every item is appended at the end.
          InsertMutableItem(Count, newItem);
        }
        else 
        {
          base.InsertItem(Count, newItem);
        }
      }
      m_timestamp = new Timestamp();
      OnPropertyChanged(new CollectionPropertyChangedEventArgs());
    }

    private void ItemChangedHandler(object sender, PropertyChangedEventArgs e)
    {
      OnPropertyChanged(new CollectionPropertyChangedEventArgs());
    }

    private void InsertMutableItem(int index, T newItem) 
    {
      // The subscription is made on this stored instance, not on the caller's newItem object.
      base.InsertItem(index, (T)ValueType.GetDefaultValue(typeof(T))); //As our list items are mutable, we may create the item up front
      ValueType.Assign(this.Items[index], newItem);
      ((IPropertyChanged) Items[index]).PropertyChanged += new EventHandler<PropertyChangedEventArgs>(this.ItemChangedHandler);
    }

    private void RemoveMutableItem(Int32 index)
    {
      IPropertyChanged itemToRemove = (IPropertyChanged) Items[index];
      // Detach before removal so the removed item no longer triggers this list's handler.
      itemToRemove.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(ItemChangedHandler);
      base.RemoveItem(index);
    }

    private void AssignRaw(IMutableValue source)
    {   
      // Calls the base method, so no timestamp change or event comes from clearing here.
      base.ClearItems();
      ListValue<T> sourceList = (ListValue<T>) source;

      if (ValueType.IsMutableValue(typeof(T))) 
      {
        for (int i = 0; i < sourceList.Count; i++)
        {
          InsertMutableItem(i, (T) sourceList[i]);
        }
      }
      else 
      {
        for (int i = 0; i < sourceList.Count; i++)
        {
          base.InsertItem(i, sourceList[i]);
        }
      }   
    }
  }

  public class ListValueConverter : TypeConverter, IGenericTypeConverter
  {
    private Type m_genericType;

    public Type GenericType
    {
      get 
      {
        return m_genericType;
      }
      set 
      {
        m_genericType = value;
      }
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      if (sourceType == typeof(System.String))
        return true;

      return false;
    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
      if (typeof(System.String) == destinationType)
        return true;

      return false;
    }

    public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
    {
      // Only strings are accepted; any other input throws InvalidOperationException.
      if (!(value is System.String))
        throw new InvalidOperationException("Type converstion not supported.");

      // For "{1, 2, 3}", Trim yields "1, 2, 3"; no '{' remains, so it is split on commas and each
      // piece is converted to the item type.
      List<string> items = Split(Trim((string) value));

      // GenericType must hold the closed list type before this call, since it is both instantiated
      // and read for its item type.
      Type listType = GenericType;
      System.Collections.IList listValue = (System.Collections.IList) Activator.CreateInstance(listType);

      // The first generic argument of the list type is used as the item type.
      Type itemType = listType.GetGenericArguments()[0];

      foreach (Object item in items)
      {
        listValue.Add(Jalnetia.Reflection.Utils.Convert(item, itemType));
      }

      return listValue;
    }

    public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
    {
      if (destinationType == typeof(System.String))
      {
        System.Collections.IList list = (System.Collections.IList) value;

        String stringValue = "";

        // An empty list becomes "" rather than "{}"; [1, 2] becomes "{1, 2}".
        if (list.Count > 0)
        {
          int i=0;
          stringValue += "{";
          foreach (Object listItem in list)
          {
            stringValue += (String) Jalnetia.Reflection.Utils.Convert(listItem, typeof(System.String));
            ++i;
            // i counts written items so no separator follows the last one.
            if (i != list.Count)
              stringValue +=", ";
          }
          stringValue += "}";
        }
        return stringValue;
      }
      else 
      {
        return base.ConvertTo(context, culture, value, destinationType);
      }
    }

    private List<string> Split(string s)
    {
      // If an unescaped '{' is left after trimming, as in "{1, 2}, {3}", the string is split on
      // brace pairs instead of commas.
      if (HaveSubLists(s))
        return StringHelper.Split(s, '{', '}');
      else
        return StringHelper.Split(s, ",");
    }
    private Boolean HaveSubLists(string s)
    {
      // replace any escaped lists
      s = System.Text.RegularExpressions.Regex.Replace(s, @"\\{", "__gurkmeja__");
      // now check (might be one or more sublists) 
      return System.Text.RegularExpressions.Regex.Match(s, @"{").Success;
    }
    private string Trim(string s)
    {
      // Removes only one leading '{' and one trailing '}', together with the whitespace next to
      // them.
      s = System.Text.RegularExpressions.Regex.Replace(s, @"^\s*{", "");
      s = System.Text.RegularExpressions.Regex.Replace(s, @"}\s*$", "");
      return s;
    }
  }

  public class DictionaryValue<T>
  {
    public DictionaryValue() {}
  }
}
