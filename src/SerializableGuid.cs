/*
 * Stores a Guid as two long fields that Unity can serialize and converts through the Guid's
 * 16-byte array in both directions. Equality, hashing and both operators compare only the two
 * longs.
 */
using System;
using UnityEngine;

[Serializable]
public struct SerializableGuid : IEquatable<SerializableGuid>
{
	[SerializeField]
	private long _part1;

	[SerializeField]
	private long _part2;

	public static readonly SerializableGuid Empty = new SerializableGuid(Guid.Empty);

	public bool IsEmpty => this == Empty;

	public SerializableGuid(Guid guid)
	{
		// Bytes 0 to 7 go to _part1 and bytes 8 to 15 to _part2; ToGuid copies them back the same
		// way in BitConverter's machine byte order, so a value round-trips on the same machine.
		byte[] bytes = guid.ToByteArray();
		_part1 = BitConverter.ToInt64(bytes, 0);
		_part2 = BitConverter.ToInt64(bytes, 8);
	}

	public Guid ToGuid()
	{
		byte[] array = new byte[16];
		BitConverter.GetBytes(_part1).CopyTo(array, 0);
		BitConverter.GetBytes(_part2).CopyTo(array, 8);
		return new Guid(array);
	}

	public static SerializableGuid NewGuid()
	{
		return new SerializableGuid(Guid.NewGuid());
	}

	public override string ToString()
	{
		return ToGuid().ToString();
	}

	public bool Equals(SerializableGuid other)
	{
		if (_part1 == other._part1)
		{
			return _part2 == other._part2;
		}
		return false;
	}

	public override bool Equals(object obj)
	{
		if (obj is SerializableGuid other)
		{
			return Equals(other);
		}
		return false;
	}

	public override int GetHashCode()
	{
		return HashCode.Combine(_part1, _part2);
	}

	public static bool operator ==(SerializableGuid a, SerializableGuid b)
	{
		return a.Equals(b);
	}

	public static bool operator !=(SerializableGuid a, SerializableGuid b)
	{
		return !a.Equals(b);
	}
}
