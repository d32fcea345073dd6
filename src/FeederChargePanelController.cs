/*
 * Shows a floating panel with an icon and a current/needed feed count that follows a world
 * transform every frame. Load fills the panel and binds the placer, UpdateInfo refreshes it later,
 * and Hide destroys it, after a delay while it is visible, and then calls OnHide.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class FeederChargePanelData{
	public string iconSpritePath;
	public int currentFeedCount;
	public int neededFeedCount;
	public Transform targetTransform;
	public System.Action OnHide;
}

public class FeederChargePanelController : MonoBehaviour {
	const float DEFAULT_STAY_DURATION = 3;

	public Color mainTextColor;
	public Color insufficientTextColor;

	[SerializeField]
	private Image _icon;

	[SerializeField]
	private Text _text;

	private PlaceUIElementAtWorldPosition _placer;

	private FeederChargePanelData _data;

	public void Load(FeederChargePanelData data) {
		UpdateInfo (data);

		_placer = GetComponent<PlaceUIElementAtWorldPosition> ();
		_placer.targetTransform = data.targetTransform;
	}

	public void UpdateInfo(FeederChargePanelData data) {
		_data = data;

		SetIcon (data.iconSpritePath);
		SetText ();

		gameObject.SetActive (true);
	}

	void Start() {
		var group = transform.GetChild (0).GetComponent<CanvasGroup>();
		var anim = new FallingAppearing (group, -90);
		anim.ShowAppearanceAnim ();
	}

	void Update() {
		// _placer is set only in Load, so before Load the panel does not move.
		if (_placer != null) _placer.SetPosition();
	}

	private void SetIcon(string path) {
		var spr = Resources.Load<Sprite> (path);

		_icon.sprite = spr;
	}

	private void SetText() {
		string mainRGB = mainTextColor.ColorToHex();
		string insufficientRGB = insufficientTextColor.ColorToHex();

		// Only the current count changes color. For example, 2/5 shows the 2 in the insufficient
		// color and the 5 in the main color.
		string currentFeedColor = _data.currentFeedCount >= _data.neededFeedCount ? mainRGB : insufficientRGB;
		_text.text = string.Format ("<color={2}>{0}</color>/<color={3}>{1}</color>", 
			_data.currentFeedCount, 
			_data.neededFeedCount, 
			currentFeedColor, 
			mainRGB
		);
	}

	public void Hide() {
		// An active panel stays for DEFAULT_STAY_DURATION seconds, and the delayed action checks
		// again that the object still exists.
		if (this != null && gameObject != null && gameObject.activeSelf)
			this.Invoke(DEFAULT_STAY_DURATION, () => { 
				if (this != null && gameObject != null) {
					Destroy (gameObject);
					if (_data.OnHide != null)
						_data.OnHide ();
				}
			});
		else {
			Destroy (gameObject);
			if (_data.OnHide != null)
				_data.OnHide ();
		}
	}
}
