/*
 * Lets a ParticleSystem take part in NGUI widget drawing. The widget reports vertices only while
 * particles are alive and hands NGUI the particle renderer's material. Each update copies the draw
 * call's render queue onto the particle system. The geometry it fills is a placeholder quad, not
 * the particles.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
[ExecuteInEditMode]
public class NGUIParticle : UIWidget
{
	bool hadVertices = false;
	
	protected override void OnStart()
	{
		base.OnStart();
		hadVertices = hasVertices;
	}
	
	protected override void OnUpdate()
	{
		base.OnUpdate();
		// hasVertices changes as particles appear or die out, and setting mChanged makes NGUI
		// rebuild the widget so its draw call is added or dropped.
		if(hadVertices != hasVertices)
		{
			hadVertices = hasVertices;
			mChanged = true;
		}
		
		// hack to update render queue, renders below widgets
		if (drawCall!= null && drawCall.dynamicMaterial!=null) 
			GetComponent<ParticleSystem>().SetRenderQueue(drawCall.dynamicMaterial.renderQueue);
	}
	
	public override bool hasVertices
	{
		get
		{
			return GetComponent<ParticleSystem>().particleCount > 0;
		}
	}
	
	public override Material material
	{
		get
		{
			// Play mode uses the renderer's instanced material, while edit mode uses the shared
			// asset, so editing does not create material copies.
			return Application.isPlaying ? GetComponent<ParticleSystem>().GetComponent<Renderer>().material : GetComponent<ParticleSystem>().GetComponent<Renderer>().sharedMaterial;
		}
		set 
		{
			throw new System.NotImplementedException(GetType() + " has no material setter");
		}
	}
	
	public override Texture mainTexture
	{
		get
		{
			return null;
		}
		set
		{
			throw new System.NotImplementedException(GetType() + " has no mainTexture setter");
		}
	}
	
	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		//to make particles invisible, we only can fill zero-filled geometry
		Vector3 v = Vector3.one * Screen.width * Screen.height;
		verts.Add(v);
		verts.Add(v);
		verts.Add(v);
		verts.Add(v);
		
		uvs.Add(Vector2.zero);
		uvs.Add(Vector2.zero);
		uvs.Add(Vector2.zero);
		uvs.Add(Vector2.zero);
		
		cols.Add(Color.white);
		cols.Add(Color.white);
		cols.Add(Color.white);
		cols.Add(Color.white);
	}
	
}
