using UnityEngine;

/// <summary>
/// Initializes Fabric manually - this class is required as fabric might be initiated in other Awake()
/// </summary>
public class FabricManualInit : MonoBehaviour
{
    /// <summary>
    /// Runs in Awake so Fabric is ready before any Start that might use it.
    /// </summary>
    void Awake()
    {
        Fabric.Runtime.Fabric.Initialize();
    }
}
