/*
 * Shows a string-table message at most once, falling back to writing another string into the
 * current web response when a message box fails; later failures are silently ignored.
 */
using System.Web;
using System.Windows.Forms;


namespace Notifications
{
	class MessageNotifier
	{
		static bool shown;
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] internal static void ShowMessageOnce()
		{
			if (!shown)
			{
				// Set before displaying, so a failed display is never retried.
				shown = true;
				try
				{
					MessageBox.Show(StringTable.GetString(7650));
				}
				catch
				{
					try
					{
						if (HttpContext.Current != null && HttpContext.Current.Response != null)
						{
							HttpContext.Current.Response.Write(StringTable.GetString(7816));
						}
					}
					catch
					{
					}
				}
			}
		}
	}
}
