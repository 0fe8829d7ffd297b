using System;

/// <summary>
/// Bit flags that may be combined, e.g. Flag1 | Flag3 is 5.
/// </summary>
[Flags]
internal enum Options
{
	Flag1 = 1,
	Flag2 = 2,
	Flag3 = 4,
	Flag4 = 8
}
