using System.Collections.Generic;

/// <summary>
/// A list of data sources, such as a FROM clause or the sources of a join; the items may be lists
/// themselves.
/// </summary>
internal class ColumnContainerList : ColumnContainer
{
    internal readonly List<ColumnContainer> Items = new List<ColumnContainer>();

    internal ColumnContainerList(MetadataCache context) : base(context)
    {
    }

    internal int Count
    {
        get { return Items.Count; }
    }

    internal ColumnContainer this[int index]
    {
        get { return Items[index]; }
    }

    /// <summary>Writes the items in order, separated by commas.</summary>
    internal override void ExecuteExtensionCore(TextFormatter formatter, TransitionSettings settings)
    {
        for (int index = 0; index < Items.Count; index++)
        {
            if (index > 0)
            {
                formatter.WriteLine(",");
                formatter.Start();
            }
            Items[index].Render(formatter, settings);
        }
    }
}
