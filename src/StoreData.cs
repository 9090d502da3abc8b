/*
 * Holds the serialisable coin and ticket pack definitions, plus the StoreItem record built from
 * store query results. Coin packs are matched on sku and ticket packs on id. When DataController
 * holds a stored price, the lookup overwrites the pack's price string in place, so the list entry
 * carries the latest store price. Both lookups return null for an unknown id.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StoreData
{
    public List<CoinPackData> coinPacks;
    public List<TicketPackData> ticketPacks;

    public CoinPackData getCoinPackWithID(string id)
    {
        CoinPackData returnValue = null;

        if (coinPacks.Exists(i => i.sku == id))
        {
            returnValue = coinPacks.Find(i => i.sku == id);
            if (DataController.instance.getPriceOf(returnValue.sku) != null)
            {
                returnValue.price = DataController.instance.getPriceOf(returnValue.sku);
            }
        }
        return returnValue;
    }

    public TicketPackData getTicketPackWithID(string id)
    {
        TicketPackData returnValue = null;

        if (ticketPacks.Exists(i => i.id == id))
        {
            returnValue = ticketPacks.Find(i => i.id == id);
            if (DataController.instance.getPriceOf(returnValue.id) != null)
            {
                returnValue.price = DataController.instance.getPriceOf(returnValue.id);
            }
        }
        return returnValue;
    }
}

public class StoreItem
{
    public string name, sku, currencyCode;
    /// <summary>
    /// In currency units, converted from micros, e.g. 1.99.
    /// </summary>
    public double price;
}

[System.Serializable]
public class CoinPackData
{
    public string sku;
    public int coins;
    public int discount;
    public string price;
    /// <summary>
    /// When set, a verified purchase of this pack turns ads off.
    /// </summary>
    public bool adFree;
    public bool advantage;
    public bool popular;
}

[System.Serializable]
public class TicketPackData
{
    public string id;
    public int ticket;
    public string price;
    /// <summary>
    /// When set, a verified purchase of this pack turns ads off.
    /// </summary>
    public bool adFree;
}
