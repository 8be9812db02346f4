// Tests for DalnoVik's Tracer (Diagnostics/Tracer.CS) writing its trace file.
using System;
using System.IO;
using DalnoVik.Diagnostics;
using Xunit;

namespace ActiveDirectoryJanitor.Tests
{
	/// <summary>
	/// Each test gets its own temp file; Dispose switches tracing off and deletes the file.
	/// </summary>
	public class LibraryTracerTests : IDisposable
	{
		readonly string file = Path.GetTempFileName();

		public void Dispose()
		{
			Tracer.InitializeTracing(false, "");
			File.Delete(file);
		}

		[Fact]
		public void CallsAreWrittenIndentedBetweenEntranceAndExit()
		{
			// ClearIndentation resets the indentation so a depth left by another trace does not
			// shift these lines.
			Tracer.InitializeTracing(true, file, true);
			Tracer.ClearIndentation();

			Tracer.LogEntrance();
			// The CRLF in the message becomes "| " on one line, so three lines result. The middle
			// line is indented two spaces between entrance and exit.
			Tracer.Log("line {0}\r\nnext", 1);
			Tracer.LogExit();

			string[] lines = File.ReadAllLines(file);
			Assert.Equal(3, lines.Length);
			Assert.EndsWith("\tActiveDirectoryJanitor.Tests: ---> LibraryTracerTests.CallsAreWrittenIndentedBetweenEntranceAndExit", lines[0]);
			Assert.EndsWith("\t  ActiveDirectoryJanitor.Tests: line 1| next", lines[1]);
			Assert.EndsWith("\tActiveDirectoryJanitor.Tests: <--- LibraryTracerTests.CallsAreWrittenIndentedBetweenEntranceAndExit", lines[2]);
		}

		[Fact]
		public void DisabledTracingClearsTheFileAndWritesNothing()
		{
			// With tracing off, the third argument removes the existing temp file, and the Log
			// call writes none.
			Tracer.InitializeTracing(false, file, true);

			Tracer.Log("hidden");

			Assert.False(File.Exists(file));
		}
	}
}
