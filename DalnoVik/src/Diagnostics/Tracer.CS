using System;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace DalnoVik.Diagnostics
{
  public class Tracer{
    
    
    private const string PropertyNameEnableTracing  = "DalnoVikTracingEnabled";
    private const string PropertyNameTraceFile      = "DalnoVikTraceFile";

    private static int indentationLevel = 0;

    private Tracer() {}

    public static void InitializeTracing( bool enabled, string traceFile ) 
    {
      Enabled   = enabled;
      TraceFile = traceFile;
      if( TracingEnabled ) 
      {
        WriteLineToTraceFile( "" );
        WriteLineToTraceFile( "" );
        WriteLineToTraceFile( "" );
        WriteLineToTraceFile( "-----------------------------------------------------------------------------------------------------------------------------------" );
        WriteLineToTraceFile( "-----------------------------------------------------------------------------------------------------------------------------------" );
        WriteLineToTraceFile( "" );
      }
    }

    public static void InitializeTracing( bool enabled, string traceFile, bool clearTraceFile ) 
    {
      if( clearTraceFile ) 
      {
        try 
        {
          lock(typeof(Tracer)) 
          {
            File.Delete( traceFile );
          }
        }
        catch 
        {
        }
      }
      
      Tracer.Enabled   = enabled;
      Tracer.TraceFile = traceFile;
    }

    public static bool Enabled 
    {
      get 
      {
        bool enabled = false;
        try 
        {
          enabled = (bool)AppDomain.CurrentDomain.GetData( PropertyNameEnableTracing );
        } 
        catch {
        }
        return enabled;
      }
      set 
      {
        AppDomain.CurrentDomain.SetData( PropertyNameEnableTracing, value );
      }
    }
    public static string TraceFile
    {
      get 
      {
        string traceFile = "";
        try 
        {
          traceFile = (string)AppDomain.CurrentDomain.GetData( PropertyNameTraceFile );
        } 
        catch 
        {
        }
        return traceFile;
      }
      set 
      {
        AppDomain.CurrentDomain.SetData( PropertyNameTraceFile, value );
      }
    }


    internal static string GetAssemblyName( Assembly a) 
    {
      string assemblyName = "";
      try 
      {
        string s = a.FullName;
        string[] parts;
        char[] separators = new char[]{','};
        parts = s.Split( separators );
        assemblyName = parts[0];
      } 
      catch 
      {
      }
      return assemblyName;
    }

    private static string GetCallersName( StackFrame sf ) 
    {
      string name = "";
      if( sf.GetMethod() is ConstructorInfo ) 
      {
        ConstructorInfo ci = (ConstructorInfo)sf.GetMethod();
        name = ci.DeclaringType.Name + " " + ci.MemberType.ToString();
      } 
      else if( sf.GetMethod() is MethodInfo ) 
      {
        MethodInfo mi = (MethodInfo)sf.GetMethod();
        name = mi.DeclaringType.Name + "." + mi.Name;
      }
      return name;
    }

    public static void LogEntrance() 
    {
      if( TracingEnabled ) 
      {
        string assemblyName = Tracer.GetAssemblyName( Assembly.GetCallingAssembly() );
        string methodName  = Tracer.GetCallersName( new StackFrame(1) );
        string message = assemblyName + ": " + "---> " + methodName;
        InnerLog(message);
        Indent();
      }
    }

    public static void LogEntrance( string message ) 
    {
      if( TracingEnabled ) 
      {
        string assemblyName = Tracer.GetAssemblyName( Assembly.GetCallingAssembly() );
        string methodName  = Tracer.GetCallersName( new StackFrame(1) );
        message = assemblyName + ": " + "---> " + methodName + " (" + message + ")";
        InnerLog(message);
        Indent();
      }
    }

    public static void LogEntrance( string message, params object[] args ) 
    {
      if( TracingEnabled ) 
      {
        string assemblyName = Tracer.GetAssemblyName( Assembly.GetCallingAssembly() );
        string methodName  = Tracer.GetCallersName( new StackFrame(1) );
        message = assemblyName + ": " + "---> " + methodName + " (" + string.Format(message, args) + ")" ;
        InnerLog(message);
        Indent();
      }
    }

    public static void LogExit() 
    {
      if( TracingEnabled ) 
      {
        string assemblyName = Tracer.GetAssemblyName( Assembly.GetCallingAssembly() );
        string methodName  = Tracer.GetCallersName( new StackFrame(1) );
        string message = assemblyName + ": " + "<--- " + methodName;
        Unindent();
        InnerLog( message );
      }
    }

    public static void LogExit( string message ) 
    {
      if( TracingEnabled ) 
      {
        string assemblyName = Tracer.GetAssemblyName( Assembly.GetCallingAssembly() );
        string methodName  = Tracer.GetCallersName( new StackFrame(1) );
        message = assemblyName + ": " + "<--- " + methodName + " (" + message + ")" ;
        Unindent();
        InnerLog( message );
      }
    }

    public static void LogExit( object returnValue ) 
    {
      if( TracingEnabled ) 
      {
        string assemblyName = Tracer.GetAssemblyName( Assembly.GetCallingAssembly() );
        string methodName  = Tracer.GetCallersName( new StackFrame(1) );
        string message = assemblyName + ": " + "<--- " + methodName + " (" + returnValue + ")" ;
        Unindent();
        InnerLog( message );
      }
    }

    public static void LogExit( string message, params object[] args ) 
    {
      if( TracingEnabled ) 
      {
        string assemblyName = Tracer.GetAssemblyName( Assembly.GetCallingAssembly() );
        string methodName  = Tracer.GetCallersName( new StackFrame(1) );
        message = assemblyName + ": " + "<--- " + methodName + " (" + string.Format(message, args) + ")";
        Unindent();
        InnerLog( message );
      }
    }


    public static void Indent() 
    {
      indentationLevel++;
    }

    public static void Unindent() 
    {
      if( indentationLevel > 0 ) 
      {
        indentationLevel--;
      }
    }

    public static void ClearIndentation() 
    {
      indentationLevel = 0;
    }
  
    
    public static void Log( string message ) 
    {
      if( TracingEnabled ) 
      {
        string assemblyName = Tracer.GetAssemblyName( Assembly.GetCallingAssembly() );
        message = assemblyName + ": " + message;
        InnerLog( message );
      }
    }

    public static void Log( string message, params object[] args ) 
    {
      if( TracingEnabled ) 
      {
        string assemblyName = Tracer.GetAssemblyName( Assembly.GetCallingAssembly() );
        message = assemblyName + ": " + string.Format( message, args );
        InnerLog( message );
      }
    }

    internal static void InternalLog( string message, string callerName ) 
    {
      if( TracingEnabled ) 
      {
        message = callerName+": "+message;
        InnerLog( message );
      }
    }




    private static bool TracingEnabled 
    {
      get 
      {
        return (Enabled==true && TraceFile!="");
      }
    }





    private static void InnerLog( string message ) 
    {
      message = message.Replace( "\r\n", "| " );
      message = message.Replace( "\n", "| " );
      message = message.Replace( "\r", "| " );

      string indentation = "";
      for( int i=1; i<=indentationLevel; i++ ) 
      {
        indentation = indentation + "  ";
      }

      StringBuilder logLine = new StringBuilder();
      logLine.Append( System.DateTime.Now.ToShortDateString() );
      logLine.Append( " " );
      logLine.Append( System.DateTime.Now.ToLongTimeString() );
      logLine.Append( "\t" );
      logLine.Append( System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() );  
      logLine.Append( "\t" );
      logLine.Append( indentation + message );
      
      WriteLineToTraceFile( logLine.ToString() );
    }


    private static void WriteLineToTraceFile( string s ) 
    {
      try 
      {
        lock(typeof(Tracer)) 
        {
          StreamWriter sw = null;
          try 
          {
            sw = new StreamWriter( TraceFile, true );
            sw.WriteLine( s );
          } 
          catch 
          {
          }
          finally 
          {
            if( sw != null ) 
            {
              try 
              {
                sw.Close();
              } 
              catch 
              {
              }
            }
          }
        }
      } 
      catch 
      {
      }
    }
  }
}
