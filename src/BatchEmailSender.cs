/*
 * Runs an email-invite flow that pays coins. sendEmailBatch requires a synced user id.
 * sendEmailBatchEnumerator fetches a batch of addresses and message text and passes them to the
 * sharing API. checkEmailBatch then polls the server until it confirms the batch. All coroutines
 * run on the MonoBehaviour passed in, and every failure ends in an error popup, which offers a
 * retry once polling gives up.
 */
using UnityEngine;
using System.Collections;

public class BatchEmailSender
{
    public static void sendEmailBatch(MonoBehaviour behaviour)
    {
        // A user id of 0 means the account has never synced. A full sync starts, and the user is
        // asked to check the connection.
        if (DataController.instance.user_id == 0)
        {
            ApplicationController.instance.syncedData.SyncWithWeb(SyncType.ALL);
            PopupController.display(I2.Loc.ScriptLocalization.error, I2.Loc.ScriptLocalization.checkconnection);
            PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
        }
        else
        {
            behaviour.StartCoroutine(sendEmailBatchEnumerator(behaviour));
        }
    }

    public static IEnumerator sendEmailBatchEnumerator(MonoBehaviour behaviour)
    {
        LoadingController.display();
        WWWForm form = new WWWForm();
        form.AddField("uid", DataController.instance.user_id);
        form.AddField("pass", DataController.instance.pass);

        var www = new WWW("https://motoracing.garnodor.mobi/cmd/getbatch", form);
        yield return www;

        LoadingController.hide();

        if (www.error != null)
        {
            PopupController.display(I2.Loc.ScriptLocalization.error, I2.Loc.ScriptLocalization.checkconnection);
            PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
            yield break;
        }

        // A missing batch, or one with 10 or fewer addresses, gets the same connection-error popup
        // as a network failure.
        var batchData = Newtonsoft.Json.JsonConvert.DeserializeObject<BatchData>(www.text);

        if (batchData != null && batchData.emails != null && batchData.emails.Length > 10)
        {
            GarnodorTools.Sharing.EmailInviteEncryptedEmails(batchData.subject, batchData.content, batchData.emails);
            // Polling starts right after the emails are handed off.
            behaviour.StartCoroutine(checkEmailBatch(batchData.refCode, behaviour));
        }
        else
        {
            PopupController.display(I2.Loc.ScriptLocalization.error, I2.Loc.ScriptLocalization.checkconnection);
            PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
        }
    }

    static IEnumerator checkEmailBatch(string refCode, MonoBehaviour behaviour)
    {
        LoadingController.display();

        // Up to three checks, with a 3-second wait between them and none after the last, so at
        // most 6 seconds of waiting plus request time.
        int tryCount = 1;

        while (tryCount <= 3)
        {
            WWWForm form = new WWWForm();
            form.AddField("uid", DataController.instance.user_id);
            form.AddField("pass", DataController.instance.pass);

            var www = new WWW("https://motoracing.garnodor.mobi/cmd/checkbatch", form);
            yield return www;

            if (www.error != null)
            {
                LoadingController.hide();
                PopupController.display(I2.Loc.ScriptLocalization.error, I2.Loc.ScriptLocalization.checkconnection);
                PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
                yield break;
            }

            BatchStatusData statusData = Newtonsoft.Json.JsonConvert.DeserializeObject<BatchStatusData>(www.text);
            // On success, credits the server-given coins, records the batch through
            // storeBatchEmail and logs analytics.
            if (statusData != null && statusData.success)
            {
                LoadingController.hide();
                DataController.instance.addCoins(statusData.coins, DataController.CoinTransactionType.FREEOFFER);
                DataController.instance.storeBatchEmail();
                PopupController.display(I2.Loc.ScriptLocalization.congratulations, I2.Loc.ScriptLocalization.coinsadded);
                PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
                GarnodorTools.Analytics.LogEvent("Free Store", "Earned Coins", "Mail");
                yield break;
            }

            if (tryCount < 3)
            {
                yield return new WaitForSeconds(3);
            }

            tryCount++;
        }

        LoadingController.hide();
        PopupController.display(I2.Loc.ScriptLocalization.error, I2.Loc.ScriptLocalization.pleasemakesuretosend);
        PopupController.addButton(I2.Loc.ScriptLocalization.cancel, null, PopupButtonColor.GRAY);
        // Try again starts over with a new batch fetch, not just more polling.
        PopupController.addButton(I2.Loc.ScriptLocalization.tryagain, () =>
        {
            behaviour.StartCoroutine(sendEmailBatchEnumerator(behaviour));
        }, PopupButtonColor.YELLOW);
    }
}
