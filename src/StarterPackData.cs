/*
 * Serializable starter pack terms: duration, coins, tickets, car model, and current and old price
 * text.
 */
using System;
using Newtonsoft.Json;

[Serializable()]
public class StarterPackData {
	
	public int duration;
	public int coins;
	public int tickets;
	public string carModel;	
	
	public string price;	
	public string oldPrice;	
	
}
