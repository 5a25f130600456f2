using UnityEngine;

namespace I2.Loc
{
	/// <summary>
	/// Supplies the value of a named localization parameter, given as a string.
	/// </summary>
	public interface ILocalizationParamsManager
	{
		string GetParameterValue( string Param );
	}
}
