/*
 * Declares an empty internal class with no members or behavior.
 */
namespace landenex.Droid.Assets
{
	class RMK_BINDER_CODED_PLAIN_RESOURCE
	{
	}
}
