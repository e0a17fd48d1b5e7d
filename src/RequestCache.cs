using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// In-memory store of JSON responses by id, each with an expiry measured in Time.time, which
/// follows Time.timeScale.
/// </summary>
public class RequestCache
{
	private class Register
	{
		public JSONNode response;
		public float expiration = -1;
	}
	
	private Dictionary<string, Register> cache = new Dictionary<string, Register> ();

	/// <summary>
	/// An existing entry is overwritten; e.g. at Time.time 100 the default 60 gives expiry 160.
	/// </summary>
	public void Save(string id, JSONNode node, float duration = 60) 
	{
		if (!cache.ContainsKey(id))
			cache.Add(id, new Register());
		
		Register r = cache [id];
		r.response = node;
		r.expiration = Time.time + duration;
	}

	public void Remove(string id)
	{
		cache.Remove (id);
	}

    public void CleanCache()
    {
        cache.Clear();
    }

	/// <summary>
	/// Expired entries are removed here on read; an expiry equal to Time.time already counts as
	/// expired.
	/// </summary>
	public JSONNode Get(string id) 
	{
		if (cache.ContainsKey(id)) 
		{
			Register r = cache[id];
			
			// Si la validez todavía se cumple devolvemos el objeto guardado.
			if (r.expiration > Time.time)
				return r.response;
			
			// Si ha excedido el tiempo eliminamos y devolvemos nulo.
			cache.Remove(id);
		}
		
		// Si no devolvemos nulo.
		return null;
	}

    /// <summary>
    /// True when the id is missing, expired, or its stored text differs from node.
    /// </summary>
    public bool ShouldISave(string id, JSONNode node)
    {
        if (cache.ContainsKey(id))
        {
            Register r = cache[id];

            // Si ha caducado hay que guardar
            if (r.expiration < Time.time)
            {
                return true;
            }

            //Si la información recibida es nueva guardamos
            if (r.response.ToString() != node.ToString())
                return true;

            return false;
        }

        return true;

    }

    /// <summary>
    /// A missing id counts as expired.
    /// </summary>
    public bool HasExpired(string id)
    {
        if (cache.ContainsKey(id))
        {
            Register r = cache[id];

            // Si la validez todavía se cumple devolvemos el objeto guardado.
            if (r.expiration > Time.time)
                return false;

        }

        // Si ha excedido el tiempo caducó
        return true;
    }

	/// <summary>
	/// Compares serialized text only and ignores expiry; a missing id counts as different.
	/// </summary>
	public bool IsContentDifferent(string id, JSONNode node)
	{
		if (cache.ContainsKey(id)) 
		{
			Register r = cache [id];
			
			// Si la información recibida es nueva guardamos
			if (r.response.ToString() != node.ToString())
				return true;

			return false;
		}

		return true;
	}
}
