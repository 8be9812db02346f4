/*
 * Identifiers for user-facing message and caption texts.
 */
namespace EvleTra.ActiveDirectoryJanitor
{
	internal enum UserMessages
	{
		ObjectsAddedFromOu,
		ObjectsAddedFromOuCaption,
		ObjectName,
		ObjectsName,
		ObjectNameCapitalized,
		ObjectsNamecapitalized,
		PickCaption
	}
}
