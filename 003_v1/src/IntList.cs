/*
 * Growable int list that doubles its array, starting at 16 slots.
 */
using System;

internal sealed class IntList
{
	private int[] items;
	private int count;
	public int Count
	{
		get
		{
			return this.count;
		}
	}
	public int this[int index]
	{
		get
		{
			return this.items[index];
		}
	}
	public IntList()
	{
		this.items = new int[16];
	}
	/// <summary>
	/// Returns the new item's index; the 17th call grows capacity to 32 and returns 16.
	/// </summary>
	public int Add(int value)
	{
		if (this.count == this.items.Length)
		{
			int[] array = new int[this.count * 2];
			Array.Copy(this.items, 0, array, 0, this.count);
			this.items = array;
		}
		this.items[this.count] = value;
		int result;
		this.count = (result = this.count) + 1;
		return result;
	}
	public int[] ToArray()
	{
		int[] array = new int[this.count];
		Array.Copy(this.items, 0, array, 0, this.count);
		return array;
	}
}
