using UnityEngine;

/// <summary>
/// Marks an underlay object; MainCameraScript keeps a field of this type.
/// </summary>
public class UnderLayer : MonoBehaviour {
}
