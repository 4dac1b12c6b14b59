/// <summary>
/// Plain data holder with public fields and no behaviour, holding an id, start and end times, a
/// product id, a title, an image URL, and string lists of ranks, uids, clan ids and countries.
/// </summary>
public class ShopOffer
{
	public string offer_id;
	public System.DateTime start_date;
	public System.DateTime end_date;
	public string product_id;
	public string hero;
	public string title;
	public string image_url;
	public System.Collections.Generic.List<string> ranks;
	public System.Collections.Generic.List<string> uids;
	public System.Collections.Generic.List<string> clan_id;
	public System.Collections.Generic.List<string> countries;
	public string payer;
}
