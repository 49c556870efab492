/*
 * A mutable struct of four ints with a write-only indexer (0 to 3; any other index throws
 * IndexOutOfRangeException) and value equality over all four fields, with a hash that agrees with
 * ==.
 */
using System;

/// <summary>
/// Four ints, such as the stack indices of a four-card crib combination.
/// </summary>
public struct Vector4Int
{
    public int a, b, c, d;

    public Vector4Int(int a, int b, int c, int d)
    {
        this.a = a;
        this.b = b;
        this.c = c;
        this.d = d;
    }

    public static Vector4Int zero => new Vector4Int(0, 0, 0, 0);

    public int this[int index]
    {
        set
        {
            switch (index)
            {
                case 0: a = value; break;
                case 1: b = value; break;
                case 2: c = value; break;
                case 3: d = value; break;
                default: throw new IndexOutOfRangeException();
            }
        }
    }

    public static bool operator ==(Vector4Int l, Vector4Int r) => l.a == r.a && l.b == r.b && l.c == r.c && l.d == r.d;
    public static bool operator !=(Vector4Int l, Vector4Int r) => !(l == r);
    public override bool Equals(object o) => o is Vector4Int v && v == this;
    /// <summary>
    /// HashCode.Combine is seeded per process, so these hashes must not be stored or compared
    /// across runs.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(a, b, c, d);
}
