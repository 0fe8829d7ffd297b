/*
 * Flag bits 1, 2, 4 and 8, each with two alias names; no member is 0.
 */
using System;

[Flags]
internal enum Options
{
	Flag1 = 1,
	Flag2 = 2,
	Flag3 = 4,
	Flag4 = 8,
	Field = Flag1,
	Link = Flag2,
	ProcedureField = Flag3,
	Synonym = Flag4,
	NullValue = Flag1,
	TrueValue = Flag2,
	FalseValue = Flag3,
	Separator = Flag4
}
