/*
 * Asset pairing a world's display name with the name of the scene that holds it.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New WorldScriptable", menuName = "MergeFight/Progress/WorldScriptable", order = 102)]
public class WorldScriptable : ScriptableObject
{
	[SerializeField] private string _SceneName;
	[SerializeField] private string _WorldName;
	
	public string SceneName { get { return _SceneName; } }
	public string WorldName { get { return _WorldName; } }
}
