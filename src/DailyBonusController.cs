/*
 * Runs a daily reward streak whose saved state lives in DataController: the last claimed day
 * number and the date the next claim falls due. calculateBonus compares today's date from
 * UnbiasedTime with that due date to decide whether a claim is allowed and which streak day comes
 * next. Once a due date has passed, it restarts the streak at day 1. updateDays draws four cards
 * around that day, and a claim saves the new state, pays coins and tickets, redraws and hides.
 * While the container is shown, Update redraws once a second so the countdowns move.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using I2.Loc;
using System;


public class DailyBonusController : MonoBehaviour
{
    public GameObject container;
    public List<DailyBonus> dailyBonuses;

    /// <summary>
    /// Time.time of the last periodic redraw; it starts at 0.
    /// </summary>
    private float lastUpdate;
    /// <summary>
    /// Streak day the next claim grants, as last set by calculateBonus.
    /// </summary>
    private int nextBonusDayNumber;
    private bool canClaim;


    // singleton
    private static DailyBonusController _instance;
    public static DailyBonusController instance
    {
        get
        {
            // Found once by scene search and cached; it stays null if no DailyBonusController
            // exists. Unity's null check also triggers a fresh search after the cached one is
            // destroyed.
            if (_instance == null)
            {
                _instance = FindObjectOfType<DailyBonusController>();
            }
            return _instance;
        }
    }

	public static bool isOpen 
	{
		get
		{
			// Openness is just whether the container is active, so it turns true only after
			// displayDelayed runs at the end of a frame.
			return instance.container.activeSelf;
		}
	}

    void Start() {
        // initial update to draw correct values even if we are not yet activated
        updateDays();
    }

    void Update() {
        if (isOpen)
        {
            // Throttles redraws to one per second of game time, so countdown labels tick without a
            // rebuild every frame.
            if (lastUpdate < Time.time - 1f)
            {
                lastUpdate = Time.time;
                updateDays();
            }
        }
    }

    public static bool canClaimBonus
    {
        get
        {
            // Recalculating first also writes the reset streak state to DataController when a due
            // date has passed, so even this query can change saved data.
            instance.calculateBonus();
            return instance.canClaim;
        }
    }

    public void buttonClaimNowClicked() {
        // Recomputed instead of reusing an earlier result, since the date may have changed while
        // the popup was open.
        calculateBonus();
        if (canClaim)
        {
            // Streak state is saved before rewards are paid and before the redraw, so updateDays
            // sees this day as claimed.
            DataController.instance.lastClaimedDailyBonusDayNumber = nextBonusDayNumber;
            // The next claim falls due at midnight starting tomorrow: a claim at 15:00 sets the
            // following day's 00:00, and calculateBonus allows a claim only on that exact date.
            DataController.instance.nextBonusDate = UnbiasedTime.Instance.Now().Date.AddDays(1);

            DailyBonus bonus = bonusForDay(nextBonusDayNumber);

            // give coins
            DataController.instance.addCoins(bonus.coins,DataController.CoinTransactionType.DAILYBONUS);

            // give tickets
            DataController.instance.tickets += bonus.tickets;

            updateDays();

            hide();

            // coin sound
            if (bonus.coins > 0) {
                MenuSoundController.instance.playFromPool(AudioType.COIN_COUNTING);
                SharedMenusController.playCoinParticles();
            }

            // ticket sound
            if (bonus.tickets > 0) {
                MenuController.playTicketParticles(bonus.tickets);
            }


        }
    }

    void calculateBonus()
    {
        // if ordinary claim
        if (UnbiasedTime.Instance.Now().Date == DataController.instance.nextBonusDate.Date)
        {
            nextBonusDayNumber = DataController.instance.lastClaimedDailyBonusDayNumber + 1;
            canClaim = true;
        }
        // before schedule and time based cheat
        else if (UnbiasedTime.Instance.Now().Date < DataController.instance.nextBonusDate.Date)
        {
            // Today is before the due date, as after claiming today or when the clock reads
            // earlier than the saved date. The next day is still computed so the cards can show
            // it.
            canClaim = false;
            nextBonusDayNumber = DataController.instance.lastClaimedDailyBonusDayNumber + 1;
        }
        // after schedule
        else if (UnbiasedTime.Instance.Now().Date > DataController.instance.nextBonusDate.Date)
        {
            // reset sequence
            nextBonusDayNumber = 1;
            // Making today the due date and the last claimed day 0 leaves the same state as a
            // normal day-1 claim. With last claimed 3 and yesterday due, today offers day 1.
            DataController.instance.nextBonusDate = UnbiasedTime.Instance.Now().Date;
            DataController.instance.lastClaimedDailyBonusDayNumber = 0;
            canClaim = true;
        }
    }

    void updateDays() {
        calculateBonus();

        // clamp first day to 1
        int mindays = Mathf.Max(nextBonusDayNumber - 1, 1);
        int index = 0;
        // Four cards are filled, so dailyBonuses needs at least four entries.
        for (int daynumber = mindays; daynumber < mindays + 4; daynumber++)
        {
            DailyBonus dailyBonus = dailyBonuses[index];
            DailyBonus bonus = bonusForDay(daynumber);

            dailyBonus.dayLabel.text = string.Format(ScriptLocalization.day, daynumber);

            string giftString = string.Empty;

            // tickets
            if (bonus.tickets > 0)
            {
                giftString += string.Format(ScriptLocalization.bonus_ticket, bonus.tickets);

                // More than one ticket uses the multiple icon. A single ticket beside coins uses
                // the small one, and a lone ticket, as on day 1, uses the big one.
                if (bonus.tickets > 1)
                {
                    dailyBonus.giftTicketMultiple.SetActive(true);
                    dailyBonus.giftTicketSmall.SetActive(false);
                    dailyBonus.giftTicketBig.SetActive(false);
                }
                else if (bonus.coins > 0)
                {
                    dailyBonus.giftTicketMultiple.SetActive(false);
                    dailyBonus.giftTicketSmall.SetActive(true);
                    dailyBonus.giftTicketBig.SetActive(false);
                }
                else
                {
                    dailyBonus.giftTicketMultiple.SetActive(false);
                    dailyBonus.giftTicketSmall.SetActive(false);
                    dailyBonus.giftTicketBig.SetActive(true);
                }
            }
            else
            {
                dailyBonus.giftTicketMultiple.SetActive(false);
                dailyBonus.giftTicketSmall.SetActive(false);
                dailyBonus.giftTicketBig.SetActive(false);
            }




            // coins
            if (bonus.coins > 0)
            {
                // Only amounts above 2000 get the big coin icon: day 2's 2000 shows small, and day
                // 3 onward shows big.
                if (bonus.coins > 2000) {
                    dailyBonus.giftCoinBig.SetActive(true);
                    dailyBonus.giftCoinSmall.SetActive(false);
                } else {
                    dailyBonus.giftCoinSmall.SetActive(true);
                    dailyBonus.giftCoinBig.SetActive(false);
                }


                // The localized text is placed inside a colour tag, with its {0} filled by the
                // coin count. N0 adds group separators, so 7000 prints as 7,000 in cultures that
                // use commas.
                giftString += string.Format("\n<color=\"#ffd800\">" + ScriptLocalization.bonus_coin + "</color>", bonus.coins.ToString("N0"));
            }
            else {
                dailyBonus.giftCoinSmall.SetActive(false);
                dailyBonus.giftCoinBig.SetActive(false);
            }
            
            // write gift description string

            dailyBonus.giftLabel.text = giftString;


            // set buttons/timer state
            if (daynumber == nextBonusDayNumber && canClaim)
            {
                dailyBonus.claimButtonGO.SetActive(true);
                dailyBonus.claimedGO.SetActive(false);
                dailyBonus.waitGO.SetActive(false);
            }
            else if (daynumber < nextBonusDayNumber)
            {
                dailyBonus.claimButtonGO.SetActive(false);
                dailyBonus.claimedGO.SetActive(true);
                dailyBonus.waitGO.SetActive(false);
            }
            else
            {
                // Each later day unlocks one day after the one before: with day 5 due tomorrow,
                // day 6 counts down to the day after that.
                DateTime expirationDate = DataController.instance.nextBonusDate.Date.AddDays(daynumber - nextBonusDayNumber);
                TimeSpan expirationInterval = expirationDate - UnbiasedTime.Instance.Now();

                dailyBonus.claimButtonGO.SetActive(false);
                dailyBonus.claimedGO.SetActive(false);
                dailyBonus.waitGO.SetActive(true);
                // Days are folded into hours so waits over a day still read right: 1 day and 3
                // hours shows 27:00:00.
                dailyBonus.waitTimeLeftLabel.text = string.Format("{0:00}:{1:00}:{2:00}", expirationInterval.Hours + expirationInterval.Days * 24, expirationInterval.Minutes, expirationInterval.Seconds);
            }

            index++;
        }

    }

    private DailyBonus bonusForDay(int daynumber) {
        // Only coins and tickets are set; the UI fields stay null because this object only carries
        // the reward.
        DailyBonus bonus = new DailyBonus();

        if (daynumber == 1) {
            bonus.coins = 0;
            bonus.tickets = 1;
        }
        else if (daynumber == 2)
        {
            bonus.coins = 2000;
            bonus.tickets = 1;
        }
		else if (daynumber == 3) {
			bonus.coins = 5000;
			bonus.tickets = 1;
		} 
		else {
			bonus.coins = 7000;
			bonus.tickets = 2;
		}

        return bonus;
    }

    public IEnumerator displayDelayed() {
        // The container turns on only after the current frame has finished.
        yield return new WaitForEndOfFrame();
        container.SetActive(true);       
    }

    public static void display() {
        // Static entry point; it needs a controller in the scene to run the coroutine on.
        instance.StartCoroutine(instance.displayDelayed());
    }

    public void buttonCloseClicked() {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        hide();       
    }

    public void hide()
    {  
        container.SetActive(false);
        // Closing and claiming both end here, so MenuController.executeNextStartupAction runs
        // whichever way the popup is dismissed.
        MenuController.executeNextStartupAction();   
    }
}



/// <summary>
/// Holds one card's UI references set in the Inspector; coins and tickets also serve as plain data
/// when bonusForDay builds a reward.
/// </summary>
[System.Serializable]
public class DailyBonus
{
    public Text dayLabel;
    public int coins;
    public int tickets;
    public Text giftLabel;
    public GameObject giftTicketSmall;
    public GameObject giftTicketBig;
    public GameObject giftTicketMultiple;
    public GameObject giftCoinSmall;
    public GameObject giftCoinBig;
    public GameObject claimButtonGO;
    public GameObject waitGO;
    public GameObject claimedGO;
    public Text waitTimeLeftLabel;
}
