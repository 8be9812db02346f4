/*
 * Defines the user-account kind of scan operation: it supplies the user icons, the actions offered
 * on users, the set of scannable user properties, and the lookups that turn containers or typed
 * names into user objects. Each scanned row gets its own UserPropertyScanner from
 * CreatePropertyScanner, and ScanRunner reads the properties registered in InitializeProperties
 * through that scanner. Text for dialogs comes from GetUserMessage, keyed by message kind.
 */
using System;
using System.Collections;
using System.DirectoryServices;
using DalnoVik.Net;
using System.Windows.Forms;
using DalnoVik.Net.ActiveDirectory;
using Xceed.Grid;
using Xceed.Utils.Data;
using DalnoVik;
using System.Reflection;
using System.Drawing;
using System.IO;

namespace EvleTra.ActiveDirectoryJanitor
{
	internal class UserScanOperation : ScanOperationBase
	{
		private Bitmap objectImage;
		private Bitmap objectImageDisabled;
		private Bitmap objectImageAborted;

		public UserScanOperation(IWin32Window owner) : base(owner)
		{
			// Each image is read from an embedded resource. A Bitmap built from a stream needs
			// that stream to stay open, so it is copied into a second Bitmap, which lets the
			// stream and the temporary image be disposed at the end of the using blocks.
			using(Stream st = Assembly.GetExecutingAssembly().GetManifestResourceStream("EvleTra.ActiveDirectoryJanitor.Images.user1.png"))
			{
				using(Bitmap tmp = new Bitmap(st)) this.objectImage = new Bitmap(tmp);
			}
			using(Stream st = Assembly.GetExecutingAssembly().GetManifestResourceStream("EvleTra.ActiveDirectoryJanitor.Images.user1Gray.png"))
			{
				using(Bitmap tmp = new Bitmap(st)) this.objectImageDisabled = new Bitmap(tmp);
			}
			using(Stream st = Assembly.GetExecutingAssembly().GetManifestResourceStream("EvleTra.ActiveDirectoryJanitor.Images.user1Crossed.png"))
			{
				using(Bitmap tmp = new Bitmap(st)) this.objectImageAborted = new Bitmap(tmp);
			}

			// The four actions available on scanned users are registered here, in this order.
			AddAction(new DisableAction());
			AddAction(new EnableAction());
			AddAction(new DeleteAction());
			AddAction(new MoveAction());
				
		}

		public override Bitmap ObjectImage
		{
			get
			{
				return objectImage;
			}
		}

		public override Bitmap ObjectImageDisabled
		{
			get
			{
				return objectImageDisabled;
			}
		}

		public override Bitmap ObjectImageAborted
		{
			get
			{
				return objectImageAborted;
			}
		}

		protected override void InitializeProperties()
		{
			// Empty when licensed; otherwise this notice text is passed to DisplayName,
			// Description, Addresses, PrincipalName, ProfilePath and HomeDirectory, each of which
			// also passes false as its last argument.
			string notAvailableInUnregVersion = "";
			if(!Licensing.LicenseIsOk)
				notAvailableInUnregVersion = "(Not available in unregistered version)";

			// Every property is registered with UserPropertyScanner as its type, which matches the
			// scanner CreatePropertyScanner returns and ScanRunner passes to InvokeProperty.
			Type type = typeof(UserPropertyScanner);
			AddScanProperty(new ScanProperty("OU",type,"OU",242,true,PropertyCost.AD_Cheap,				"The organizational unit that the\ncomputer is contained in.",true, typeof(string)));
			AddScanProperty(new ScanProperty("DisplayName",type,"Display name",100,true,PropertyCost.AD_Cheap,		"",true, typeof(string),notAvailableInUnregVersion,false));
			AddScanProperty(new ScanProperty("IsAdmin",type,"Administrator",50,true,PropertyCost.AD_Cheap,				"Flag indicating if the account is a member of the Domain Admins group",true, typeof(bool)));
			// By its description text, an admin account whose password never expires and was last
			// set over a year ago scores 50 + 30 + 20 = 100, while a non-admin account in the same
			// state scores 20 + 10 = 30.
			AddScanProperty(new ScanProperty("SecurityRiskWeight",type,"Security risk",40,true,PropertyCost.AD_Cheap,				"A calculated value between 0 and 100 indicating how much of a security risk \nthe account may pose. The value is calculated as follows:\n\nAdmin accounts:\n+50\nPassword never expires +30\nPassword last set +0-20, 20 being 1 year+\n\nOther accounts:\nPassword never expires +20\nPassword last set +0-10, 10 being 1 year+",true, typeof(int),"",true));
			AddScanProperty(new ScanProperty("Groups",type,"Groups",100,true,PropertyCost.AD_Cheap,					"The complete list of security groups that the account is a member of",true, typeof(string) ));
			AddScanProperty(new ScanProperty("Description",type,"Description",100,true,PropertyCost.AD_Cheap,		"The description of the user object.",true, typeof(string),notAvailableInUnregVersion,false));
			AddScanProperty(new ScanProperty("AccountLockedOut",type,"Locked out",100,true,PropertyCost.AD_Cheap,			"Flag indicating if the account is currently locked out",true, typeof(bool)));
			AddScanProperty(new ScanProperty("LockOutTime",type,"Locked out since",100,true,PropertyCost.AD_Cheap,			"If the account is locked out, this column displays the date when the lock out occured.\nThe value is displayed as GMT time.",true, typeof(DateTime)));
			AddScanProperty(new ScanProperty("AccountDisabled",type,"Disabled",100,true,PropertyCost.AD_Cheap,			"Flag indicating if the account is currently disabled",true, typeof(bool)));
			AddScanProperty(new ScanProperty("PasswordLastSet",type,"Password changed",100,true,PropertyCost.AD_Cheap,		"The last time the password was changed for the account.\nThe value is displayed as GMT time.",true, typeof(DateTime)));
			AddScanProperty(new ScanProperty("PasswordNeverExpires",type,"Password never expires",100,true,PropertyCost.AD_Cheap,	"Flag indicating if the password for the account is set to Never expires",true, typeof(bool)));
			AddScanProperty(new ScanProperty("PasswordExpired",type,"Password expired",100,true,PropertyCost.AD_Cheap,			"Flag indicating if the password has expired for the account",true, typeof(bool)));
			AddScanProperty(new ScanProperty("PasswordMustBeChanged",type,"Password must be changed",100,true,PropertyCost.AD_Cheap,	"Flag indicating if the password must be changed at the next logon",true, typeof(bool)));
			// LastLogon, LastLogonServer, LogonCount, AccountExpires and BadPasswordTime are the
			// only properties registered with PropertyCost.DC_Medium; all the others use
			// PropertyCost.AD_Cheap.
			AddScanProperty(new ScanProperty("LastLogon",type,"Last logon",100,true,PropertyCost.DC_Medium,					"The time of the last logon for the account.\nThe value is displayed as GMT time.",true, typeof(DateTime)));
			AddScanProperty(new ScanProperty("LastLogonServer",type,"Last DC",100,true,PropertyCost.DC_Medium,					"The domain controller that handled the last logon",true, typeof(string)));
			AddScanProperty(new ScanProperty("LogonCount",type,"Logons",100,true,PropertyCost.DC_Medium,					"The total number of logons for the account",true, typeof(int)));
			AddScanProperty(new ScanProperty("Addresses",type,"Email",100,true,PropertyCost.AD_Cheap,						"The email address for the user account",true, typeof(string),notAvailableInUnregVersion,false));
			AddScanProperty(new ScanProperty("PrincipalName",type,"PrincipalName",100,true,PropertyCost.AD_Cheap,			"",true, typeof(string),notAvailableInUnregVersion,false));
			AddScanProperty(new ScanProperty("Manager",type,"Manager",100,true,PropertyCost.AD_Cheap,						"Name of the manager for this user object as configured in Active Directory",true, typeof(string)));
			AddScanProperty(new ScanProperty("ProfilePath",type,"Profile path",100,true,PropertyCost.AD_Cheap,				"Path to the user profile for the user",true, typeof(string),notAvailableInUnregVersion,false));
			AddScanProperty(new ScanProperty("CreatedTime",type,"Created",100,true,PropertyCost.AD_Cheap,					"The time when the user account was first created.\nThe value is displayed as GMT time.",true, typeof(DateTime)));
			AddScanProperty(new ScanProperty("AccountExpires",type,"Expires",100,true,PropertyCost.DC_Medium,				"Time that the account will expire.\nThe value is displayed as GMT time.",true, typeof(DateTime)));
			AddScanProperty(new ScanProperty("BadPasswordCount",type,"Wrong password attempts",100,true,PropertyCost.AD_Cheap,	"The total number of failed logons from all the Domain Controllers.\n\nNote that this value is cleared from a domain controller\nonce a successful logon is performed by that DC.",true, typeof(int)));
			AddScanProperty(new ScanProperty("BadPasswordTime",type,"Last wrong password",100,true,PropertyCost.DC_Medium,	"The last time a failed logon occured.\nThe value is displayed as GMT time.",true, typeof(DateTime)));
			AddScanProperty(new ScanProperty("HomeDirectory",type,"Home directory",100,true,PropertyCost.AD_Cheap,		"The path to the home directory for the user account",true, typeof(string),notAvailableInUnregVersion,false));
		}

		protected override ArrayList GetAdObjectsFromAdContainer(ADContainer container, bool recursive)
		{
				// The recursive flag is passed straight to GetUsers, so that call decides whether
				// nested containers are included.
				return container.GetUsers(recursive);
		}

		public override PropertyScannerBase CreatePropertyScanner(AdObjectName scanObject, int dcRetryCount)
		{
			// Called from each ScanRunner's constructor, so every scanned row gets its own scanner
			// with the given DC retry count.
			return new UserPropertyScanner(scanObject, dcRetryCount);
		}

		protected override int ScanObjectIconIndex
		{
			get
			{
				// Fixed icon indexes for user objects; ScanObjectIconIndex can be seen only by the
				// base class and its subclasses, while ScanObjectIconIndex2 is public.
				return 4;
			}
		}

		public override int ScanObjectIconIndex2
		{
			get
			{
				return 6;
			}
		}

		public override string GetUserMessage(UserMessages message)
		{
			// Returns the wording for each message kind. ObjectsAddedFromOu is a format string
			// whose {0} and {1} the caller fills in, and any kind not listed here yields an empty
			// string.
			switch(message)
			{
				case  UserMessages.ObjectsAddedFromOu:
					return "{0} user were added from {1}.";
				case UserMessages.ObjectsAddedFromOuCaption:
					return "Users added";
				case UserMessages.ObjectName:
					return "user";
				case UserMessages.ObjectsName:
					return "users";
				case UserMessages.ObjectNameCapitalized:
					return "User";
				case UserMessages.ObjectsNamecapitalized:
					return "Users";
				case UserMessages.PickCaption:
					return "Select user accounts to scan";
				default:
					return "";
			}
		}


		protected override AdObjectName GetAdObjectFromName(string name)
		{
			// The name is lower-cased and trimmed before the lookup in the current domain, so "
			// ABC01 " is looked up as "abc01"; a null name throws NullReferenceException at
			// ToLower.
			return base.CurrentDomain.GetUserNameFromName(name.ToLower().Trim());
		}

		protected override AdObjectName[] GetAdObjectsNamesFromName(string name)
		{
			// Uses the same normalization as GetAdObjectFromName, but returns the matching users
			// as an array.
			return base.CurrentDomain.GetUsersFromName(name.ToLower().Trim());
		}
	}
}
