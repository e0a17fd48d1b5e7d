/*
 * Every frame, also in the editor, puts the four colors as rows of a matrix and sets it as
 * _MatrixColor on each shared material of this object's renderer.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetMatrixColor : MonoBehaviour {

	public Color redChannel = Color.red;
	public Color greenChannel = Color.green;
	public Color blueChannel = Color.blue;
	public Color offsetChannel = Color.black;

	private Matrix4x4 colorMatrix = Matrix4x4.identity;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		colorMatrix.SetRow(0, redChannel);
		colorMatrix.SetRow(1, greenChannel);
		colorMatrix.SetRow(2, blueChannel);
		colorMatrix.SetRow(3, offsetChannel);

		foreach(var mat in GetComponent<Renderer>().sharedMaterials)
			mat.SetMatrix("_MatrixColor", colorMatrix);
	}

}
