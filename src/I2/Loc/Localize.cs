/*
 * Three localization enums: translation flags, spreadsheet update modes and term asset kinds.
 */
namespace I2.Loc
{
	public enum TranslationFlag
	{
		AutoTranslated_Normal = 1,
		AutoTranslated_Touch = 2,
		/// <summary>
		/// 255 sets every low bit, covering Normal (1) and Touch (2).
		/// </summary>
		AutoTranslated_All = 255
	}
	public enum eSpreadsheetUpdateMode
	{
		None = 0,
		Replace = 1,
		Merge = 2,
		AddNewTerms = 3
	}
	public enum eTermType
	{
		Text = 0,
		Font = 1,
		Texture = 2,
		AudioClip = 3,
		GameObject = 4,
		Sprite = 5,
		Object = 6
	}
}
