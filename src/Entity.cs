/*
 * Plain component holding an entity's owner, numeric id, name and type.
 */
using UnityEngine;

public class Entity : MonoBehaviour {

	public long owner = 0;
    public int id = 0;
	
	public string entityName = string.Empty;
	public string type = string.Empty;
}
