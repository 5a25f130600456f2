/*
 * Gives code typed access to localized UI text: each static property passes a fixed term key to I2
 * Localization's LocalizationManager.GetTranslation on every read, so nothing is cached and the
 * text returned depends on the localization state at the moment of access.
 */
using System;
using I2.Loc;
using Object = UnityEngine.Object;

namespace DordaTra.LCC.Localization
{
	public static class ScriptLocalization
	{
		public static string ERROR_FILE_PATH_EMPTY{ get{ return LocalizationManager.GetTranslation ("ERROR_FILE_PATH_EMPTY"); } }
		public static string ERROR_FILE_PATH_NOT_SPLAT{ get{ return LocalizationManager.GetTranslation ("ERROR_FILE_PATH_NOT_SPLAT"); } }
		public static string ERROR_FILE_PATH_UNVALID{ get{ return LocalizationManager.GetTranslation ("ERROR_FILE_PATH_UNVALID"); } }
		public static string COMMON_TIP{ get{ return LocalizationManager.GetTranslation ("COMMON_TIP"); } }
		public static string COMMON_ERROR_TIP{ get{ return LocalizationManager.GetTranslation ("COMMON_ERROR_TIP"); } }
		public static string COMMON_QUIT{ get{ return LocalizationManager.GetTranslation ("COMMON_QUIT"); } }
		/// <summary>
		/// The lookup uses the key "COMMON_UPGRADE_TITLE", which differs from the property name, so
		/// a rename in the localization terms must follow the key string, not the property.
		/// </summary>
		public static string COMMON_UPGRADE_TIP_TITLE{ get{ return LocalizationManager.GetTranslation ("COMMON_UPGRADE_TITLE"); } }
		public static string COMMON_DELETE{ get{ return LocalizationManager.GetTranslation ("COMMON_DELETE"); } }
		public static string COMMON_OK{ get{ return LocalizationManager.GetTranslation ("COMMON_OK"); } }
		public static string COMMON_CANCEL{ get{ return LocalizationManager.GetTranslation ("COMMON_CANCEL"); } }
		public static string COMMON_RESET{ get{ return LocalizationManager.GetTranslation ("COMMON_RESET"); } }
	}
}
