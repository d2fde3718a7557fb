/*
 * Wraps a MergeCellVO, which pairs a cell type with an item level that defaults to -1 when none is
 * given.
 */
using UnityEngine;

namespace Merge {
    public struct MergeCellData {
        public MergeCellVO cellVO;
        public MergeCellData(MergeCellVO cellVO) {
            this.cellVO = cellVO;
        }
    }

    public struct MergeCellVO {
        public MergeCellType type;
        public int itemLevel;
        public MergeCellVO(MergeCellType type, int itemLevel = -1) {
            this.type = type;
            this.itemLevel = itemLevel;
        }
    }
}
