/*
 * Matches a Windows user's locale against one stored locale ID. For a non-SYSTEM user, GetLocale
 * loads that user's profile, reads the hex Locale value under Control Panel\International in the
 * profile's HKCU and builds a CultureInfo from it. For SYSTEM or a null user, it uses the current
 * thread's culture instead. IsSatisfied then compares that culture's LCID with Code. Code and Name
 * round-trip through the LanguageCode and LanguageName XML attributes.
 */
using System;
using System.Xml;
using System.Threading;
using System.Globalization;
using System.Security.Principal;
using Microsoft.Win32;
using DalnoVik.UserProfiles;

namespace DalnoVik.GroupPolicy.Targets
{
	/// <summary>
	/// Holds one language targeting criterion item. That is one language.
	/// </summary>
	public class LanguageTargetCriterionItem : TargetCriterionItemBase
	{
		/// <summary>
		/// Holds the code (locale ID) for the language.
		/// </summary>
		public int Code;

		/// <summary>
		/// Holds the name of the language.
		/// </summary>
		public string Name;

		public LanguageTargetCriterionItem()
		{
		}

		public LanguageTargetCriterionItem(int code, string name)
		{
			Code = code;
			Name = name;
		}

        public override bool IsSatisfied(WindowsIdentity user)
		{
			Diagnostics.Tracer.LogEntrance();
			bool retVal = false;
			// The locale is read before ImpersonateUser runs, so the profile is loaded under the
			// caller's own identity.
			CultureInfo userLocale = GetLocale(user);
			WindowsImpersonationContext impersonationCtx = ImpersonateUser(user);
			try
			{
				int lcid = userLocale.LCID;

				if (Diagnostics.Tracer.Enabled)
					Diagnostics.Tracer.Log("Current culture is called '{0}' and have the locale ID {1}, the culture in the Target item is named '{2}' and have the locale ID {3}.",
						userLocale.DisplayName, lcid, Name, Code);

				// Exact integer match: a Code of 1033 matches only an LCID of 1033, not 2057, even
				// though both are English cultures.
				if (Code == lcid)
				{
					if (Diagnostics.Tracer.Enabled)
						Diagnostics.Tracer.Log("Culture matches.");
					retVal = true;
				}
				else
				{
					if (Diagnostics.Tracer.Enabled)
						Diagnostics.Tracer.Log("Culture does NOT match.");
					retVal = false;
				}
			}
			finally
			{
				// Runs on every exit from the try block, including when reading the LCID throws.
				RevokeImpersonification(impersonationCtx);
			}
			Diagnostics.Tracer.LogExit();
			return retVal;
		}

		public override void LoadFromXml(XmlElement xmlTargetCriterionItem)
		{
			Name = xmlTargetCriterionItem.GetAttribute("LanguageName");
			// The code is stored as decimal text, unlike the hex registry value. A missing
			// attribute yields an empty string, and Int32.Parse throws FormatException on it.
			Code = Int32.Parse( xmlTargetCriterionItem.GetAttribute("LanguageCode") );
		}

		public override void SaveToXml(XmlDocument xmlDocument, XmlElement xmlTargetCriterionItem)
		{
			xmlTargetCriterionItem.SetAttribute("LanguageName", Name);
			xmlTargetCriterionItem.SetAttribute("LanguageCode", Code.ToString());
		}

		public override string ToString()
		{
			return Name;
		}

		private CultureInfo GetLocale(WindowsIdentity user)
		{
			Diagnostics.Tracer.LogEntrance();
			CultureInfo retVal = null;

			// A null identity falls through to the thread culture, the same as SYSTEM.
			if (user != null && !user.IsSystem)
			{
				if (Diagnostics.Tracer.Enabled)
					Diagnostics.Tracer.Log("This is a user named '{0}' and not SYSTEM, the user profile will be loaded to access HKCU.", user.Name);

				RegistryKey hkcuKey = null;
				Profile up = null;
				try
				{
					up = new Profile(user);
					up.Load();
					hkcuKey = up.HkeyCurrentUserKey;
					if (Diagnostics.Tracer.Enabled)
						Diagnostics.Tracer.Log("The user profile is loaded.");

					string localeIdHex;
					// If the key or the Locale value is absent, this dereference throws, and the
					// finally block still unloads the profile.
					using (RegistryKey intlKey = hkcuKey.OpenSubKey(@"Control Panel\International"))
						localeIdHex = intlKey.GetValue("Locale").ToString();

					if (Diagnostics.Tracer.Enabled)
						Diagnostics.Tracer.Log("The ID of the users locale is '{0}'.", localeIdHex);

					// The registry holds the locale as hex text; for example "00000409" parses to
					// 1033.
					int localeId = Int32.Parse(localeIdHex, NumberStyles.HexNumber);

					if (Diagnostics.Tracer.Enabled)
						Diagnostics.Tracer.Log("The numeric value of users locale is '{0}'", localeId.ToString());

					retVal = new CultureInfo(localeId);
				}
				finally
				{
					// Once a Profile exists, it is unloaded on every path, including when Load,
					// the registry read or the parse throws.
					if (up != null)
						up.Unload();
				}
			}
			else
			{
				if (Diagnostics.Tracer.Enabled)
					Diagnostics.Tracer.Log("The SYSTEM locale will be returned.");
				retVal = Thread.CurrentThread.CurrentCulture;
			}
			if (Diagnostics.Tracer.Enabled)
				Diagnostics.Tracer.Log("The locale is '{0}'", retVal.DisplayName);
			Diagnostics.Tracer.LogExit();
			return retVal;
		}
	}
}
