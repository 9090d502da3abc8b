/*
 * Shows a timed promotion popup for the first synced promotion not yet marked as promoted. A
 * caller first reads hasPromotion or calls pickPromotion, which sets the static currentPromotion
 * and timeLeft, and then calls display, whose coroutine downloads the image and opens the panel.
 * While the component is enabled, Update counts timeLeft down about once per second and hide runs
 * when it falls below 1, marking the promotion and handing control on through
 * MenuController.executeNextStartupAction. The buy button either opens an external market link or
 * runs an in-app purchase that grants the promotion's rewards.
 */
using System;
using GarnodorTools;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class PromotionController : MonoBehaviour {
    public GameObject container;
    public Animator promotionAnimation;
    /// <summary>
    /// Static so that the static pickPromotion and the instance methods share one selection; it
    /// stays null until a promotion is picked.
    /// </summary>
    public static Promotion currentPromotion;
    public static float timeLeft;

    public RawImage image;
    public Text oldPriceLabel;
    public Text priceLabel;
    public Text timeLeftLabel;
    public GameObject bottomGO;

    /// <summary>
    /// Starting at -5 lets the first updateTimer call pass its check at once, since Time.time - 1
    /// is never below -1.
    /// </summary>
    public static float lastTimerUpdate = -5;

    public static bool isTimerActive;

    private static PromotionController _instance;

    public static PromotionController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<PromotionController>();
            }
            return _instance;
        }
    }

    public static bool isOpen {
        get { return instance.container.activeSelf; }
    }

    private void updateValues() {
        // The bottom area is shown only when there is no market URL, which is the case where the
        // buy button starts an in-app purchase.
        if (currentPromotion.marketURL == null || currentPromotion.marketURL.Equals(string.Empty)) {
            bottomGO.SetActive(true);
        } else {
            bottomGO.SetActive(false);
        }

        priceLabel.text = currentPromotion.getPrice;
        oldPriceLabel.text = currentPromotion.getOldPrice;

        updateTimer();
    }

    public void hide() {
        promotionAnimation.Play("DEFAULT");
        promotionAnimation.enabled = false;
        container.SetActive(false);
        // Marking it promoted makes pickPromotion skip it from now on, so the next pick moves to
        // the following entry.
        currentPromotion.isPromoted = true;
        // Disabling the component stops Update, so the timer no longer ticks while the panel is
        // closed.
        instance.enabled = false;
        MenuController.executeNextStartupAction();
    }


    void Update() {
        updateTimer();
    }

    void updateTimer() {
        // Runs at most once per second: with the last tick at 10.0, nothing happens until
        // Time.time exceeds 11.0. A timeLeft of 65 becomes 64 and shows "01:04".
        if (currentPromotion != null && lastTimerUpdate < Time.time - 1) {
            lastTimerUpdate = Time.time;
            timeLeft--;

            TimeSpan t = TimeSpan.FromSeconds(timeLeft);

            timeLeftLabel.text = string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);

            if (timeLeft < 1) {
                hide();
            }
        }
    }

    public System.Collections.IEnumerator displayDelayed() {
        yield return new WaitForEndOfFrame();

        WWW www = new WWW(currentPromotion.imageURL);

        // On a download error the promotion is not marked promoted, so a later pick can return it
        // again.
        yield return www;

        if (www.error == null) {
            image.texture = www.textureNonReadable;

            updateValues();

            container.SetActive(true);
            promotionAnimation.Play("promotionScaleUp");
            instance.enabled = true;
        } else {
            MenuController.executeNextStartupAction();
        }
    }

    /// <summary>
    /// Returns the first entry whose isPromoted is false and resets timeLeft to its duration; when
    /// none is found it returns false and leaves currentPromotion as it was.
    /// </summary>
    public static bool pickPromotion() {
        foreach (Promotion promo in ApplicationController.instance.syncedData.promotions) {
            if (!promo.isPromoted) {
                currentPromotion = promo;
                timeLeft = currentPromotion.duration;
                return true;
            }
        }

        return false;
    }

    public static bool hasPromotion {
        // Reading this property is not free of effects: it selects a promotion and restarts its
        // timer.
        get { return pickPromotion(); }
    }

    public static void display() {
        // displayDelayed reads currentPromotion.imageURL, so a promotion has to be picked before
        // this is called.
        instance.StartCoroutine(instance.displayDelayed());
    }

    public void buttonBuyClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

        if (currentPromotion.marketURL != null && !currentPromotion.marketURL.Equals(string.Empty)) {
            Analytics.LogEvent("Promotion", "Clicked", currentPromotion.id);
            hide();
            Application.OpenURL(currentPromotion.marketURL);
        } else {
            LoadingController.display();
            // The callback closes the loading screen on both outcomes; on failure the popup stays
            // open so the player can try again.
            IAB.purchaseProduct(currentPromotion.SKU, "consume", (success, message) => {
                LoadingController.hide();

                if (success) {
                    DataController.instance.addCoins(currentPromotion.coins, DataController.CoinTransactionType.PROMOTION);
                    DataController.instance.tickets += currentPromotion.tickets;

                    // An empty carModel means the promotion does not include a car.
                    if (!currentPromotion.carModel.Equals(string.Empty)) {
                        DataController.instance.setCarPurchased(currentPromotion.carModel, true);
                        MenuController.instance.displaySelectedCarModelInGarage(currentPromotion.carModel);
                    }

                    if (currentPromotion.noAD) {
                        DataController.instance.adFree = true;
                    }
                    
                    hide();
                } else {
                    PopupController.display(ScriptLocalization.error, message);
                    PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.GRAY);
                }
            });
            
            // Logged as soon as the purchase has started, before its result is known.
            Analytics.LogEvent("Promotion", "Clicked", currentPromotion.id);
        }

    }

}
