using System.Collections.Generic;
using UnityEngine;

public class InstanceManager
{
	public void Register(GameObject prefab, Vector3 position) { }
	public void Generate() { }
	public void Render() { }
}
