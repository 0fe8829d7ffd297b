using System;
using System.Collections;
using System.Xml;

/// <summary>
/// A list of XmlCollectionItem objects of one type, owned by the collection: saved as one element
/// holding an element per item, named by GetXMLItemName.
/// </summary>
internal class XmlCollection : XmlSerializable
{
    private Type itemType;
    private bool initialized;
    internal readonly ArrayList Items = new ArrayList();

    internal XmlCollection(XmlSerializable owner, MetadataCache context, Type itemType) : base(owner, context)
    {
        this.itemType = itemType;
    }

    internal int Count
    {
        get { return Items.Count; }
    }

    /// <summary>Set once the collection has been filled by loading or by adding an item.</summary>
    internal bool Initialized
    {
        get { return initialized; }
    }

    protected virtual string GetXMLItemName()
    {
        return itemType.Name;
    }

    /// <summary>Disposes the items without notifying anyone, since the owner goes with them.</summary>
    public override void Dispose()
    {
        foreach (XmlCollectionItem item in Items)
        {
            item.Dispose();
        }
        Items.Clear();
        base.Dispose();
    }

    internal XmlCollectionItem AddNew()
    {
        return InsertNew(Items.Count);
    }

    internal XmlCollectionItem InsertNew(int index)
    {
        XmlCollectionItem item = (XmlCollectionItem)Create(itemType, this, Context);
        Items.Insert(index, item);
        initialized = true;
        RequestUpdate();
        return item;
    }

    internal int IndexOfItem(XmlCollectionItem item)
    {
        return Items.IndexOf(item);
    }

    /// <summary>Removes and disposes the item; returns the index it had, or -1.</summary>
    internal int RemoveItem(XmlCollectionItem item)
    {
        int index = Items.IndexOf(item);
        if (index != -1)
        {
            RemoveItemAt(index);
        }
        return index;
    }

    internal void RemoveItemAt(int index)
    {
        XmlCollectionItem item = (XmlCollectionItem)Items[index];
        Items.RemoveAt(index);
        item.Dispose();
        RequestUpdate();
    }

    internal void ClearItems()
    {
        BeginUpdate();
        try
        {
            while (Items.Count > 0)
            {
                RemoveItemAt(Items.Count - 1);
            }
        }
        finally
        {
            EndUpdate();
        }
    }

    internal override XmlElement SaveToXMLNode(XmlDocument document, string name)
    {
        XmlElement element = base.SaveToXMLNode(document, name);
        foreach (XmlCollectionItem item in Items)
        {
            element.AppendChild(item.SaveToXMLNode(document, GetXMLItemName()));
        }
        return element;
    }

    /// <summary>
    /// Replaces the items with one per child element named by GetXMLItemName; other children are
    /// skipped.
    /// </summary>
    internal void LoadFromXml(XmlElement node)
    {
        BeginUpdate();
        try
        {
            ClearItems();
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child is XmlElement && child.Name == GetXMLItemName())
                {
                    AddNew().LoadFromXMLNode((XmlElement)child);
                }
            }
            initialized = true;
        }
        finally
        {
            EndUpdate();
        }
    }
}
