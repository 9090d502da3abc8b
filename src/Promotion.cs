/*
 * Serializable promotion whose price getters prefer a store price looked up by SKU through
 * DataController and fall back to the serialized price text. The promoted flag is kept by id in
 * DataController, not in this object.
 */
using System;
using Newtonsoft.Json;

[Serializable()]
public class Promotion {

	public string id;
	public string imageURL;
	public int coins;
	public int tickets;
	public int duration;
	public string carModel;
	public bool noAD;
	public string SKU;
	public string oldSKU;
	public string price;
	public string oldPrice;
	public string marketURL;
	
	[JsonIgnore]
	public string getPrice{ 
		get{ 
			// A null result means no store price is known for the SKU, so the stored price is
			// returned.
			if(DataController.instance.getPriceOf(SKU)!=null) return DataController.instance.getPriceOf(SKU);
			return price;
		}
	}
	
	[JsonIgnore]
	public string getOldPrice{ 
		get{ 
			if(DataController.instance.getPriceOf(oldSKU)!=null) return DataController.instance.getPriceOf(oldSKU);
			return oldPrice;
		}
	}
	
	[JsonIgnore]
	public bool isPromoted {
		get {
			return DataController.instance.isPromotionPromoted(id);
		}
		set	{
			DataController.instance.setPromotionPromoted(id,value);
		}
	}
}
