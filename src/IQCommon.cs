using System;
using PX.CS.IQFR;

namespace VELRATO
{
	public static class IQCommon
	{
		/// <summary>
		/// Codes that start with the reserved prefix belong to the shipped presets and cannot be
		/// entered by hand.
		/// </summary>
		public static bool GetEnabledCode(string code)
		{
			return code == null || !code.StartsWith(IQMessages.Prefix, StringComparison.OrdinalIgnoreCase);
		}
	}
}
