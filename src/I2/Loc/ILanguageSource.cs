using UnityEngine;

namespace I2.Loc
{
	/// <summary>
	/// Anything exposing a LanguageSourceData through a property that can be read and written.
	/// </summary>
	public interface ILanguageSource
	{
		LanguageSourceData SourceData { get; set; }
	}
}
