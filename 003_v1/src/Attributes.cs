/*
 * Flag bits 1 and 2, aliased CaseInsensitiveUpperCase and CaseInsensitiveLowerCase; None is 0.
 */
using System;

[Flags]
internal enum Attributes
{
	None = 0,
	Attribute1 = 1,
	Attribute2 = 2,
	CaseInsensitiveUpperCase = Attribute1,
	CaseInsensitiveLowerCase = Attribute2
}
