/*
 * Holds inspector-assigned references to the labels, sprites and flag texture of one leagues
 * ranking row; it has no behaviour of its own.
 */
using UnityEngine;

public class LeaguesLineWidget : MonoBehaviour
{
	public UILabel 	positionLabel;
	public UILabel	positionDeltaLabel;
	public UISprite positionArrowSprite;

	public UILabel	nameLabel;
	public UILabel	mostUsedShipLabel;
	public UITexture	countryFlagTexture;

	public UILabel		battleWinsLabel;
	public UILabel 		battleWinsRatioLabel;

	public UILabel		rankingPointsLabel;

	public UISprite	backgroundSprite;
}
