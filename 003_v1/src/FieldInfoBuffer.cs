/*
 * Collects FieldInfo objects in insertion order and gives each caller the index its field was
 * stored at. A null field is rejected with a BuildException.
 */
using System.Collections.Generic;
using System.Reflection;

internal sealed class FieldInfoBuffer {
	internal readonly List<FieldInfo> Fields;

	private int fieldCount;

	internal int Count {
		get {
			return fieldCount;
		}
	}

	internal int Capacity {
		get {
			return GetCapacity();
		}
		set {
			SetCapacity(value);
		}
	}

	public FieldInfoBuffer() {
		Fields = new List<FieldInfo>(4);
	}

	private int GetCapacity() {
		return Fields.Capacity;
	}

	private void SetCapacity(int capacity) {
		Fields.Capacity = capacity;
	}

	/// <summary>
	/// Adds 16 slots at a time, so starting from 4 the capacity goes 4, 20, 36.
	/// </summary>
	private void Grow() {
		Capacity += 16;
	}

	/// <summary>
	/// Returns the zero-based position of the added field, read from fieldCount before the
	/// increment, so the first add returns 0.
	/// </summary>
	internal int AddField(FieldInfo field) {
		if (field == null)
		{
			throw new BuildException(StringTable.GetString(23248));
		}
		int count;
		while (Count == Capacity) {
			Grow();
		}
		Fields.Add(field);
		count = fieldCount;
		fieldCount++;
		return count;
	}
}
