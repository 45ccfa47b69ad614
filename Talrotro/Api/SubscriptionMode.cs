namespace Talrotro.Api
{
	// Summary:
	//     Specifies the mode of the Subscription to be created.
	public enum SubscriptionMode 
	{
		// Summary:
		//     The Api will subscribe for the individual field.
		ByField,
		
		// Summary:
		//     The Api will subscribe for the entire Security (all Fields).
		BySecurity,
		
		// Summary:
		//     The Api will subscribe for all the Fields and Security in this request in one request.
		ByRequest,
		
		// Summary:
		//     The API will subscribe for the Field while using the same Field if you chose ReplyType.SmartTickReply.
		ByDelta

	}
}
