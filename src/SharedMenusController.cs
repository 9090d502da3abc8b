/*
 * Drives the menu bar shared by the screens: the coin counter, the sign-in button or the user's
 * name and picture, the store icons and the background panels. While enabled it listens for coin
 * and profile events; coin changes start an animation that counts from the last shown value to the
 * new one while the label's color pulses. Other controllers call display and hide, and the store
 * calls storeOpened and storeClosed to switch icons and the center background.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SharedMenusController : MonoBehaviour {
    public Text coinsLabel;
    public GameObject signinButtonGO;
    public GameObject userInfoGO;
    public Text usernameLabel;
    public RawImage userPicture;
    public GameObject topMenu;
    public GameObject centerBG;
    public GameObject miniGameBG;
    public GameObject signInContainer;
    public GameObject storeOpenIcon;
    public GameObject storeCloseIcon;
    public GameObject containerGO;

    public ParticleSystem coinParticles;

    /// <summary>
    /// Static and reset to 1 at the end of each animation, so any other value assigned to it lasts
    /// for one run only.
    /// </summary>
    public static float coinChangeAnimationDuration = 1f;

    private static SharedMenusController _instance;

    /// <summary>
    /// Last coin count shown in the label; each animation counts from it and updates it at the end.
    /// </summary>
    private int oldCoins = -1;

    public static SharedMenusController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<SharedMenusController>();
            }
            return _instance;
        }
    }

    public void display() {
        containerGO.SetActive(true);
    }

    public void hide() {
        containerGO.SetActive(false);
    }

    void Start() {
        oldCoins = DataController.instance.coins;
        // The first value is set without animation; "N0" adds group separators, so 12500 shows as
        // "12,500" under an English culture.
        coinsLabel.text = oldCoins.ToString("N0");
    }

    void OnEnable() {
        DataController.coinsChanged += updateCoins;
        
        ApplicationController.profileChanged += updateProfile;
        ApplicationController.profileImageChanged += updateProfileImage;
        // Called right away because profile events that fired while disabled were not received.
        updateProfile();
    }

    void OnDisable() {
        DataController.coinsChanged -= updateCoins;

        ApplicationController.profileChanged -= updateProfile;
        ApplicationController.profileImageChanged -= updateProfileImage;
    }

    public void buttonSigninClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        GarnodorTools.PGS.SignIn();
    }

    public void buttonStoreClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        StoreController.instance.display();
    }

    public void storeOpened() {
        displayCenterBG();
        storeOpenIcon.SetActive(false);
        storeCloseIcon.SetActive(true);
        // Opening the store also shows the sign-in container; storeClosed does not hide it again.
        signInActive = true;
    }

    public void storeClosed() {
        hideCenterBG();
        storeOpenIcon.SetActive(true);
        storeCloseIcon.SetActive(false);
    }

    public static void playCoinParticles() {
        instance.coinParticles.Play();
    }

    public void displayCenterBG() {
        centerBG.SetActive(true);
    }

    public void hideCenterBG() {
        centerBG.SetActive(false);
    }

    public void displayMiniGameBG() {
        miniGameBG.SetActive(true);
    }

    public void hideMiniGameBG() {
        miniGameBG.SetActive(false);
    }

    private void updateProfile() {
        if (ApplicationController.isLoggedIn) {
            userInfoGO.SetActive(true);
            signinButtonGO.SetActive(false);
            usernameLabel.text = DataController.instance.username;

            updateProfileImage();
        } else {
            userInfoGO.SetActive(false);
            signinButtonGO.SetActive(true);
        }
    }

    private void updateProfileImage() {
        // A null texture keeps the picture that is already shown.
        if (ApplicationController.playerImageTexture != null) {
            userPicture.texture = ApplicationController.playerImageTexture;
        }
    }

    private void updateCoins() {
        // Each coin event starts a separate animation coroutine.
        StartCoroutine(updateCoinsAnimation());
    }

    private IEnumerator updateCoinsAnimation() {
        float startTime = Time.time;

        int newCoins = DataController.instance.coins;

        Color oldColor = coinsLabel.color = new Color(1f, 0.77f, 0f);

        Color newColor;

        // Red when coins went down, green when they rose or stayed equal.
        if (oldCoins > newCoins)
            newColor = new Color(0.76f, 0.03f, 0f);
        else
            newColor = new Color(0.21f, 0.7f, 0.15f);

        while (Time.time < startTime + coinChangeAnimationDuration) {
            var progress = (Time.time - startTime) / coinChangeAnimationDuration;
            // The color cycles once per second: toward the target color during the first half and
            // back during the second.
            var elapsed = (Time.time - startTime) % 1;

            if (elapsed < 0.5f)
                coinsLabel.color = Color.Lerp(oldColor, newColor, elapsed * 2);
            else
                coinsLabel.color = Color.Lerp(newColor, oldColor, (elapsed - 0.5f) * 2);

            // The number follows progress, so going from 100 to 200 over 1 second shows 125 after
            // 0.25 seconds.
            coinsLabel.text = Mathf.Lerp(oldCoins, newCoins, progress).ToString("N0");

            yield return new WaitForEndOfFrame();
        }

        // The loop can end before progress reaches 1, so the final count and base color are set
        // here.
        coinsLabel.text = newCoins.ToString("N0");
        coinsLabel.color = oldColor;

        oldCoins = newCoins;

        coinChangeAnimationDuration = 1f;
    }
    /// <summary>
    /// Write-only: it only shows or hides the sign-in container.
    /// </summary>
    public bool signInActive {
        set { signInContainer.SetActive(value); }
    }

}
