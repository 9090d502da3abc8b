/*
 * Builds one card in a list of free-coin offers from offer data. A factory instantiates the
 * prefab, attaches the data and styles the card according to the offer type. Tapping the button
 * hands the card back to the store controller, and app offers fetch their icon asynchronously.
 */
using UnityEngine;
using UnityEngine.UI;

public class FreeOffer : MonoBehaviour {
	
	public FreeOfferData offerData;

	public Image containerImage;
	public GameObject container;
	public Image buttonImage;
	public Text buttonText;
	public Shadow buttonTextShadow;
	public Text description;
	public Image iconImage;
	public RawImage appIcon;
	public Text coinText;
	public Image coinIcon;
	public Text completedText;

	public Sprite blueButtonSprite;
	public Sprite redButtonSprite;
	public Sprite yellowButtonSprite;

	public Sprite likeIcon;
	public Sprite rateIcon;
	public Sprite signinIcon;
	public Sprite plusoneIcon;
	public Sprite mailIcon;
	public Sprite twitterIcon;

	public Color facebookColor;
	public Color signInColor;
	public Color plusoneColor;
	public Color appColor;
	public Color twitterColor;
	public Color rateColor;
	public Color mailColor;



	/// <summary>
	/// The prefab's root must carry a FreeOffer component; Prepare runs before the card is
	/// returned, so callers get it already styled.
	/// </summary>
	public static FreeOffer newOffer(FreeOfferData offerData, GameObject prefab){
		GameObject offerGo = Instantiate(prefab);
		FreeOffer offerInstance = offerGo.GetComponent<FreeOffer>();
		offerInstance.offerData = offerData;
		offerInstance.Prepare();
		return offerInstance;
	}

	void Prepare (){

		// Each case sets the card colour, button sprite, label, description and icon; yellow
		// buttons get black text with a white shadow, while blue and red ones get white text with
		// a black shadow.
		switch(offerData.offerType){
		case FreeOfferType.FBLIKE:
			containerImage.color = facebookColor;
			buttonImage.sprite = blueButtonSprite;
			buttonText.text = I2.Loc.ScriptLocalization.likeus;
			buttonText.color = Color.white;
			buttonTextShadow.effectColor = Color.black;
			description.text = I2.Loc.ScriptLocalization.followpage;
			appIcon.enabled = false;
			iconImage.sprite = likeIcon;
			break;
		case FreeOfferType.SIGNIN:
			containerImage.color = signInColor;
			buttonImage.sprite = redButtonSprite;
			buttonText.text = I2.Loc.ScriptLocalization.signin;
			buttonText.color = Color.white;
			buttonTextShadow.effectColor = Color.black;
			description.text = I2.Loc.ScriptLocalization.signin;
			appIcon.enabled = false;
			iconImage.sprite = signinIcon;
			break;
		case FreeOfferType.PLUSONE:
			containerImage.color = plusoneColor;
			buttonImage.sprite = redButtonSprite;
			buttonText.text = I2.Loc.ScriptLocalization.plusone;
			buttonText.color = Color.white;
			buttonTextShadow.effectColor = Color.black;
			description.text = I2.Loc.ScriptLocalization.plusonedescription;
			appIcon.enabled = false;
			iconImage.sprite = plusoneIcon;
			break;
		case FreeOfferType.RATE:
			containerImage.color = rateColor;
			buttonImage.sprite = yellowButtonSprite;
			buttonText.text = I2.Loc.ScriptLocalization.rateus;
			buttonText.color = Color.black;
			buttonTextShadow.effectColor = Color.white;
			description.text = I2.Loc.ScriptLocalization.rateusonstore;
			appIcon.enabled = false;
			iconImage.sprite = rateIcon;
			break;
		case FreeOfferType.MAIL:
			containerImage.color = mailColor;
			buttonImage.sprite = yellowButtonSprite;
			buttonText.text = I2.Loc.ScriptLocalization.invite.ToUpper();
			buttonText.color = Color.black;
			buttonTextShadow.effectColor = Color.white;
			description.text = I2.Loc.ScriptLocalization.invitebyemail;
			appIcon.enabled = false;
			iconImage.sprite = mailIcon;
			break;
		case FreeOfferType.APP:
			containerImage.color = appColor;
			buttonImage.sprite = yellowButtonSprite;
			// An app offer that was already started shows a check label instead of a download
			// label.
			buttonText.text = offerData.offerStarted ? I2.Loc.ScriptLocalization.check.ToUpper() : I2.Loc.ScriptLocalization.download.ToUpper();
			buttonText.color = Color.black;
			buttonTextShadow.effectColor = Color.white;
			description.text = I2.Loc.ScriptLocalization.downloadgame.Replace("%1", offerData.appName);
			appIcon.enabled = true;
			// App offers hide the sprite icon and show the downloaded app icon in its place.
			iconImage.enabled = false;
			downloadIcon();
			break;
		case FreeOfferType.TWITTER:
			containerImage.color = twitterColor;
			buttonImage.sprite = yellowButtonSprite;
			buttonText.text = I2.Loc.ScriptLocalization.follow.ToUpper();
			buttonText.color = Color.black;
			buttonTextShadow.effectColor = Color.white;
			description.text = I2.Loc.ScriptLocalization.followtwitter;
			appIcon.enabled = false;
			iconImage.sprite = twitterIcon;
			break;
		// Unknown types keep the prefab's own styling, though the coin count is still set below.
		default:
			break;
		}

		// Resizes the icon to the sprite just assigned; for app offers this resizes the hidden
		// image.
		iconImage.SetNativeSize();
		// N0 formats with group separators and no decimals in the current culture, so 1500 shows
		// as 1,500 in English.
		coinText.text = offerData.coins.ToString("N0");
	}

	public void buttonClicked(){
		StoreController.instance.buttonOfferClicked (this);
	}

	void downloadIcon(){
		// The callback checks that the image still exists and that the texture loaded; otherwise
		// the app icon stays blank.
		Utilities.loadImageWithCache(offerData.appIcon, StoreController.instance, delegate(Texture2D tex){
			if(appIcon!=null && tex!=null){
				appIcon.texture = tex;
			}
		});
	}

	void Update(){

	}

}
