using System.IO;
using System.Collections.Generic;

namespace mpeg
{
	/**
	 * The spatial audio box (SA3D).
	 */
	public class Sa3d
	{
		public static Box GetInstanceFromLoad(FileStream fs, long position, long end)
		{
			throw new System.NotImplementedException("issue 8");
		}

		public static Box GetInstance(int numChannels, Dictionary<string, object> audioMetadata)
		{
			throw new System.NotImplementedException("issue 8");
		}
	}
}
