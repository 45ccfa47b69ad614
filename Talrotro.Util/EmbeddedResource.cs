using System.IO;
using System.Reflection;

namespace Talrotro.Util
{
	/// <summary>
	/// Opens a resource embedded in an assembly.
	/// </summary>
	public static class EmbeddedResource
	{
		public static Stream Open(Assembly assembly, string resourceName)
		{
			Stream stream = assembly.GetManifestResourceStream(resourceName);
			if (stream == null)
				throw new FileNotFoundException("No resource " + resourceName + " in " + assembly.GetName().Name, resourceName);
			return stream;
		}
	}
}
