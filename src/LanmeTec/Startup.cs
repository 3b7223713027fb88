using System.Runtime.CompilerServices;
using A;

namespace LanmeTec
{
	/// <summary>
	/// Start-up checks that run before anything else.
	/// </summary>
	internal static class Startup
	{
		/// <summary>
		/// Loads the string table, so a missing table stops the service at once, ahead of the
		/// crash handler, which needs the table as well.
		/// </summary>
		internal static void LoadStringTable()
		{
			RuntimeHelpers.RunClassConstructor(typeof(StringTable).TypeHandle);
		}
	}
}
