/*
 * Shows the invite panel for a referral campaign, animates how many invites have been redeemed,
 * and unlocks the reward car once the redeemed count goes above two. display starts
 * displayDelayed, which waits until the end of the frame and then shows the container and fills in
 * the link, the key icons and the share buttons from ApplicationController's synced data. The
 * campaignsChanged event checks the count again whenever campaign data updates. Each share button
 * logs an analytics event and passes the campaign link to a sharing helper.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class InviteController : MonoBehaviour
{
    public GameObject container;

    public Image[] keyOn;
    public Text linkText;

    /// <summary>
    /// Pairs a sharing method with its button so that updateAppIcons can hide buttons whose method
    /// is not available on the device.
    /// </summary>
    [System.Serializable]
    public class InviteAppIcon {
        public GarnodorTools.SharingMethod method;
        public GameObject gameObject;
    }
    public InviteAppIcon[] appIcons;

    /// <summary>
    /// Looked up with FindObjectOfType on first use and cached.
    /// </summary>
    static InviteController _instance;
    public static InviteController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<InviteController>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Subscribed only while enabled, so campaign updates that arrive while this object is disabled
    /// cannot trigger the unlock.
    /// </summary>
    void OnEnable() {
        SyncedData.campaignsChanged += campaignsChanged;
    }
    void OnDisable() {
        SyncedData.campaignsChanged -= campaignsChanged;
    }
    
    void campaignsChanged() {
        // A count above 2, which means three invites, unlocks the car; the completed flag keeps
        // the purchase and the popup from repeating on later updates.
        if (ApplicationController.instance.syncedData.campaignAudiR8Count > 2 && !DataController.instance.campaignAudiR8Completed) {
            DataController.instance.campaignAudiR8Completed = true;
            CarData car = ApplicationController.getCarWithModel("audi_r8");
            car.isPurchased = true;
            PopupController.display(I2.Loc.ScriptLocalization.congratulations, I2.Loc.ScriptLocalization.unlockedcarwithinvites.Replace("%1", "3"));
            PopupController.addButton(I2.Loc.ScriptLocalization.ok, delegate {
                hide();
                MenuController.instance.displaySelectedCarModelInGarage("audi_r8");
            }, PopupButtonColor.YELLOW);
        }
    }
    /// <summary>
    /// Goes through the singleton, so reading it with no InviteController in the scene throws.
    /// </summary>
    public static bool isOpen {
        get { return instance.container.activeSelf; }
    }

    public IEnumerator displayDelayed() {
        yield return new WaitForEndOfFrame();
        container.SetActive(true);
        instance.linkText.text = ApplicationController.instance.syncedData.campaignAudiR8Link;
        updateKeyCount();
        updateAppIcons();
        GarnodorTools.Analytics.LogScreen("Invite for Audi");
    }

    /// <summary>
    /// The mail button also needs mailInviteEnabled to be set in synced data.
    /// </summary>
    public void updateAppIcons() {
        foreach (InviteAppIcon appIcon in appIcons) {
            if (appIcon.method == GarnodorTools.SharingMethod.MAIL) {
                appIcon.gameObject.SetActive(ApplicationController.instance.syncedData.mailInviteEnabled && GarnodorTools.Sharing.isMethodAvailable(appIcon.method));
            }
            else {
                appIcon.gameObject.SetActive(GarnodorTools.Sharing.isMethodAvailable(appIcon.method));
            }
        }
    }

    public static void display() {
        instance.StartCoroutine(instance.displayDelayed());
    }

    public void updateKeyCount() {
        StartCoroutine(updateKeyCountAnimation());
    }
    /// <summary>
    /// Keys appear one after another at 0.3 s intervals, each filling in and shrinking from double
    /// size over 0.3 s. For example, with 3 keys and 2 redeemed, the loop runs for 0.9 s: key 0
    /// animates from 0 to 0.3 s and key 1 from 0.3 to 0.6 s. Before key 1's start its t is
    /// negative, which Lerp clamps to empty fill and scale 2.
    /// </summary>
    IEnumerator updateKeyCountAnimation() {
        float startTime = Time.time;
        float duration = 0.3f;
        float endTime = startTime + (duration * keyOn.Length);
        int codeCount = ApplicationController.instance.syncedData.campaignAudiR8Count;
        while (Time.time <= endTime) {
            for (int i = 0; i < Mathf.Min(codeCount, keyOn.Length); i++) {
                keyOn[i].fillAmount = Mathf.Lerp(0f, 1f, (Time.time - startTime - (i * duration)) / duration);
                keyOn[i].rectTransform.localScale = Vector3.Lerp(Vector3.one * 2f, Vector3.one, (Time.time - startTime - (i * duration)) / duration);
            }
            yield return new WaitForEndOfFrame();
        }

        // Sets the exact final state once the animation ends; keys past the redeemed count stay
        // empty.
        for (int i = 0; i < keyOn.Length; i++) {
            keyOn[i].fillAmount = (codeCount > i) ? 1f : 0f;
            keyOn[i].rectTransform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Copies the displayed link to the clipboard and closes the panel.
    /// </summary>
    public void buttonCopyClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        GarnodorTools.General.setClipboard(linkText.text);
        hide();
    }
    public void buttonCloseClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        hide();
    }
    public void buttonFacebookClicked() {
        GarnodorTools.Analytics.LogEvent("INVITE", "Clicked", "Facebook");
        GarnodorTools.Sharing.FacebookInvite("https://fb.me/YOUR_APP_LINK_ID", "http://game.example/static/img/fbpreview.jpg");
    }
    public void buttonEmailClicked() {
        GarnodorTools.Analytics.LogEvent("INVITE", "Clicked", "Email for Audi");
        BatchEmailSender.sendEmailBatch(this);
    }
    public void buttonTwitterClicked() {
        GarnodorTools.Analytics.LogEvent("INVITE", "Clicked", "Twitter");
        GarnodorTools.Sharing.TwitterShare(I2.Loc.ScriptLocalization.invitetext, ApplicationController.instance.syncedData.campaignAudiR8Link);
    }
    public void buttonWhatsappClicked() {
        GarnodorTools.Analytics.LogEvent("INVITE", "Clicked", "Whatsapp");
        GarnodorTools.Sharing.WhatsappShare(I2.Loc.ScriptLocalization.invitetext + " " + ApplicationController.instance.syncedData.campaignAudiR8Link);
    }
    public void buttonOtherClicked() {
        GarnodorTools.Analytics.LogEvent("INVITE", "Clicked", "Other");
        GarnodorTools.Sharing.Others(I2.Loc.ScriptLocalization.invitetext + " " + ApplicationController.instance.syncedData.campaignAudiR8Link);
    }
    public void buttonGooglePlusClicked() {
        GarnodorTools.Analytics.LogEvent("INVITE", "Clicked", "GooglePlus");
        GarnodorTools.Sharing.GooglePlusShare(I2.Loc.ScriptLocalization.invitetext, ApplicationController.instance.syncedData.campaignAudiR8Link);
    }
    public void hide() {
        container.SetActive(false);
    }
}
