using System;

// Stand-in for the tables and helpers of the inflater (Deflate.cs) that unpacks the library's hidden
// resources. They are not written into a working decoder: every member refuses.
internal static class ja
{
    internal static HuffmanTrees cvo
    {
        get { throw Refused(); }
    }

    internal static int[] cvp
    {
        get { throw Refused(); }
    }

    internal static int[] cvs
    {
        get { throw Refused(); }
    }

    internal static int[] cvt
    {
        get { throw Refused(); }
    }

    internal static HuffmanTrees cvy(Point[] literalCodes, Point[] distanceCodes)
    {
        throw Refused();
    }

    internal static void cwb(int symbol, out int baseLength, out int extraBits)
    {
        throw Refused();
    }

    internal static Point[] cvw(int[] codeLengths)
    {
        throw Refused();
    }

    internal static HuffmanNode cvz(Point[] codes)
    {
        throw Refused();
    }

    internal static void cvx(Point[] codes)
    {
        throw Refused();
    }

    private static Exception Refused()
    {
        return new NotSupportedException("The hidden resources are not unpacked here.");
    }
}
