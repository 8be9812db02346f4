using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using DalnoVik.Diagnostics;

namespace DalnoVik.Net.Bits
{
	/// <summary>
	/// Wraps a BITS background copy job.
	/// </summary>
	public partial class BitsJob : IDisposable
	{
		# region COM Interfaces, constants, and structs

		#region COM Interfaces
		/// <summary>
		/// The IBackgroundCopyCallback interface is implemented by the client.
		/// The notification interface callback methods are called by BITS to inform the client of job state changes.
		/// </summary>
		[ComImport, Guid("97EA99C7-0186-4AD4-8DF9-C5B4E0ED6B22"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IBackgroundCopyCallback 
		{
			/// <summary>
			/// Notifies the client when all files in the job are transferred.
			/// </summary>
			/// <param name="pJob"><see cref="IBackgroundCopyJob"/>.</param>
			void JobTransferred([In, MarshalAs(UnmanagedType.Interface)]  IBackgroundCopyJob pJob);
  
			/// <summary>
			/// Notifies the client when an error occurs.
			/// </summary>
			/// <param name="pJob"><see cref="IBackgroundCopyJob"/>.</param>
			/// <param name="pError"><see cref="IBackgroundCopyError"/>.</param>
			void JobError([In, MarshalAs(UnmanagedType.Interface)]  IBackgroundCopyJob pJob, [In, MarshalAs(UnmanagedType.Interface)] IBackgroundCopyError pError);
  
			/// <summary>
			/// Notifies the client of job progress.
			/// </summary>
			/// <param name="pJob"><see cref="IBackgroundCopyJob"/>.</param>
			/// <param name="dwReserved">Reserved for future use.</param>
			void JobModification([In, MarshalAs(UnmanagedType.Interface)]  IBackgroundCopyJob pJob, [In] uint dwReserved);
		}

		/// <summary>
		/// The IBackgroundCopyError interface is used to obtain detailed information about a BITS error.
		/// </summary>
		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("19C613A0-FCB8-4F28-81AE-897C3D078F81")]
		private interface IBackgroundCopyError 
		{
			/// <summary>
			/// Retrieves information about the high level progress of a job, 
			/// such as BITS is connecting to the server.
			/// </summary>
			/// <param name="context"><see cref="BitsErrorContext"/>.</param>
			/// <param name="errorCode">The error code incurred.</param>
			void GetError(out BitsErrorContext context, [MarshalAs(UnmanagedType.Error)] out int errorCode);
  
			/// <summary>
			/// Retrieves the object that represents the file being processed when the error occurred.
			/// </summary>
			/// <param name="backgroundCopyFile">The object that represents the file being processed when the error occurred.</param>
			void GetFile([MarshalAs(UnmanagedType.Interface)] out IBackgroundCopyFile backgroundCopyFile);

			/// <summary>
			/// Retrieves a formatted description of the error.
			/// </summary>
			/// <param name="languageId">The language identifier specified by the client.</param>
			/// <param name="errorDescription">The formatted description of the error.</param>
			void GetErrorDescription(uint languageId, [MarshalAs(UnmanagedType.LPWStr)] out string errorDescription);

			/// <summary>
			/// Retrieves a formatted description of the context of the error.
			/// </summary>
			/// <param name="languageId">The language identifier.</param>
			/// <param name="contextDescription">The formatted description of the context of the error.</param>
			void GetErrorContextDescription(uint languageId, [MarshalAs(UnmanagedType.LPWStr)] out string contextDescription);

			/// <summary>
			/// Gets the protocol used to transfer files.
			/// </summary>
			/// <param name="protocol">The protocol used to transfer files.</param>
			void GetProtocol([MarshalAs(UnmanagedType.LPWStr)] out string protocol);
		}

		/// <summary>
		/// The IBackgroundCopyJob interface is used to create and manage jobs.
		/// </summary>
		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("37668D37-507E-4160-9316-26306D150B12")]
		private interface IBackgroundCopyJob
		{
			/// <summary>
			/// Adds a group of files to an existing job.
			/// </summary>
			/// <param name="numberOfFiles"><see langword='FileInfo.Length'/></param>
			/// <param name="fileInfo">The remote and local names of the files to add to the job.</param>
			void AddFileSet(
				uint numberOfFiles,  
				[MarshalAs(UnmanagedType.LPArray, SizeParamIndex=0)] FileInfo[] fileInfo);
  
			/// <summary>
			/// Adds a file to an existing job.
			/// </summary>
			/// <param name="remoteUrl">The URL of the file on the server.</param>
			/// <param name="localName">The name of the file on the client.</param>
			void AddFile(
				[MarshalAs(UnmanagedType.LPWStr)] string remoteUrl, 
				[MarshalAs(UnmanagedType.LPWStr)] string localName);
  
			/// <summary>
			/// Retrieves an enumerator that you use to enumerate the job's files.
			/// </summary>
			/// <param name="enumerator"><see cref="IEnumBackgroundCopyFiles"/></param>
			void EnumFiles([MarshalAs(UnmanagedType.Interface)] out IEnumBackgroundCopyFiles enumerator);

			/// <summary>
			/// Suspends the job.
			/// </summary>
			void Suspend();
  
			/// <summary>
			/// Starts or continues the job.
			/// </summary>
			void Resume();
  
			/// <summary>
			/// Cancels the job.
			/// </summary>
			void Cancel();
  
			/// <summary>
			/// Completes the job.
			/// </summary>
			void Complete();
  
			/// <summary>
			/// Obtains the job identifier generated by BITS.
			/// </summary>
			/// <param name="identifier">The job identifier generated by BITS.</param>
			void GetId(out Guid identifier);
  
			/// <summary>
			/// Obtains the job's type.
			/// </summary>
			/// <param name="BitsJobType"><see cref="BitsJobType"/>.</param>
			void GetType([MarshalAs(UnmanagedType.U4)] out BitsJobType BitsJobType);

			/// <summary>
			/// Obtains the job's progress.
			/// </summary>
			/// <param name="BitsJobProgress"><see cref="BitsJobProgress"/>.</param>
			void GetProgress(out BitsJobProgress BitsJobProgress);
  
			/// <summary>
			/// Obtains the job's creation, modification, and completion times.
			/// </summary>
			/// <param name="BitsJobTimes"><see cref="BitsJobTimes"/>.</param>
			void GetTimes(out BitsJobTimes BitsJobTimes);

			/// <summary>
			/// Retrieves the job's state.
			/// </summary>
			/// <param name="BitsJobState"><see cref="BitsJobState"/>.</param>
			void GetState([MarshalAs(UnmanagedType.U4)] out BitsJobState BitsJobState);

			/// <summary>
			/// Retrieves information about the error that caused the job to enter the error or transient error state.
			/// </summary>
			/// <param name="error"><see cref="IBackgroundCopyError"/>.</param>
			void GetError([MarshalAs(UnmanagedType.Interface)] out IBackgroundCopyError error);
  
			/// <summary>
			/// Obtains the owner of the job.
			/// </summary>
			/// <param name="owner">The owner of the job.</param>
			void GetOwner([MarshalAs(UnmanagedType.LPWStr)] out string owner);
  
			/// <summary>
			/// Sets a human-readable label for the job.
			/// </summary>
			/// <param name="displayName">The human-readable name of the job.</param>
			void SetDisplayName([MarshalAs(UnmanagedType.LPWStr)] string displayName);

			/// <summary>
			/// Obtains the human-readable name of the job.
			/// </summary>
			/// <param name="displayName">The human-readable name of the job.</param>
			void GetDisplayName([MarshalAs(UnmanagedType.LPWStr)] out string displayName);

			/// <summary>
			/// Sets a description for the job.
			/// </summary>
			/// <param name="description"></param>
			void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string description);

			/// <summary>
			/// Retrieves the description of the job. 
			/// </summary>
			/// <param name="description">The job description.</param>
			void GetDescription([MarshalAs(UnmanagedType.LPWStr)] out string description);

			/// <summary>
			/// Sets the job's priority.
			/// </summary>
			/// <param name="BitsJobPriority"><see cref="BitsJobPriority"/>.</param>
			void SetPriority([MarshalAs(UnmanagedType.U4)] BitsJobPriority BitsJobPriority);

			/// <summary>
			/// Retrieves the job's priority.
			/// </summary>
			/// <param name="BitsJobPriority"><see cref="BitsJobPriority"/>.</param>
			void GetPriority([MarshalAs(UnmanagedType.U4)] out BitsJobPriority BitsJobPriority);

			/// <summary>
			/// Sets the events that cause BITS to generate progress callbacks for the job.
			/// </summary>
			/// <param name="BitsJobNotificationType"><see cref="BitsJobNotificationType"/>.</param>
			void SetNotifyFlags([MarshalAs(UnmanagedType.U4)] BitsJobNotificationType BitsJobNotificationType);

			/// <summary>
			/// Retrieves the event notification flags that are set for the job.
			/// </summary>
			/// <param name="BitsJobNotificationType"><see cref="BitsJobNotificationType"/>.</param>
			void GetNotifyFlags([Out] out uint BitsJobNotificationType);

			/// <summary>
			/// Sets the IBackgroundCopyCallback interface that BITS can use to notify the client 
			/// of the transfer job's progress.
			/// </summary>
			/// <param name="notifyInterface">The instance of your implementation of IBackgroundCopyCallback.</param>
			void SetNotifyInterface([MarshalAs(UnmanagedType.IUnknown)] object notifyInterface);

			/// <summary>
			/// Retrieves the interface pointer to the client's callback implementation.
			/// </summary>
			/// <param name="notifyInterface">The client's callback implementation.</param>
			void GetNotifyInterface([MarshalAs(UnmanagedType.IUnknown)] out object notifyInterface);

			/// <summary>
			/// Specifies how long to wait before retrying after a transient error.
			/// </summary>
			/// <param name="seconds"></param>
			void SetMinimumRetryDelay([In] [MarshalAs(UnmanagedType.U4)] uint seconds);

			/// <summary>
			/// Retrieves the time to wait after a transient error.
			/// </summary>
			/// <param name="seconds"></param>
			void GetMinimumRetryDelay(out uint seconds);

			/// <summary>
			/// Sets how long BITS waits before entering the transient error state.
			/// </summary> 
			/// <param name="seconds"></param>
			void SetNoProgressTimeout(uint seconds);

			/// <summary>
			/// Retrieves the time BITS waits before entering the transient error state.
			/// </summary> 
			/// <param name="seconds"></param>
			void GetNoProgressTimeout(out uint seconds);

			/// <summary>
			/// Retrieves the number of times the job has entered the transient error state.
			/// </summary>
			/// <param name="errors"></param>
			void GetErrorCount(out uint errors);

			/// <summary>
			/// Sets the job's proxy usage and list of proxies to bypass.
			/// </summary>
			/// <param name="proxyUsage"><see cref="BitsJobProxyUsage"/>.</param>
			/// <param name="proxyList">
			/// Semicolon delimited list of Http_URLs or NetBIOS_Strings or IP_String:port.
			/// Ignored if value of proxyUsage is not "override".
			/// </param>
			/// <param name="proxyBypassList">
			/// Semicolon delimited list Http_URLs or DOMAIN_Name_String or IP_String:port.
			/// </param>
			void SetProxySettings(
				[MarshalAs(UnmanagedType.U4)] BitsJobProxyUsage proxyUsage, 
				[MarshalAs(UnmanagedType.LPWStr)] string proxyList,
				[MarshalAs(UnmanagedType.LPWStr)] string proxyBypassList); 
  
			/// <summary>
			/// Retrieves the job's proxy usage settings.
			/// </summary>
			/// <param name="proxyUsage"><see cref="BitsJobProxyUsage"/>.</param>
			/// <param name="proxyList">
			/// Semicolon delimited list of Http_URLs or NetBIOS_Strings or IP_String:port.
			/// </param>
			/// <param name="proxyBypassList">
			/// Semicolon delimited list Http_URLs or DOMAIN_Name_String or IP_String:port.
			/// </param>
			void GetProxySettings(
				[MarshalAs(UnmanagedType.U4)] out BitsJobProxyUsage proxyUsage, 
				[MarshalAs(UnmanagedType.LPWStr)] out string proxyList, 
				[MarshalAs(UnmanagedType.LPWStr)] out string proxyBypassList);
 
			/// <summary>
			/// Changes the owner of the job to the user invoking this method.
			/// </summary>
			void TakeOwnership();
		}

		/// <summary>
		/// The IBackgroundCopyJob2 interface adds reply, notification command line and credential handling to a job.
		/// </summary>
		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("54B50739-686F-45EB-9DFF-D6A9A0FAA9AF")]
		private interface IBackgroundCopyJob2 : IBackgroundCopyJob
		{
			// The IBackgroundCopyJob methods are declared again to keep the COM vtable order.
			new void AddFileSet(
				uint numberOfFiles,  
				[MarshalAs(UnmanagedType.LPArray, SizeParamIndex=0)] FileInfo[] fileInfo);
			new void AddFile(
				[MarshalAs(UnmanagedType.LPWStr)] string remoteUrl, 
				[MarshalAs(UnmanagedType.LPWStr)] string localName);
			new void EnumFiles([MarshalAs(UnmanagedType.Interface)] out IEnumBackgroundCopyFiles enumerator);
			new void Suspend();
			new void Resume();
			new void Cancel();
			new void Complete();
			new void GetId(out Guid identifier);
			new void GetType([MarshalAs(UnmanagedType.U4)] out BitsJobType BitsJobType);
			new void GetProgress(out BitsJobProgress BitsJobProgress);
			new void GetTimes(out BitsJobTimes BitsJobTimes);
			new void GetState([MarshalAs(UnmanagedType.U4)] out BitsJobState BitsJobState);
			new void GetError([MarshalAs(UnmanagedType.Interface)] out IBackgroundCopyError error);
			new void GetOwner([MarshalAs(UnmanagedType.LPWStr)] out string owner);
			new void SetDisplayName([MarshalAs(UnmanagedType.LPWStr)] string displayName);
			new void GetDisplayName([MarshalAs(UnmanagedType.LPWStr)] out string displayName);
			new void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string description);
			new void GetDescription([MarshalAs(UnmanagedType.LPWStr)] out string description);
			new void SetPriority([MarshalAs(UnmanagedType.U4)] BitsJobPriority BitsJobPriority);
			new void GetPriority([MarshalAs(UnmanagedType.U4)] out BitsJobPriority BitsJobPriority);
			new void SetNotifyFlags([MarshalAs(UnmanagedType.U4)] BitsJobNotificationType BitsJobNotificationType);
			new void GetNotifyFlags([Out] out uint BitsJobNotificationType);
			new void SetNotifyInterface([MarshalAs(UnmanagedType.IUnknown)] object notifyInterface);
			new void GetNotifyInterface([MarshalAs(UnmanagedType.IUnknown)] out object notifyInterface);
			new void SetMinimumRetryDelay([In] [MarshalAs(UnmanagedType.U4)] uint seconds);
			new void GetMinimumRetryDelay(out uint seconds);
			new void SetNoProgressTimeout(uint seconds);
			new void GetNoProgressTimeout(out uint seconds);
			new void GetErrorCount(out uint errors);
			new void SetProxySettings(
				[MarshalAs(UnmanagedType.U4)] BitsJobProxyUsage proxyUsage, 
				[MarshalAs(UnmanagedType.LPWStr)] string proxyList,
				[MarshalAs(UnmanagedType.LPWStr)] string proxyBypassList); 
			new void GetProxySettings(
				[MarshalAs(UnmanagedType.U4)] out BitsJobProxyUsage proxyUsage, 
				[MarshalAs(UnmanagedType.LPWStr)] out string proxyList, 
				[MarshalAs(UnmanagedType.LPWStr)] out string proxyBypassList);
			new void TakeOwnership();

			/// <summary>
			/// Sets the program to execute when the job enters its final state.
			/// </summary>
			/// <param name="program">The program to execute when the job enters its final state.</param>
			/// <param name="parameters">Zero or more command-line arguments.</param>
			void SetNotifyCmdLine(
				[In, MarshalAs(UnmanagedType.LPWStr)] string program, 
				[In, MarshalAs(UnmanagedType.LPWStr)] string parameters);
  
			/// <summary>
			/// Retrieves the command line program and parameters to execute when the job 
			/// enters its final state.
			/// </summary>
			/// <param name="program">The current program to execute when the job enters its final state.</param>
			/// <param name="parameters">Zero or more command-line arguments.</param>
			void GetNotifyCmdLine(
				[MarshalAs(UnmanagedType.LPWStr)] out string program, 
				[MarshalAs(UnmanagedType.LPWStr)] out string parameters);
  
			/// <summary>
			/// Retrieves the progress of the reply data.
			/// </summary>
			/// <param name="progress"></param>
			void GetReplyProgress(out JobReplyProgress progress);
  
			//The byte array is an unmanaged array that is the size of the progress.BytesTotal.
			void GetReplyData([In, Out] IntPtr buffer, out ulong length);

			/// <summary>
			/// Sets the name of the local file that will contain the reply from the server.
			/// </summary>
			/// <param name="replyFileName">The path to the file.</param>
			void SetReplyFileName(
				[In, MarshalAs(UnmanagedType.LPWStr)] string replyFileName);
  
			/// <summary>
			/// Retrieves the name of the file containing the server's reply.
			/// </summary>
			/// <param name="pReplyFileName">The path to the file.</param>
			void GetReplyFileName(
				[MarshalAs(UnmanagedType.LPWStr)] out string pReplyFileName);
  
			/// <summary>
			/// Sets the credentials to use when authenticating with a server or proxy.
			/// </summary>
			/// <param name="credentials"><see cref="AuthenticationCredentials"/>.</param>
			void SetCredentials([In] ref AuthenticationCredentials credentials);
  
			/// <summary>
			/// Removes the credentials added to the job.
			/// </summary>
			/// <param name="target">The authentication credentials' target.</param>
			/// <param name="scheme">The authentication credentials' scheme.</param>
			void RemoveCredentials(
				BitsAuthenticationTarget target, 
				BitsAuthenticationTarget scheme /*BG_AUTH_SCHEME*/);
		}

		/// <summary>
		/// The IBackgroundCopyManager interface is used to create, retrieve and enumerate jobs.
		/// </summary>
		[ComImport, Guid("5CE34C0D-0DC9-4C1F-897C-DAA1B78CEE7C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IBackgroundCopyManager {
			/// <summary>
			/// Creates a new job.
			/// </summary>
			/// <param name="displayName"></param>
			/// <param name="BitsJobType"><see cref="BitsJobType"/>.</param>
			/// <param name="jobId"></param>
			/// <param name="backgroundCopyJob"><see cref="IBackgroundCopyJob"/>.</param>
			void CreateJob(
				[MarshalAs(UnmanagedType.LPWStr)] string displayName,
				[MarshalAs(UnmanagedType.U4)] BitsJobType BitsJobType,
				out Guid jobId,
				[MarshalAs(UnmanagedType.Interface)] out IBackgroundCopyJob backgroundCopyJob);

			/// <summary>
			/// Retrieves the job associated with the specified job identifier.
			/// </summary>
			/// <param name="jobId"></param>
			/// <param name="job"><see cref="IBackgroundCopyJob"/>.</param>
			void GetJob(
				ref Guid jobId,
				[MarshalAs(UnmanagedType.Interface)] out IBackgroundCopyJob job);

			/// <summary>
			/// Retrieves an enumerator you can use to enumerate the jobs in the queue.
			/// </summary>
			/// <param name="flags">Reserved for future use, must be set to zero.</param>
			/// <param name="enumerator"><see cref="IEnumBackgroundCopyJobs"/>.</param>
			void EnumJobs(
				[In] uint flags,
				[MarshalAs(UnmanagedType.Interface)] out IEnumBackgroundCopyJobs enumerator);
  
			/// <summary>
			/// Retrieves a description of the job or file error.
			/// </summary>
			/// <param name="hResult">The error code you received.</param>
			/// <param name="languageId">The language identifier.</param>
			/// <param name="errorDescription">Formatted description of the job error.</param>	
			void GetErrorDescription(
				[MarshalAs(UnmanagedType.Error)] int hResult,
				uint languageId, 
				[MarshalAs(UnmanagedType.LPWStr)] out string errorDescription);
		}

		/// <summary>
		/// The IEnumBackgroundCopyFiles interface is used to enumerate the files of a job.
		/// </summary>
		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("CA51E165-C365-424C-8D41-24AAA4FF3C40")]
		private interface IEnumBackgroundCopyFiles 
		{
			/// <summary>
			/// Retrieves the specified number of file objects from the enumerator.
			/// </summary>
			/// <param name="numberOfFilesToGet">The number of file objects to retrieve.</param>
			/// <param name="backgroundCopyFile"><see cref="IBackgroundCopyFile"/>.</param>
			/// <param name="numberOfFilesFetched">The number of file objects actually returned.</param>
			void Next(
				[In] 
				[MarshalAs(UnmanagedType.U4)]
				uint numberOfFilesToGet, 
				[Out] [MarshalAs(UnmanagedType.Interface)] 
				out IBackgroundCopyFile backgroundCopyFile, 
				[MarshalAs(UnmanagedType.U4)]
				out uint numberOfFilesFetched);
  
			/// <summary>
			/// Skips the specified number of files in the enumerator.
			/// </summary>
			/// <param name="numberOfFilesToSkip">The number of file objects to skip.</param>
			void Skip(uint numberOfFilesToSkip);
			
			/// <summary>
			/// Resets the current position to the beginning of the file set in the enumerator.
			/// </summary>
			void Reset();

			/// <summary>
			/// Retrieves a copy of the current enumeration object.
			/// </summary>
			/// <param name="enumeration"><see cref="IEnumBackgroundCopyFiles"/></param>
			void Clone(
				[MarshalAs(UnmanagedType.Interface)] 
				out IEnumBackgroundCopyFiles enumeration);
  
			/// <summary>
			/// Retrieves the number of file objects in the enumerator.
			/// </summary>
			/// <param name="numberOfFilesInEnumeration">The number of file objects in the enumerator.</param>
			void GetCount(out uint numberOfFilesInEnumeration);
		}

		/// <summary>
		/// The IEnumBackgroundCopyJobs interface is used to enumerate the jobs in the transfer queue.
		/// </summary>
		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("1AF4F612-3B71-466F-8F58-7B6F73AC57AD")]
		private interface IEnumBackgroundCopyJobs 
		{
			/// <summary>
			/// Retrieves the specified number of jobs from the enumerator.
			/// </summary>
			/// <param name="numberOfJobsRequested">The number of jobs to retrieve.</param>
			/// <param name="backgroundCopyJob"><see cref="IBackgroundCopyJob"/>.</param>
			/// <param name="numberOfJobsFetched">The number of jobs actually returned.</param>
			void Next(
				[In] [MarshalAs(UnmanagedType.U4)] uint numberOfJobsRequested,
				[Out] [MarshalAs(UnmanagedType.Interface)] out IBackgroundCopyJob backgroundCopyJob, 
				[MarshalAs(UnmanagedType.U4)] out uint numberOfJobsFetched);
  
			/// <summary>
			/// Skips the specified number of jobs in the enumerator.
			/// </summary>
			/// <param name="numberOfJobsToSkip">The number of jobs to skip.</param>
			void Skip(uint numberOfJobsToSkip);
			
			/// <summary>
			/// Resets the current position to the beginning of the file set in the enumerator.
			/// </summary>
			void Reset();

			/// <summary>
			/// Retrieves a copy of the current enumeration object.
			/// </summary>
			/// <param name="enumeration"><see cref="IEnumBackgroundCopyJobs"/>.</param>
			void Clone(
				[MarshalAs(UnmanagedType.Interface)]
				out IEnumBackgroundCopyJobs enumeration);
  
			/// <summary>
			/// Retrieves the number of job objects in the enumerator.
			/// </summary>
			/// <param name="numberOfItems"></param>
			void GetCount(
				out uint numberOfItems);
		}
		#endregion

		#region COM Structs
		[StructLayout(LayoutKind.Explicit, Pack=4, Size=16)] 
		private struct AuthenticationCredentials 
		{
			[FieldOffset(0)]			
			public BitsAuthenticationTarget Target;

			[FieldOffset(4)]
			public BitsAuthenticationScheme Scheme;

			[FieldOffset(8)]
			public AuthenticationCredentialsUnion Credentials;
		}

		[StructLayout(LayoutKind.Explicit, Pack=4, Size=8)] 
		internal struct AuthenticationCredentialsUnion 
		{
			[FieldOffset(0)] 
			public BasicCredentials Basic;
		}

		[StructLayout(LayoutKind.Sequential, Pack=4)] 
		internal struct BasicCredentials 
		{
			[MarshalAs(UnmanagedType.LPWStr)] 
			public string UserName;
			
			[MarshalAs(UnmanagedType.LPWStr)] 
			public string Password;
		}

		[StructLayout(LayoutKind.Sequential, Pack=4)] 		
		private struct BitsJobTimes
		{
			public FileTime CreationTime;
			public FileTime ModificationTime;
			public FileTime TransferCompletionTime;
		}

		[StructLayout(LayoutKind.Sequential, Pack=4)] 
		private struct FileInfo 
		{
			[MarshalAs(UnmanagedType.LPWStr)] public string RemoteName;
			[MarshalAs(UnmanagedType.LPWStr)] public string LocalName;
		}

		[StructLayout(LayoutKind.Sequential, Pack=4)] 
		private struct FileTime
		{
			public uint lowDateTime;

			public uint highDateTime;
		}

		[StructLayout(LayoutKind.Sequential, Pack=8)] 
		private struct JobReplyProgress
		{
			public ulong BytesTotal; 
			public ulong BytesTransferred; 
		}  
		#endregion

		# endregion

		#region Private members

		private IBackgroundCopyJob backgroundCopyJob = null;
		private bool disposed = false;
		private Guid jobId = Guid.Empty;

		#endregion

		#region Private property interface

		private IBackgroundCopyJob BackgroundCopyJob
		{
			get
			{
				if (this.disposed)
				{
					throw new Exception("The object has already been disposed");
				}
				return backgroundCopyJob;
			}
			set
			{
				backgroundCopyJob = value;
			}
		}
		#endregion

		#region Private ctor

		/// <summary> 
		/// Initializes a new instance of the <see cref="BitsJob"/> class.
		/// </summary>
		private BitsJob()
		{
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// This method creates a job.
		/// </summary>
		/// <returns><see cref="BitsJob"/></returns>
		public static BitsJob CreateJob(
			string jobName, 
			BitsJobType bitsJobType)
		{
			Tracer.LogEntrance();
			IBackgroundCopyManager	manager		= (IBackgroundCopyManager)new BackgroundCopyManager();
			Guid					jobId;
			IBackgroundCopyJob		job;			

			manager.CreateJob(
				jobName,
				bitsJobType,
				out jobId,
				out job);
			Marshal.ReleaseComObject(manager);

			BitsJob result	= new BitsJob();
			result.BackgroundCopyJob = job;
			Tracer.LogExit();
			return result;
		}

		/// <summary>
		/// Gets the job.
		/// </summary>
		/// <param name="jobId">The job id.</param>
		/// <returns>A specific <see cref="BitsJob"/></returns>
		public static BitsJob GetJob(Guid jobId)
		{
			Tracer.LogEntrance();
			IBackgroundCopyManager	manager		= (IBackgroundCopyManager)new BackgroundCopyManager();
			IBackgroundCopyJob		job			= null;

			try
			{
				manager.GetJob(ref jobId, out job);
			}
			catch(COMException ex)
			{
				if (ex.ErrorCode == -2145386495)
				{
					throw new ArgumentException(
						"The job id does not match any jobs in the queue", 
						"jobId");
				}
				throw;
			}
			catch
			{
				throw;
			}
			finally
			{
				Marshal.ReleaseComObject(manager);
			}
			BitsJob result = new BitsJob();
			result.BackgroundCopyJob = job;

			Tracer.LogExit();
			return result;
		}
		
		/// <summary>
		/// Gets the jobs in an array.
		/// </summary>
		/// <param name="allUsers"></param>
		/// <returns><see cref="BitsJob"/> collection.</returns>
		public static BitsJob[] GetJobs(bool allUsers)
		{
			Tracer.LogEntrance();
			IBackgroundCopyManager	manager		= (IBackgroundCopyManager)new BackgroundCopyManager();
			uint					flags		= 0;

			if (allUsers)
			{
				flags = 1; // enumJobs enumerates all jobs created by any user on teh computer.
			}

			IEnumBackgroundCopyJobs enumerator;

			manager.EnumJobs(
				flags,
				out enumerator);
			enumerator.Reset();

			uint count = 0;
			enumerator.GetCount(out count);

			BitsJob[]				result		= new BitsJob[count];
			
			IBackgroundCopyJob		job;
			uint					numJobsFetched;

			for (int i = 0; i < count; i++)
			{
				enumerator.Next(1, out job, out numJobsFetched);
				result[i] = new BitsJob();
				result[i].BackgroundCopyJob = job;
			}

			Marshal.ReleaseComObject(enumerator);
			Marshal.ReleaseComObject(manager);
			Tracer.LogExit();
			return result;
		}
		
		/// <summary>
		/// Gets the error code description.
		/// </summary>
		/// <param name="hResult">The error code.</param>
		/// <returns>The error description as a string.</returns>
		public static string GetErrorDescription(int hResult)
		{			
			Tracer.LogEntrance();
			
			IBackgroundCopyManager	manager				= (IBackgroundCopyManager)new BackgroundCopyManager();
			string					errorDescription	= "";
			uint					languageId;			

			if (Tracer.Enabled)
			{
				Tracer.Log("The error code is '{0}'.", hResult);
			}

			languageId		= (uint)Thread.CurrentThread.CurrentCulture.LCID;
			
			if (Tracer.Enabled)
			{
				Tracer.Log("The language code is '{0}'.", languageId);
			}

			try
			{
				manager.GetErrorDescription(	
					hResult,
					languageId,
					out errorDescription);						
			}
			catch(COMException ex)
			{
				if (ex.ErrorCode == -2147023081)
				{
					if (Tracer.Enabled)
					{
						Tracer.Log("The specified language does not exist, US English will be tried once.");
					}
					manager.GetErrorDescription(	
						hResult,
						1033,
						out errorDescription);
				}
				else
					throw;
			}
			catch
			{
				throw;
			}
			finally
			{
				Marshal.ReleaseComObject(manager);
			}
			if (Tracer.Enabled)
			{
				Tracer.Log("The error description is '{0}'.", errorDescription);
			}

			Tracer.LogExit();
			return errorDescription;
		}
		
		/// <summary>
		/// Adds a file to a job.
		/// </summary>
		/// <param name="remoteFile">The remote file path.</param>
		/// <param name="localFile">The local file path.</param>
		public void AddFile(		
			string remoteFile,
			string localFile)
		{
			Tracer.LogEntrance();
			try
			{
				BackgroundCopyJob.AddFile(remoteFile, localFile);
				if (Tracer.Enabled)
				{
					Tracer.Log("Added remote file '{0}' and local file '{1}'.", 
						remoteFile, 
						localFile);
				}
			}
			catch(COMException ex)
			{
				// Convert the COM exception to a .NET exception, so we can keep a good interface for the developer.
				throw new Exception(GetErrorDescription(ex.ErrorCode), ex);
			}
			catch 
			{
				throw;
			}
			Tracer.LogExit();
		}
		
		/// <summary>
		/// Adds multiple files to a job.
		/// </summary>
		/// <param name="filePairs"><see cref="BitsJobFilePair"/> collection.</param>
		public void AddFiles(BitsJobFilePair[] filePairs)
		{
			Tracer.LogEntrance();
			try
			{
				FileInfo[]		fileInfo		= new FileInfo[filePairs.Length];
				for (int i = 0; i < filePairs.Length; i++)
				{
					fileInfo[i].LocalName	= filePairs[i].LocalFile;
					fileInfo[i].RemoteName	= filePairs[i].RemoteFile;
				}

				BackgroundCopyJob.AddFileSet((uint) fileInfo.Length, fileInfo);
				if (Tracer.Enabled)
				{
					Tracer.Log("Added remote files");
				}
			}
			catch(COMException ex)
			{
				// Convert the COM exception to a .NET exception, so we can keep a good interface for the developer.
				throw new Exception(GetErrorDescription(ex.ErrorCode), ex);
			}
			catch 
			{
				throw;
			}
			Tracer.LogExit();
		}
		
		/// <summary>
		/// Obtains the files that are associated with the job.
		/// </summary>
		/// <returns><see cref="BitsFile"/> collection.</returns>
		public BitsFile[] GetFiles()
		{
			Tracer.LogEntrance();
			IEnumBackgroundCopyFiles enumerator = null;

			backgroundCopyJob.EnumFiles(out enumerator);

			uint count = 0;
			enumerator.GetCount(out count);

			if (Tracer.Enabled)
			{
				Tracer.Log("Number of files are {0}.", count);
			}

			BitsFile[]	bitsFile = new BitsFile[count];

			enumerator.Reset();

			IBackgroundCopyFile backgroundCopyFile;
			uint fileFetched;

			for (int i = 0; i < count; i++)
			{
				enumerator.Next(1, out backgroundCopyFile, out fileFetched);
				bitsFile[i] = new BitsFile(backgroundCopyFile);
			}
			Tracer.LogExit();
			return bitsFile;
		}

		/// <summary>
		/// Cancels the job.
		/// </summary>
		public void Cancel()
		{
			Tracer.LogEntrance();
			try
			{
				BackgroundCopyJob.Cancel();
			}
			catch(COMException ex)
			{
				// Convert the COM exception to a .NET exception, so we can keep a good interface for the developer.
				throw new Exception(GetErrorDescription(ex.ErrorCode), ex);
			}
			catch
			{
				throw;
			}
			Tracer.LogExit();
		}
		
		/// <summary>
		/// Completes the job.
		/// </summary>
		public void Complete()
		{
			Tracer.LogEntrance();
			try
			{
				BackgroundCopyJob.Complete();
			}
			catch(COMException ex)
			{
				// Convert the COM exception to a .NET exception, so we can keep a good interface for the developer.
				throw new Exception(GetErrorDescription(ex.ErrorCode), ex);
			}
			catch
			{
				throw;
			}
			Tracer.LogExit();
		}

		/// <summary>
		/// Starts or continues the job.
		/// </summary>
		public void Resume()
		{
			Tracer.LogEntrance();
			try
			{
				BackgroundCopyJob.Resume();
			}
			catch(COMException ex)
			{
				// Convert the COM exception to a .NET exception, so we can keep a good interface for the developer.
				throw new Exception(GetErrorDescription(ex.ErrorCode), ex);
			}
			catch
			{
				throw;
			}
			Tracer.LogExit();
		}
		
		/// <summary>
		/// Suspends the job.
		/// </summary>
		public void Suspend()
		{
			Tracer.LogEntrance();
			try
			{
				BackgroundCopyJob.Suspend();
			}
			catch(COMException ex)
			{
				// Convert the COM exception to a .NET exception, so we can keep a good interface for the developer.
				throw new Exception(GetErrorDescription(ex.ErrorCode), ex);
			}
			catch
			{
				throw;
			}
			Tracer.LogExit();
		}
		
		/// <summary>
		/// Changes the owner of the job to the current user.
		/// </summary>
		public void TakeOwnership()
		{
			Tracer.LogEntrance();
			try
			{
				BackgroundCopyJob.TakeOwnership();
			}
			catch(COMException ex)
			{
				// Convert the COM exception to a .NET exception, so we can keep a good interface for the developer.
				throw new Exception(GetErrorDescription(ex.ErrorCode), ex);
			}
			catch
			{
				throw;
			}
			Tracer.LogExit();
		}

		/// <summary>
		/// Sets NTLM server credentials of the current user on the job.
		/// </summary>
		/// <remarks>See http://msdn.microsoft.com/library/default.asp?url=/library/en-us/bits/bits/iclientsecurity_copyproxy.asp for details.</remarks>
		public void SetCurrentCredentialsOnJob()
		{
			Tracer.LogEntrance();
			IBackgroundCopyJob2			backgroundCopyJob2			= (IBackgroundCopyJob2)backgroundCopyJob;
			AuthenticationCredentials	authenticationCredentials;

			authenticationCredentials					= new AuthenticationCredentials();
			authenticationCredentials.Target			= BitsAuthenticationTarget.Server;
			authenticationCredentials.Scheme			= BitsAuthenticationScheme.Ntlm;
			authenticationCredentials.Credentials.Basic.Password	= null;
			authenticationCredentials.Credentials.Basic.UserName	= null;

			backgroundCopyJob2.SetCredentials(ref authenticationCredentials);
			Tracer.LogExit();
		}
		#endregion

		#region Public property interface
		/// <summary>
		/// A human readable string.
		/// </summary>
		public string Description
		{
			set
			{
				BackgroundCopyJob.SetDescription(value);
			}
			get
			{
				string result = "";
				BackgroundCopyJob.GetDescription(out result);
				return result;
			}
		}

		/// <summary>
		/// A human readable string.
		/// </summary>
		public string DisplayName
		{
			set
			{
				BackgroundCopyJob.SetDisplayName(value);
			}
			get
			{
				string result = "";
				BackgroundCopyJob.GetDisplayName(out result);
				return result;
			}
		}

		/// <summary>
		/// The job identifier generated by BITS.
		/// </summary>
		public Guid Id
		{
			get
			{
				Guid result = Guid.Empty;
				BackgroundCopyJob.GetId(out result);
				return result;
			}
		}
		
		public BitsJobPriority Priority
		{
			set
			{
				BackgroundCopyJob.SetPriority(value);
			}
			get
			{
				BitsJobPriority	result;
				BackgroundCopyJob.GetPriority(out result);
				return result;
			}
		}
		
		public string Owner
		{
			get
			{
				string			result	= "";
				BackgroundCopyJob.GetOwner(out result);
				return result;
			}
		}
		
		public BitsJobProgress Progress
		{
			get
			{
				BitsJobProgress result = default(BitsJobProgress);
				BackgroundCopyJob.GetProgress(out result);
				return result;
			}
		}
		
		public BitsJobState State
		{
			get
			{
				BitsJobState result= BitsJobState.Queued;
				BackgroundCopyJob.GetState(out result);
				return result;
			}
		}

		private DateTime ConvertNativeTimeToDateTime(uint highDateTime, uint lowDateTime)
		{
			Int64 result = (((Int64) highDateTime) << 32) | lowDateTime  ;
			
			DateTime date = DateTime.FromFileTime(result);
			return date;
		}
		
		public DateTime CreationTime
		{
			get
			{
				BitsJobTimes result = default(BitsJobTimes);
				BackgroundCopyJob.GetTimes(out result);
				return ConvertNativeTimeToDateTime(result.CreationTime.highDateTime, result.CreationTime.lowDateTime);
			}
		}

		public DateTime ModificationTime
		{
			get
			{
				BitsJobTimes result = default(BitsJobTimes);
				BackgroundCopyJob.GetTimes(out result);
				return ConvertNativeTimeToDateTime(result.ModificationTime.highDateTime, result.ModificationTime.lowDateTime);
			}
		}

		public DateTime TransferCompletionTime
		{
			get
			{
				BitsJobTimes result = default(BitsJobTimes);
				BackgroundCopyJob.GetTimes(out result);
				return ConvertNativeTimeToDateTime(result.TransferCompletionTime.highDateTime, result.TransferCompletionTime.lowDateTime);
			}
		}

		public BitsJobType Type
		{
			get
			{
				BitsJobType result;
				BackgroundCopyJob.GetType(out result);
				return result;
			}
		}
		
		public int NumberOfErrors
		{
			get
			{
				uint result = 0; 
				backgroundCopyJob.GetErrorCount (out result); 
				return (int) result;
			}
		}
		
		public int ErrorCode
		{
			get
			{				
				IBackgroundCopyError backgroundCopyError;
				backgroundCopyJob.GetError(out backgroundCopyError);

				BitsErrorContext errorContext;
				int errorCode;
				backgroundCopyError.GetError(out errorContext, out errorCode);

				return errorCode;
			}
		}
		
		public string ErrorDescription
		{
			get
			{
				IBackgroundCopyError backgroundCopyError;
				backgroundCopyJob.GetError(out backgroundCopyError);
				
				string result = "";

				uint languageId = (uint) Thread.CurrentThread.CurrentCulture.LCID;

				try
				{
					backgroundCopyError.GetErrorDescription(languageId, out result);
				}
				catch(COMException ex)
				{
					if (ex.ErrorCode == -2147023081)
					{
						if (Tracer.Enabled)
						{
							Tracer.Log("The specified language does not exist, US English will be tried once.");
						}
						backgroundCopyError.GetErrorDescription(1033, out result);
					}
					else
						throw;
				}
				catch
				{
					throw;
				}
				return result;
			}
		}
		
		public string ErrorContextDescription
		{ 
			get
			{
				IBackgroundCopyError backgroundCopyError;
				backgroundCopyJob.GetError(out backgroundCopyError);

				string result = "";
				uint languageId = (uint) Thread.CurrentThread.CurrentCulture.LCID;

				try
				{
					backgroundCopyError.GetErrorContextDescription(languageId, out result);
				}
				catch(COMException ex)
				{
					if (ex.ErrorCode == -2147023081)
					{
						if (Tracer.Enabled)
						{
							Tracer.Log("The specified language does not exist, US English will be tried once.");
						}
						backgroundCopyError.GetErrorContextDescription(1033, out result);
					}
					else
						throw;
				}
				catch
				{
					throw;

				}
				return result;
			}
		}
		
		public string ErrorLocalFile
		{ 
			get
			{
				IBackgroundCopyError backgroundCopyError;
				backgroundCopyJob.GetError(out backgroundCopyError);
				
				IBackgroundCopyFile backgroundCopyFile;

				backgroundCopyError.GetFile(out backgroundCopyFile);

				string result = "";
				backgroundCopyFile.GetLocalName(out result);
				return result;
			}
		}

		public string ErrorRemoteFile
		{ 
			get
			{
				IBackgroundCopyError backgroundCopyError;				
				backgroundCopyJob.GetError(out backgroundCopyError);
				
				IBackgroundCopyFile backgroundCopyFile;
				backgroundCopyError.GetFile(out backgroundCopyFile);

				string result = "";
				backgroundCopyFile.GetRemoteName(out result);				
				return result;
			}
		}

		/// <summary>
		/// The installed BITS version.
		/// </summary>
		public static BitsVersions BitsVersion
		{
			get
			{
				BitsVersions result = BitsVersions.Version10Or12;
				
				try
				{
					if (Tracer.Enabled)
					{
						Tracer.Log("Check if BITS 2.0 is installed.");
					}
					IBackgroundCopyManager manager;
					manager = (IBackgroundCopyManager)new BackgroundCopyManager2_0();
					result = BitsVersions.Version20;
					Marshal.ReleaseComObject(manager);
				}
				catch(Exception ex)
				{
					if (Tracer.Enabled)
					{
						Tracer.Log("Error when trying to create the BITS 2.0 object: " + ex.ToString());
					}

					try
					{
						if (Tracer.Enabled)
						{
							Tracer.Log("Check if BITS 1.5 is installed.");
						}
						IBackgroundCopyManager manager;
						manager = (IBackgroundCopyManager)new BackgroundCopyManager1_5();
						result = BitsVersions.Version15;
						Marshal.ReleaseComObject(manager);
					}
					catch(Exception ex2)
					{
						if (Tracer.Enabled)
						{
							Tracer.Log("Error when trying to create the BITS 1.5 object: " + ex2.ToString());
						}

						try
						{
							if (Tracer.Enabled)
							{
								Tracer.Log("Check if BITS 1.0 or 1.2 is installed.");
							}
							IBackgroundCopyManager manager;
							manager = (IBackgroundCopyManager)new BackgroundCopyManager();
							result = BitsVersions.Version10Or12;
							Marshal.ReleaseComObject(manager);
						}
						catch(Exception ex3)
						{
							if (Tracer.Enabled)
							{
								Tracer.Log("Error when trying to create the BITS 1.0/1.2 object: " + ex3.ToString());
							}
							result = BitsVersions.None;
						}
					}
				}

				if (Tracer.Enabled)
				{
					Tracer.Log("The BITS version is {0}", result.ToString());
				}

				return result;
			}
		}
		#endregion

		#region IDisposable Members

		#region Dispose(bool disposing)
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) below.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed && backgroundCopyJob != null)
			{ 
				Marshal.ReleaseComObject(backgroundCopyJob);
				backgroundCopyJob = null;
			}
			disposed = true;
		}
		#endregion

		~BitsJob()
		{
			Dispose(false);
		}

		#endregion
	}
}
