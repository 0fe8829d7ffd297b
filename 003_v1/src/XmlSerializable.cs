using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml;

/// <summary>
/// Base of the metadata objects kept in XML: each has an owner and the cache it belongs to, and
/// batches its change notifications as an UpdatableObject.
/// </summary>
internal class XmlSerializable : UpdatableObject
{
    private XmlSerializable owner;
    private MetadataCache context;

    internal XmlSerializable(XmlSerializable owner, MetadataCache context) : base(owner)
    {
        this.owner = owner;
        this.context = context;
    }

    internal MetadataCache Context
    {
        get { return context; }
    }

    internal XmlSerializable Owner
    {
        get { return owner; }
    }

    /// <summary>
    /// Makes an object of the given type through its (owner, context) constructor; what the
    /// constructor throws comes out as it was thrown.
    /// </summary>
    internal static XmlSerializable Create(Type itemType, XmlSerializable owner, MetadataCache context)
    {
        try
        {
            return (XmlSerializable)Activator.CreateInstance(itemType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { owner, context }, null);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
    }

    /// <summary>
    /// A new object of the same type under newOwner, in context, with this one's state assigned.
    /// </summary>
    internal XmlSerializable Clone(XmlSerializable newOwner, MetadataCache context)
    {
        XmlSerializable copy = Create(GetType(), newOwner, context);
        copy.Assign(this);
        return copy;
    }

    /// <summary>
    /// The element that holds this object, named by the caller; subclasses add their content.
    /// </summary>
    internal virtual XmlElement SaveToXMLNode(XmlDocument document, string name)
    {
        return document.CreateElement(name);
    }
}
