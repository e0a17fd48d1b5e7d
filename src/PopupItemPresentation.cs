using UnityEngine;

/// <summary>
/// Presents a new item (a room the first time it is fitted, a hazard): the item's object, a title,
/// a description and one button that closes the popup.
/// </summary>
public class PopupItemPresentation : Popup
{
	public GameObject itemAnchor;
	public UILabel titleLabel;
	public UILabel descriptionLabel;
	public UILabel buttonLabel;
	public GameObject acceptButton;

	protected override void Start()
	{
		base.Start();
		if(acceptButton != null)
		{
			UIEventListener.Get(acceptButton).onClick += OnAcceptButton;
		}
	}

	/// <summary>
	/// The texts are taken at once, so shared temp strings can be passed. With _fitItem the item is
	/// centred in the anchor at its own scale; otherwise its position and scale are kept.
	/// </summary>
	public void Setup(GameObject _item, SSString _title, SSString _description, SSString _button, bool _fitItem = true)
	{
		if(_item != null && itemAnchor != null)
		{
			Vector3 position = _item.transform.localPosition;
			Vector3 scale = _item.transform.localScale;
			NGUITools.SetParentToChild(itemAnchor, _item);
			if(_fitItem)
			{
				_item.transform.localPosition = Vector3.zero;
				_item.transform.localScale = Vector3.one;
			}
			else
			{
				_item.transform.localPosition = position;
				_item.transform.localScale = scale;
			}
		}

		titleLabel.ssString = _title;
		descriptionLabel.ssString = _description;
		buttonLabel.ssString = _button;
	}

	public void OnAcceptButton(GameObject _go)
	{
		Close();
	}
}
