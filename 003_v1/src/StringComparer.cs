/*
 * Delegate that compares two strings and returns a bool.
 */
using System;

internal delegate bool StringComparer(string s1, string s2);
