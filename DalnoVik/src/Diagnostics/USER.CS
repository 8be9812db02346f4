using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ComponentModel;

namespace DalnoVik.Diagnostics
{
  public class User{
    [DllImport("secur32.dll", CharSet=CharSet.Auto, SetLastError=true)]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool GetUserNameEx(  
      ExtendedNameFormat extendedNameFormat, 
      StringBuilder lpNameBuffer, 
      ref int lpnSize);

    [DllImport("secur32.dll", CharSet=CharSet.Auto, SetLastError=true)]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool TranslateName(
      string lpAccountName, 
      ExtendedNameFormat AccountNameFormat, 
      ExtendedNameFormat DesiredNameFormat, 
      StringBuilder lpTranslatedName, 
      ref int nSize);

    [DllImport("advapi32.dll", CharSet=CharSet.Auto, SetLastError=true)]
    private static extern bool LookupAccountName(
      string lpSystemName, 
      string lpAccountName, 
      IntPtr psid, 
      ref int cbsid, 
      StringBuilder domainName, 
      ref int cbdomainLength, 
      out int pUse );

    [DllImport("advapi32.dll", CharSet=CharSet.Auto, SetLastError=true)]
    private static extern bool ConvertSidToStringSid(
      IntPtr psid, 
      out IntPtr pStringSid);


		  private User(){}


		  public static string GetUserName( ExtendedNameFormat format ) 
		  {
        DalnoVik.Diagnostics.Tracer.LogEntrance();

        int size = 0;
        bool res = GetUserNameEx( format, null, ref size );
        StringBuilder sb = new StringBuilder( size );
        res = GetUserNameEx( format, sb, ref size );
        if( !res ) 
        {
          throw new Win32Exception();
        }
        
        DalnoVik.Diagnostics.Tracer.LogExit();

        return sb.ToString();
		  }

      public static string GetUserSidString() 
      {
        return GetUserSidString( WindowsIdentity.GetCurrent() );
      }

		  public static string Translate( string name, ExtendedNameFormat fromFormat, ExtendedNameFormat toFormat ) 
		  {
        DalnoVik.Diagnostics.Tracer.LogEntrance();

        int size = 0;
        TranslateName( name, fromFormat, toFormat, null, ref size );
        StringBuilder sb = new StringBuilder( size );
        if( !TranslateName( name, fromFormat, toFormat, sb, ref size ) ) 
        {
          throw new Win32Exception();
        }

        DalnoVik.Diagnostics.Tracer.LogExit();

        return sb.ToString();
		  }

      public static string GetUserSidString( WindowsIdentity windowsUser )
      {
        int cbSid = 0;
        int cbDomainName = 0;
        int peUse;
        LookupAccountName( null, windowsUser.Name, IntPtr.Zero, ref cbSid, null, ref cbDomainName, out peUse );
        StringBuilder domainName = new StringBuilder( cbDomainName );
        IntPtr psid = Marshal.AllocHGlobal( cbSid );
        String sidString;
        try 
        {
          bool lookupSucceeded = LookupAccountName( null, windowsUser.Name, psid, ref cbSid, domainName, ref cbDomainName, out peUse );
          if( !lookupSucceeded ) 
          {
            throw new Win32Exception();
          }

          IntPtr psidString;
          bool convertSucceeded = ConvertSidToStringSid( psid, out psidString );
          if( !convertSucceeded ) 
          {
            throw new Win32Exception();
          }

          sidString = Marshal.PtrToStringAuto(psidString);
          Marshal.FreeHGlobal( psidString );
        } 
        finally 
        {
          Marshal.FreeHGlobal( psid );
        }

        return sidString;
      }
  }
}
