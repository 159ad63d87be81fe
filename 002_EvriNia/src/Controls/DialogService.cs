/*
 * Wraps the Windows Forms file and folder pickers and the application's InfoDialog and FatalDialog
 * in methods that return plain values. The image, video and executable pickers build a localized
 * filter from their extension constants. Every file picker goes through OpenFileDialogInner, which
 * shows the dialog modally and returns the chosen path, or null when the user cancels. The message
 * methods set Message and an optional Title, then block in ShowDialog until the dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using EvriNia.Controls.Dialog;
using EvriNia.Properties;
using alroVel;
using Timer = System.Windows.Forms.Timer;

namespace EvriNia.Controls
{
	public class DialogService
	{
		private const string IMAGE_EXTENSIONS = "*.png;*.jpg;*.jpeg;*.gif";
		private const string VIDEO_EXTENSIONS = "*.avi;*.wmv;*.mp4;*.mkv;*.flv;*.mov;*.mpeg";
		private const string EXE_EXTENSIONS = "*.exe;*.bat";


		public string OpenImageDialog()
		{
			// Filter takes description and pattern pairs separated by '|', so this yields four
			// parts: the image label, the pattern list, the all-files label and *.*.
			var filter = string.Format("{0}|{1}|{2}|*.*", Resources.dlgFilterImageFiles, IMAGE_EXTENSIONS, Resources.dlgFilterAllFiles);
			var title = Resources.dlgChooseImageFile;

			return OpenFileDialogInner(filter, title);
		}

		public string OpenVideoDialog(string fileName = null)
		{
			var filter = string.Format("{0}|{1}|{2}|*.*", Resources.dlgFilterVideoFiles, VIDEO_EXTENSIONS, Resources.dlgFilterAllFiles);
			var title = Resources.dlgChooseVideoFile;

			return OpenFileDialogInner(filter, title, null, fileName);
		}

		public string OpenExeDialog()
		{
			var filter = string.Format("{0}|{1}|{2}|*.*", Resources.dlgFilterExeFiles, EXE_EXTENSIONS, Resources.dlgFilterAllFiles);
			var title = Resources.dlgChooseExeFile;

			return OpenFileDialogInner(filter, title);
		}

		public string OpenFileDialog(string filter, string title = null, string initialDirectory = null)
		{
			filter = StringHelper.NullToEmpty(filter);
			// Appends an all-files entry unless the caller already ended with one, adding a
			// separator only between entries. For example, "Text|*.txt" gains "|", the all-files
			// label and "|*.*", while an empty filter becomes just the all-files pair.
			if (!filter.EndsWith("*.*"))
			{
				if (filter.Length > 0 && !filter.EndsWith("|")) filter += "|";
				filter += Resources.dlgFilterAllFiles + "|*.*";
			}

			if (string.IsNullOrEmpty(title)) title = Resources.dlgChooseFile;

			return OpenFileDialogInner(filter, title, initialDirectory);
		}

		public string OpenFolderDialog(string initialDirectory = null)
		{
			using (FolderBrowserDialog dialog = new FolderBrowserDialog())
			{
				dialog.SelectedPath = initialDirectory;

				if (dialog.ShowDialog() == DialogResult.OK)
				{
					return dialog.SelectedPath;
				}
			}

			return null;
		}


		public void ShowOkDialog(object message, string title = null)
		{
			var dialog = new InfoDialog(new[] {"OK"});

			dialog.Message = message;
			if (!String.IsNullOrEmpty(title)) dialog.Title = title;

			dialog.ShowDialog();
		}

		public bool ShowYesNoDialog(object message, string title = null)
		{
			var yes = EvriNia.Properties.Resources.btnYes;
			var no = EvriNia.Properties.Resources.btnNo;
			var dialog = new InfoDialog(new[] { yes, no });

			dialog.Message = message;
			if (!String.IsNullOrEmpty(title)) dialog.Title = title;

			var dialogResult = dialog.ShowDialogWithResult();

			// True only when the dialog result equals the localized Yes label; any other result
			// gives false.
			return Equals(yes, dialogResult);
		}

		public string ShowMessageDialog(string[] buttons, object message, string title = null)
		{
			var dialog = new InfoDialog(buttons);
			dialog.Message = message;
			if (!String.IsNullOrEmpty(title)) dialog.Title = title;

			return (string) dialog.ShowDialogWithResult();
		}

		public void ShowFatalDialog(object message, string title = null, bool continueVisible = true)
		{
			var dialog = new FatalDialog();
			dialog.Message = message;
			if (!String.IsNullOrEmpty(title)) dialog.Title = title;
			dialog.ContinueVisible = continueVisible;

			dialog.ShowDialog();
		}

		#region Helpers

		private static string OpenFileDialogInner(string filter, string title, string initialDirectory = null, string fileName = null)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.CheckFileExists = true;
				dialog.Filter = filter;
				dialog.Title = title;
				dialog.InitialDirectory = initialDirectory;
				dialog.FileName = fileName;
				if (!String.IsNullOrEmpty(fileName))
				{
					// Move cursor to the end of a preset file name for better visibility
					OpenFileDialogLongNameHack().Start();
				}

				if (dialog.ShowDialog() == DialogResult.OK)
				{
					return dialog.FileName;
				}
			}

			return null;
		}

		/// <summary>
		/// One-shot timer: it is started before the modal ShowDialog, whose message loop lets it
		/// tick about 100 ms later while the dialog is open. It then sends Home and Shift+End to
		/// the focused window and stops itself.
		/// </summary>
		private static Timer OpenFileDialogLongNameHack()
		{
			var timer = new Timer();
			timer.Interval = 100;
			timer.Tick += (s, e) =>
			{
				SendKeys.SendWait("{HOME}+{END}");
				timer.Stop();
			};

			return timer;
		}
		#endregion
	}
}
