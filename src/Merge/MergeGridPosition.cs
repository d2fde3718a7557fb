/*
 * A value type for a cell's coordinates. Its equality and hash use both fields, so two positions
 * built separately find the same dictionary entry.
 */
using System;

namespace Merge {

    /// <summary>
    /// Row and column of a board cell; equal positions are equal keys in dictionaries. (-1, -1)
    /// stands for no cell.
    /// </summary>
    [Serializable]
    public struct MergeGridPosition : IEquatable<MergeGridPosition> {
        public int row;
        public int column;

        public MergeGridPosition(int row, int column) {
            this.row = row;
            this.column = column;
        }

        public bool Equals(MergeGridPosition other) {
            return row == other.row && column == other.column;
        }

        public override bool Equals(object obj) {
            return obj is MergeGridPosition && Equals((MergeGridPosition)obj);
        }

        public override int GetHashCode() {
            // The multiplication binds before the XOR, so [1:2] hashes to 397 ^ 2 = 399. Different
            // positions can still share a hash, and Equals then tells them apart.
            return row * 397 ^ column;
        }

        public static bool operator ==(MergeGridPosition a, MergeGridPosition b) {
            return a.Equals(b);
        }

        public static bool operator !=(MergeGridPosition a, MergeGridPosition b) {
            return !a.Equals(b);
        }

        public override string ToString() {
            return "[" + row + ":" + column + "]";
        }
    }
}
