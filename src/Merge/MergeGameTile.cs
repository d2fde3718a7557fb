/*
 * Plain holder that bundles a grid position with the MergeTile and MergeItem at that spot, with no
 * behaviour of its own.
 */
using UnityEngine;

namespace Merge
{
    public class MergeGameTile
    {
        public MergeGridPosition position;
        public MergeTile tile;
        public MergeItem item;

        public MergeGameTile(MergeGridPosition position, MergeTile tile, MergeItem item)
        {
            this.position = position;
            this.tile = tile;
            this.item = item;
        }
    }
}
