using System.Reflection;
using A;

using System.Resources;

namespace LanmeTec
{
	/// <summary>
	/// Provides application resources.
	/// </summary>
	public static class ID
	{
		/// <summary>
		/// The resource set is shared by every caller until A swaps it.
		/// </summary>
		private static ResourceManager resources = new ResourceManager(StringTable.Get(65246), Assembly.GetExecutingAssembly());
		/// <summary>
		/// Switches to another resource set.
		/// </summary>
		/// <param name="baseName">Resource base name.</param>
		public static void A(string baseName)
		{
			resources = new ResourceManager(baseName, Assembly.GetExecutingAssembly());
		}
		
		/// <summary>
		/// Returns the localised text for id, or id itself when the lookup throws or finds nothing,
		/// so callers may pass plain text as well as resource ids.
		/// </summary>
		public static string app(string id)
		{
			string text = id;
			try
			{
				text = resources.GetString(id);
			}
			catch
			{
			}

			// If parameter value is not resource id, return passed value.
			if(text == null){
				text = id;
			}

			return text;
		}
	}
}
