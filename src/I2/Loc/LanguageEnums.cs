namespace I2.Loc
{
	/// <summary>
	/// Flag enums for language data; TranslationFlag is byte-sized, and eLanguageDataFlags values
	/// are powers of two.
	/// </summary>
	public enum TranslationFlag : byte
	{
		Normal = 1,
		AutoTranslated = 2,
	}

	/// <summary>
	/// Values 1, 2 and 4 each use a separate bit, so they can be combined with bitwise OR.
	/// </summary>
	public enum eLanguageDataFlags
	{
		DISABLED = 1,
		KEEP_LOADED = 2,
		NOT_LOADED = 4,
	}

	public enum ePluralType
	{
		Zero,
		One,
		Two,
		Few,
		Many,
		Plural,
	}

	public enum eSpreadsheetUpdateMode
	{
		None,
		Replace,
		Merge,
		AddNewTerms,
	}
}
