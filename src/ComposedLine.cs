/*
 * Draws one line out of several LineRenderer segments plus an optional head texture, with textures
 * that scroll every frame. Start caches the texture widths. Update slides each segment's texture
 * offset. SetLocations lays the segments end to end, turns the head along the line's direction and
 * chains the texture offsets so the pattern runs on without a seam from one segment to the next.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ComposedLine: MonoBehaviour
{
	public List<LineRenderer> sections = new List<LineRenderer> ();
	public UITexture head;

	float textureLength = 1.0f;
	float headSize;
	float offset;

	void Start()
	{
		if(sections.Count > 0)
		{
			textureLength = sections [0].material.mainTexture.width;
		}
		if(head != null)
		{
			headSize = head.mainTexture.width;
		}
		else
		{
			headSize = 0;
		}
	}

	void Update()
	{
		offset -= Time.deltaTime;

		for (int i = 0; i < sections.Count; i++) {
			LineRenderer section = sections[i];
			Vector2 newTexOffset = section.material.mainTextureOffset;
			newTexOffset.x -= Time.deltaTime;
			section.material.mainTextureOffset = newTexOffset;
		}
	}

	public void SetLocations(Vector3 start, Vector3 end)
	{
		Vector3 direction = end - start;
		// The head texture's pixel width is taken off as a world length, so the segments stop
		// short of the head placed at end.
		float length = direction.magnitude - headSize;
		float m_lengthPerSection = length / sections.Count;
		direction.Normalize ();

		if(head != null)
		{
			head.transform.localPosition = end;
		
			float angle =  Mathf.Rad2Deg * Mathf.Atan2( direction.y, direction.x);
			Debug.Log("ANGLE -> " + angle);
			Quaternion rotation = head.transform.localRotation;
			Vector3 euler = rotation.eulerAngles;
			euler.z = angle;
			rotation.eulerAngles = euler;
			head.transform.localRotation = rotation;
		}

		float originalOffset = offset;
		for(int i=0; i< sections.Count; i++)
		{
			LineRenderer line = sections[i];
			line.SetPosition(0, start + (direction * m_lengthPerSection) * i);
			line.SetPosition(1, start + (direction * m_lengthPerSection) * (i+1));

			Vector2 newSegmentOffset = line.material.mainTextureOffset;
			newSegmentOffset.x = originalOffset;
			line.material.mainTextureOffset = newSegmentOffset;

			Vector3 newScale = line.material.mainTextureScale;
			newScale.x = m_lengthPerSection / textureLength;
			line.material.mainTextureScale = newScale;

			// Each segment pushes the next one's offset by its leftover fraction of one texture
			// repeat; e.g. a length of 300 with a texture 256 wide adds 44/256, about 0.17, and
			// the loop keeps the result at or below 1.
			originalOffset += (m_lengthPerSection % textureLength) / textureLength;
			while(originalOffset > 1.0f)
			{
				--originalOffset;
			}


		}
	}
}
