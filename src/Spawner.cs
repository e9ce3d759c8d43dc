/*
 * Places copies of a prefab at random spots on a set of ground meshes and keeps every created
 * object in a list. SpawnObjectRandom creates each copy through InstantiatePrefab, then retries
 * random points until one passes the ground and distance checks. GetSpawns returns the list as a
 * new array.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
/// <summary>
/// Spawns enemies or power boosts
/// </summary>
public class Spawner
{
	
	private const float HEIGHT_OFFSET = 0.5f;
	private const float MIN_DISTANCE = 25f;

	//Parameters
	
	public GameObject prefab = null;
	public Transform pointsRoot = null;
	public int count = 1;
	public bool random = false;
	private MeshFilter groundMesh;

	/// <summary>
	/// Grows with each SpawnObjectRandom call and is never cleared.
	/// </summary>
	private List<GameObject> spawns = new List<GameObject>();

	public GameObject[] GetSpawns()
	{
		return spawns.ToArray();
	}
	
	public void SpawnObjectRandom(MeshFilter[] grounds)
	{
		if(count <= 0)
		{
			return;
		}

		// Each spawn draws from its own slice of grounds: with 10 grounds and count 3, groupSize
		// is 3, so spawns use indices 0–2, 3–5 and 6–8.
		int groupSize = grounds.Length/count;

		for(int i = 0; i < count; i++){			
			GameObject newSpawn = InstantiatePrefab(pointsRoot!=null?pointsRoot.parent:null);

			bool invalid = false;
			Vector3 pos = Vector3.zero;
			do
			{
				try
				{
					groundMesh = grounds[Random.Range(i * groupSize, i * groupSize + groupSize)];
				}
				catch (System.Exception e)
				{
					groundMesh = grounds[0];
					Debug.LogException(e);
				}

				int nbTris = groundMesh.mesh.triangles.Length / 3;
                int triIndex = Random.Range(0, nbTris);

				Vector3 pos1 = groundMesh.transform.TransformPoint(groundMesh.mesh.vertices[groundMesh.mesh.triangles[triIndex * 3]]);
				Vector3 pos2 = groundMesh.transform.TransformPoint(groundMesh.mesh.vertices[groundMesh.mesh.triangles[triIndex * 3 + 1]]);
				Vector3 pos3 = groundMesh.transform.TransformPoint(groundMesh.mesh.vertices[groundMesh.mesh.triangles[triIndex * 3 + 2]]);

                float r1 = Random.value;
                float r2 = Random.value;
                float r3 = Random.value;
                // The weights are divided by their sum, so the point is a blend of the three
                // corners and lies inside the triangle.
                pos = (r1 * pos1 + r2 * pos2 + r3 * pos3) / (r1 + r2 + r3);
				
				RaycastHit hit;
				// The ray starts 10 units above the point and is 12 long. A point is accepted only
				// if the first collider hit is tagged "Ground".
				if(Physics.Raycast(pos + new Vector3(0, 10, 0), new Vector3(0, -1, 0), out hit, 12))
				{
					invalid = hit.collider.tag != "Ground";
				}
				else
				{
					invalid = true;
				}

				if(!invalid && newSpawn.tag == "Enemy")
				{
					// Enemies must also be at least 25 units from the world origin.
					invalid = Vector3.Distance(pos, Vector3.zero) < MIN_DISTANCE;
				}


			} while (invalid);
			
			newSpawn.transform.position = pos + new Vector3(0, HEIGHT_OFFSET, 0);
			newSpawn.transform.rotation = Quaternion.Euler(new Vector3(0, Random.Range(0f, 360f), 0));
			
			spawns.Add(newSpawn);
		}
	}
	
	
	private GameObject InstantiatePrefab(Transform parent=null)
	{
		
		GameObject obj = Object.Instantiate(prefab) as GameObject;
		obj.name = prefab.name;
		
		
		// Setting parent keeps the world transform, so the prefab's local scale and rotation are
		// saved first and restored afterwards.
		Vector3 localScale = obj.transform.localScale;
		Quaternion localRotation = obj.transform.localRotation;
		if (parent != null)
		{
			obj.transform.parent = parent;
		}
		
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = localScale;
		obj.transform.localRotation = localRotation;
		
		return obj;
	}
	
}
