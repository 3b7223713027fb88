using System.Runtime.CompilerServices;
using A;

namespace LanmeTec
{
	/// <summary>
	/// Start-up checks that run before anything else.
	/// </summary>
	internal static class EE
	{
		/// <summary>
		/// Loads the string table, so a missing table stops the service at once, ahead of the
		/// crash handler, which needs the table as well.
		/// </summary>
		internal static void amk()
		{
			RuntimeHelpers.RunClassConstructor(typeof(StringTable).TypeHandle);
		}
	}
}
