using System;
using System.Windows.Forms;
using System.Security.Principal;

using Microsoft.Win32;

namespace DalnoVik.Gui
{
	/// <summary>
	/// Class to be used to persist different information on the computer, effective for this process only.
	/// </summary>
	public class GuiPersistance
	{
		#region private constructor
		/// <summary>
		/// Private constructor, Use the static methods.
		/// </summary>
		private GuiPersistance()
		{}
		#endregion

		#region InitializeGuiPersistance()
		/// <summary>
		/// Initialize gui persistance
		/// </summary>
		/// <param name="registryRoot"></param>
		public static void InitializeGuiPersistance(string registryRoot)
		{
			RegistryRoot = registryRoot;
		}
		#endregion

		#region properties
		/// <summary>
		/// The root in the registry where the actual data will be saved
		/// </summary>
		private const string PropertyNameRegistryRoot = "DalnoVikGuiRegistryRoot";
		private static string RegistryRoot
		{
			get 
			{
				string result = "";
				try
				{
					result = (string)AppDomain.CurrentDomain.GetData(PropertyNameRegistryRoot);
					if (result == null)
						result = "";
				}
				catch {}
				return result;
			}
			set { AppDomain.CurrentDomain.SetData(PropertyNameRegistryRoot, value); }
		}
		#endregion

		#region SaveValue
		/// <summary>
		/// Save a value using the given valuName as key
		/// </summary>
		/// <param name="valueName"></param>
		/// <param name="value"></param>
		public static void SaveValue(string valueName, object value)
		{
			string registryRoot = GuiPersistance.RegistryRoot;
			if (registryRoot != "")
			{
				DalnoVik.RegistryHelper.RegistryHelper.SetUserRegistryValue(registryRoot, valueName, value);
			}
		}

		/// <summary>
		/// Save a value using the given valuName as key
		/// </summary>
		/// <param name="valueName"></param>
		/// <param name="value"></param>
		public static void SaveValue(string subPath, string valueName, object value)
		{
			string registryRoot = GuiPersistance.RegistryRoot;
			if (registryRoot != "")
			{
				if (subPath!=null && subPath!="")
				{
					if (subPath.Substring(0,1)=="\\")
						subPath = subPath.Substring(1);
					if (subPath.Substring(subPath.Length-1,1)=="\\")
						subPath = subPath.Substring(0,subPath.Length-1);
					registryRoot = registryRoot + "\\" + subPath;
				}

				DalnoVik.RegistryHelper.RegistryHelper.SetUserRegistryValue(registryRoot, valueName, value);
			}
		}
		#endregion

		#region LoadValue
		/// <summary>
		/// Load a value using the given valuName as key, the default value returned if nothing could be found is null.
		/// </summary>
		/// <param name="valueName"></param>
		/// <returns></returns>
		public static object LoadValue(string valueName)
		{
			return LoadValue(valueName,null);
		}

		/// <summary>
		/// Load value using the given valueName as key, it there is no such key the default value will be returned.
		/// </summary>
		/// <param name="valueName"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static object LoadValue(string valueName, object defaultValue)
		{
			object value = defaultValue;
			string registryRoot = GuiPersistance.RegistryRoot;
			if (registryRoot!=null && registryRoot!="")
			{
				value = DalnoVik.RegistryHelper.RegistryHelper.GetRegistryValueFromUserOrMachine(registryRoot, valueName, defaultValue);
			}

			return value;
		}
			
		/// <summary>
		/// Load value using the given valueName as key, it there is no such which matches the subpath and valuename the default value will be returned.
		/// </summary>
		/// <param name="subPath"></param>
		/// <param name="valueName"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static object LoadValue(string subPath, string valueName, object defaultValue)
		{
			object value = defaultValue;
			string registryRoot = GuiPersistance.RegistryRoot;
			if (registryRoot!=null && registryRoot!="")
			{
				if (subPath!=null && subPath!="")
				{
					if (subPath.Substring(0,1)=="\\")
						subPath = subPath.Substring(1);
					if (subPath.Substring(subPath.Length-1,1)=="\\")
						subPath = subPath.Substring(0,subPath.Length-1);
					registryRoot = registryRoot + "\\" + subPath;
				}
				value = DalnoVik.RegistryHelper.RegistryHelper.GetRegistryValueFromUserOrMachine(registryRoot, valueName, defaultValue);
			}
			return value;
		}
		#endregion

		#region SaveFormState
		/// <summary>
		/// Save the size of the form
		/// </summary>
		/// <param name="form"></param>
		public static void SaveFormState(System.Windows.Forms.Form form)
		{
			string formname = form.GetType().Name +"_"+ form.Text;
			try
			{
				if (form.WindowState == System.Windows.Forms.FormWindowState.Normal)
				{
					SaveValue("Forms/"+formname, "Width", form.Width);
					SaveValue("Forms/"+formname, "Height", form.Height);
				}
			}
			catch {}
		}

		/// <summary>
		/// Load the size of the specified form
		/// </summary>
		/// <param name="form"></param>
		public static void LoadFormState(System.Windows.Forms.Form form)
		{
			string formname = form.GetType().Name +"_"+ form.Text;
			try
			{
				form.Width = (int)LoadValue("Forms/"+formname, "Width", form.Width);
				form.Height = (int)LoadValue("Forms/"+formname, "Height", form.Height);
			}
			catch {}
		}
		#endregion
	}
}
