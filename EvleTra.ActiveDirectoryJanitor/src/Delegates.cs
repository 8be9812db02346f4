/*
 * Declares the callback signatures used between scan, import, version, ad and UI code. AdManager,
 * for example, wraps FormMain's ShowAdPanel and HideAdPanel in ShowAdDelegate and passes them to
 * Invoke on the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalnoVik.Net.ActiveDirectory;

namespace EvleTra.ActiveDirectoryJanitor
{
	internal delegate void ComputerCompleted(ScanObjectRow row);

	internal delegate void NotifyRegistration();

	internal delegate void OnAdsRetrieved(string ads, string message);

	internal delegate void OnFileImportCompleted();

	internal delegate void OnNewVersion(VersionInfo newVersion, bool silent, Exception e);

	internal delegate void OnObjectImported(AdObjectName obj, ListView lsvSelected, OnFileImportCompleted onFileImportCompleted, ProgressBar progFileImport);

	internal delegate bool OnSelectPanel(ChildPanel pnl);

	internal delegate void ScanCompletedDelegate();

	/// <summary>
	/// Grid cell updates address the cell by column name and row index.
	/// </summary>
	internal delegate void SetCellBackgroundImageDelegate(string colName, int row, Bitmap image);

	internal delegate void SetCellValueDelegate(string colName, int row, object value);

	internal delegate void ShowAdDelegate();
}
