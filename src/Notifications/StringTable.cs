/*
 * Maps numeric ids to fixed notice text, plain or wrapped in a paragraph tag; unknown ids return
 * null.
 */
namespace Notifications
{
	class StringTable
	{
		internal static string GetString(int id)
		{
			switch (id)
			{
				case 7650:
					return "This program uses the NetWork HTTP helpers.";
				case 7816:
					return "<p>This program uses the NetWork HTTP helpers.</p>";
				default:
					return null;
			}
		}
	}
}
