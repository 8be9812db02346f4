/*
 * Cost tiers for properties, cheapest first, then None.
 */
namespace EvleTra.ActiveDirectoryJanitor
{
	internal enum PropertyCost
	{
		AD_Cheap,
		DC_Medium,
		Net_Expensive,
		Client_VeryExpensive,
		None
	}
}
