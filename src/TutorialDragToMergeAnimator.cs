using UnityEngine;

/// <summary>
/// Anchor of the tutorial's drag-to-merge hand; its animation plays relative to the first box.
/// </summary>
public class TutorialDragToMergeAnimator : MonoBehaviour {

    public void SetStartPos(Vector3 startPos) {
        transform.position = startPos;
    }
}
