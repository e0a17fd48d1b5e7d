/*
 * Holds inspector-assigned references to the icon, labels and sprites of a single league info
 * widget; it has no behaviour of its own.
 */
using UnityEngine;

public class LeagueWidgetInfo : MonoBehaviour
{
	public GameObject leagueIconGO;
	public UILabel	leagueName;
	public UILabel	leagueElo;
	public UISprite leagueEloIcon;
	public UILabel	leagueBonusValue;
	public UISprite leagueCurrencyIcon;
	public UISprite background;
}
