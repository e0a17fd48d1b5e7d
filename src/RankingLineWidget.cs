/*
 * Fills one line of a ranking list from a JSON node: position, movement arrow and delta, name,
 * score, most-used ship icon and power, and win percentage. It also sets the highlight colors and,
 * optionally, a country flag and profile picture. SetInfo does all the work and can be called
 * again to refill the line. Awake first records the ship icon's placed size, so that later icons
 * are scaled to fit it. The stored uid and index let callers identify the line's player and
 * position.
 */
using UnityEngine;

using SimpleJSON;

public class RankingLineWidget : MonoBehaviour {

	public long uid = -1;
	private int index=0;


	
	public UILabel indexLabel;
	public UISprite arrow;
	public UISprite connection;
	public UILabel nickName;
	public UILabel rank;
	public UITexture shipIcon;
	public UITexture flagIcon;
	public UITexture facebookFace;
	public UILabel rating;
	public UILabel eloLabel;
	public UISprite eloIcon;
	public UISprite back;
	public GameObject fightBtn;
	public GameObject remindBtn;
	public UISprite underLine;
	public UILabel positionsDelta;
	public UILabel shipPower;

	/// <summary>
	/// Size of the icon widget as placed, read in Awake before any texture resizes it.
	/// </summary>
	private Vector2 shipIconSize = new Vector2 (0, 0);

	private string fbId = string.Empty;

	/// <summary>
	/// The local player's line uses the "my" colors; every other line uses the "others" colors.
	/// </summary>
	private static Color myNameColor = new Color(1.0f, 1.0f, 1.0f);
	private static Color othersNameColor = new Color(1.0f,  177.0f/255.0f, 0.0f);

	private static Color myBackColor = new Color(19.0f/255.0f, 44.0f/255.0f, 46.0f/255.0f);			//#132C2E
	private static Color othersBackColor = new Color(54.0f/255.0f, 49.0f/255.0f, 50.0f/255.0f);		//#363132

	private static Color arrowColorUp = new Color(110.0f/255.0f, 174.0f/255.0f, 167.0f/255.0f);		//#6EAEA7
	private static Color arrowColorDown = new Color(173.0f/255.0f, 62.0f/255.0f, 7.0f/255.0f);			//#AD3E07


	void Awake() {
		shipIconSize.x = shipIcon.width;
		shipIconSize.y = shipIcon.height;
	}

	// Use this for initialization
	void Start () {
		if (fightBtn != null) {
			fightBtn.SetActive(false);
		}
		if (remindBtn != null) {
			remindBtn.SetActive(false);
		}
	}

	void OnDestroy()
	{
		indexLabel = null;
		arrow = null;
		connection = null;
		nickName = null;
		rank = null;
		shipIcon = null;
		flagIcon = null;
		facebookFace = null;
		rating = null;
		eloLabel = null;
		eloIcon = null;
		back = null;
		fightBtn = null;
		remindBtn = null;
		underLine = null;
		positionsDelta = null;
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void SetInfo(SimpleJSON.JSONNode _node, int _index, int _prevIndex = -1, bool showCountry = false, bool showFacebook = false) {
		index = _index;

		uid = _node["uid"].AsLong;

		nickName.text = _node["name"];
		rank.text = "#RANK!#";
		rank.gameObject.SetActive(false);
		eloLabel.text = _node["score"];

		Transform arrowTransform = arrow.GetComponent<Transform>();
		// Indices are zero based, so a smaller index is a higher place. With no previous index or
		// a rise, the arrow points up. A drop rotates the same sprite 180 degrees and recolors it,
		// and no change shows the equal sprite.
		if (_prevIndex == -1 || _index < _prevIndex) {
			arrow.spriteName = "icon_up";
			arrow.color = arrowColorUp;
			arrowTransform.eulerAngles = new Vector3(0, 0, 0);
		} else if (_index > _prevIndex) {
			arrow.spriteName = "icon_up";
			arrow.color = arrowColorDown;
			arrowTransform.eulerAngles = new Vector3(0, 0, 180);
		} else {
			arrow.spriteName = "icon_equal";
			arrow.color = arrowColorUp;
			arrowTransform.eulerAngles = new Vector3(0, 0, 0);
		}
		arrow.MakePixelPerfect();

		positionsDelta.color = arrow.color;
		// The delta is previous minus current, e.g. moving from 5 to 2 shows 3, and from 2 to 5
		// shows -3. It is hidden when there is no previous index or no change.
		positionsDelta.text = (_prevIndex - _index).ToString ();
		positionsDelta.gameObject.SetActive (_prevIndex >= 0 && (_prevIndex - _index) != 0);
		
		//ShipIcon
		string shipType = _node ["mostUsedShip"];

		// When nothing loads for the ship type, the path is logged and the icon is hidden.
		UnityEngine.Object tex = InstanceManager.AssetLoader.Load (ShipData.GetIconForShipType (shipType));

		if (tex != null)
		{
			shipIcon.enabled = true;
			shipIcon.mainTexture = tex as Texture2D;
			shipIcon.MakePixelPerfect();
			MyUtils.OptimizeImageScale(shipIcon, shipIconSize);
		}
		else
		{
		    Debug.Log(ShipData.GetIconForShipType(shipType));
			shipIcon.enabled = false;
		}

		string _shipPower = _node ["shipPower"];
		// A missing power for the local player falls back to the current ship's power.
		if (string.IsNullOrEmpty(_shipPower) && uid.ToString() == InstanceManager.RequestNetwork.uid) {
			_shipPower = InstanceManager.MyUserData.currentShip.GetShipPower().ToString();
		}
		shipPower.text = _shipPower;

		// The win rate is rounded to a whole percent, e.g. 3 wins and 1 loss give "75%"; no games
		// give "0%".
		float ratio= _node["totalWin"].AsFloat + _node["totalLoss"].AsFloat;
		if (ratio>0)
		{
			rating.text = (_node["totalWin"].AsFloat * 100.0f / ratio).ToString("0")+"%";
		}
		else
		{
			rating.text = "0%";
		}

		// The underline shows from the third line onward.
		underLine.gameObject.SetActive (_index >= 2);
		
		// Shows the position one based, e.g. index 0 shows "1.".
		indexLabel.text = (_index + 1).ToString() + ".";
		if (InstanceManager.RequestNetwork.i_uid != uid) {
			back.color = othersBackColor;
			// Other players' backgrounds fade by place: the first three lines get alpha 0.4, 0.3
			// and 0.15, and the rest get none.
			switch (_index) {
			case 0:
				back.alpha = 0.4f;
				break;
			case 1:
				back.alpha = 0.3f;
				break;
			case 2:
				back.alpha = 0.15f;
				break;
			default:
				back.alpha = 0.0f;
				break;
			}
			nickName.color = othersNameColor;
		} else {
			// The local player's line takes its name from local user data rather than from the
			// node.
			back.color = myBackColor;
			nickName.color = myNameColor;
			nickName.text = InstanceManager.MyUserData.userName;
		}

		//Country Flag
		if (flagIcon != null) { 
			if (showCountry) {
				// A missing flag texture hides the flag instead of leaving an earlier one.
				Texture2D _texture = MyUtils.GetFlagTexture(_node["countryCode"]);
				if (_texture != null) {
					flagIcon.enabled = true;
					flagIcon.mainTexture = _texture;
					flagIcon.MakePixelPerfect();
				} else {
					flagIcon.enabled = false;
				}
			} else {
				flagIcon.enabled = false;
			}			
		}

		if (facebookFace != null) {
			if (showFacebook) {
				// A bundled icon is shown first. Calling the callback with null starts the request
				// for the stored id, and the loaded picture replaces the icon.
				Texture2D _tex = Resources.Load("Textures/fb/icon_fb") as Texture2D;
				if (_tex != null) {
					facebookFace.mainTexture = _tex;
					facebookFace.MakePixelPerfect();
				}
				facebookFace.enabled = true;
				
				fbId = _node["fbid"];
				MyPictureCallback(null);
			} else {
				facebookFace.enabled = false;
			}
		}
	}

	/// <summary>
	/// Null means request a 64 by 64 picture when an id exists; a texture means the load finished,
	/// so it is shown.
	/// </summary>
	private void MyPictureCallback(Texture texture)
	{
		if(texture == null)
		{
			if (!string.IsNullOrEmpty ( fbId)) {
				FacebookManager instanceManager = InstanceManager.FacebookManager;
				instanceManager.LoadPictureAPI(FacebookManager.GetPictureURL(fbId, 64, 64), MyPictureCallback);
			}
		}
		else
		{
			facebookFace.mainTexture = texture;
			facebookFace.MakePixelPerfect();
		}
	}

	/// <summary>
	/// Returns the zero-based index last given to SetInfo.
	/// </summary>
	public int GetRankIndex(){
		return index;
	}
}
