// Stand-in for the I2 Localization plug-in: no language source is loaded, so a term translates to
// itself.
namespace I2.Loc
{
	public static class LocalizationManager
	{

		public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, UnityEngine.GameObject localParametersRoot = null, string overrideLanguage = null)
		{
			return Term;
		}
	}
}
