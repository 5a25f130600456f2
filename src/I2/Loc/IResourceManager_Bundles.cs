using UnityEngine;

namespace I2.Loc
{
	/// <summary>
	/// Loads an asset of the given type from a bundle path.
	/// </summary>
	public interface IResourceManager_Bundles
	{
		Object  LoadFromBundle( string path, System.Type assetType );
	}
}
