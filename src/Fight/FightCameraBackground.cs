/*
 * Marker component with no members of its own.
 */
using UnityEngine;

namespace Fight {
    public class FightCameraBackground : MonoBehaviour {

    }

}
