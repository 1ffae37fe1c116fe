/*
 * Shows error, warning, information, question, retry and task-dialog prompts, all titled with
 * Utility.GetApplicationTitle(). Overloads that take a DependencyObject look up its window with
 * Utility.GetWindow and run the dialog synchronously on that window's dispatcher. There the window
 * is the owner only while it is loaded and visible; otherwise, or when no window is found, they
 * call the ownerless overload. Exceptions inside the methods' try blocks are logged through Log,
 * and the methods then return false or OverwriteType.eCancel. The overwrite dialog reads and
 * writes the shared Setting.RegSettingData.IsApplyToAll flag, so one answer carries over to the
 * next prompt.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace ObmeLix.Common
{
	/// <summary>
	/// メッセージボックス表示クラス
	/// </summary>
	public static class Message
	{
		/// <summary>
		/// エラーメッセージを表示
		/// </summary>
		public static void ShowError(string message)
		{
			try
			{
				MessageBox.Show(message, Utility.GetApplicationTitle(), MessageBoxButton.OK, MessageBoxImage.Hand);
				// The message is logged only after the blocking box closes; if Show throws, only
				// the exception text is logged.
				Log.WriteLine(message);
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// エラーメッセージを表示
		/// </summary>
		public static void ShowError(IntPtr hWnd, string message)
		{
			try
			{
				// The WPF icon enum value is cast and passed as the native style flags, and the
				// given handle becomes the owner.
				Native.MessageBox(
					hWnd,
					message,
					Utility.GetApplicationTitle(),
					(uint)System.Windows.MessageBoxImage.Hand);
				Log.WriteLine(message);
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// エラーメッセージを表示
		/// </summary>
		public static void ShowError(DependencyObject uictrl, string message)
		{
			try
			{
				// When no window is found, the ownerless overload is used instead.
				var window = Utility.GetWindow(uictrl);
				if (window == null)
				{
					ShowError(message);
					return;
				}

				// Invoke is synchronous, so a caller on a worker thread blocks until the dialog is
				// dismissed.
				window.Dispatcher.Invoke(() =>
				{
					if (window.IsLoaded && window.IsVisible)
					{
						MessageBox.Show(window, message, Utility.GetApplicationTitle(), MessageBoxButton.OK, MessageBoxImage.Hand);
					}
					else
					{
						// This ownerless call logs the message itself, so in this case it is
						// logged again after Invoke returns.
						ShowError(message);
					}
				});
				// Logging happens after the dialog has closed, because Invoke waits for the lambda
				// to finish.
				Log.WriteLine(message);
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// エラーメッセージを表示
		/// </summary>
		public static void ShowError(DependencyObject uictrl, Exception ex)
		{
			// Only the exception's Message text is shown and logged, not its type or stack trace.
			ShowError(uictrl, ex.Message);
		}

		/// <summary>
		/// 警告メッセージを表示
		/// </summary>
		public static void ShowWarning(string message)
		{
			try
			{
				// Warnings are not logged, and any exception here is swallowed without a trace.
				MessageBox.Show(message, Utility.GetApplicationTitle(), MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			catch
			{
			}
		}

		/// <summary>
		/// 警告メッセージを表示
		/// </summary>
		public static void ShowWarning(DependencyObject uictrl, string message)
		{
			try
			{
				var window = Utility.GetWindow(uictrl);
				if (window == null)
				{
					ShowWarning(message);
					return;
				}

				window.Dispatcher.Invoke(() =>
				{
					if (window.IsLoaded && window.IsVisible)
					{
						MessageBox.Show(window, message, Utility.GetApplicationTitle(), MessageBoxButton.OK, MessageBoxImage.Warning);
					}
					else
					{
						ShowWarning(message);
					}
				});
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// 再実行確認メッセージを表示
		/// </summary>
		public static bool ShowRetry(string message)
		{
			try
			{
				// WinForms MessageBox is used because the WPF MessageBoxButton enum has no
				// RetryCancel choice; only Retry yields true, while Cancel or an exception yields
				// false.
				return System.Windows.Forms.MessageBox.Show(
					message, Utility.GetApplicationTitle(), System.Windows.Forms.MessageBoxButtons.RetryCancel, System.Windows.Forms.MessageBoxIcon.Error) == System.Windows.Forms.DialogResult.Retry;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// 再実行確認メッセージを表示
		/// </summary>
		public static bool ShowRetry(DependencyObject uictrl, string message)
		{
			try
			{
				var window = Utility.GetWindow(uictrl);
				if (window == null)
				{
					return ShowRetry(message);
				}

				// The lambda assigns this captured local, which is safe to read after Invoke
				// because Invoke returns only when the lambda has run.
				var ret = false;
				window.Dispatcher.Invoke(() =>
				{
					if (window.IsLoaded && window.IsVisible)
					{
						// The WPF window is wrapped in WPF32Window so it can be passed as the
						// WinForms owner argument.
						ret = System.Windows.Forms.MessageBox.Show(new WPF32Window(window),
							message, Utility.GetApplicationTitle(), System.Windows.Forms.MessageBoxButtons.RetryCancel, System.Windows.Forms.MessageBoxIcon.Error) == System.Windows.Forms.DialogResult.Retry;
					}
					else
					{
						ret = ShowRetry(message);
					}
				});
				return ret;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// 再実行確認メッセージを表示
		/// </summary>
		public static bool? ShowRetrySkip(string message)
		{
			try
			{
				// This is a three-way answer: Retry maps to true, Ignore to null (skip), and Abort
				// to false.
				var ret = System.Windows.Forms.MessageBox.Show(message, Utility.GetApplicationTitle(), System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore, System.Windows.Forms.MessageBoxIcon.Error);
				if (ret == System.Windows.Forms.DialogResult.Retry)
				{
					return true;
				}
				else if (ret == System.Windows.Forms.DialogResult.Ignore)
				{
					return null;
				}
				else
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				// An exception returns false (abort), never null, so callers read null only when
				// Ignore was really chosen.
				Log.WriteLine(ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// 再実行確認メッセージを表示
		/// </summary>
		public static bool? ShowRetrySkip(DependencyObject uictrl, string message)
		{
			try
			{
				var window = Utility.GetWindow(uictrl);
				if (window == null)
				{
					return ShowRetrySkip(message);
				}

				// Every branch of the lambda overwrites this initial null; if Invoke throws, the
				// catch returns false instead.
				bool? ret = null;
				window.Dispatcher.Invoke(() =>
				{
					if (window.IsLoaded && window.IsVisible)
					{
						var dlgret = System.Windows.Forms.MessageBox.Show(new WPF32Window(window),
							message, Utility.GetApplicationTitle(), System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore, System.Windows.Forms.MessageBoxIcon.Error);
						if (dlgret == System.Windows.Forms.DialogResult.Retry)
						{
							ret = true;
						}
						else if (dlgret == System.Windows.Forms.DialogResult.Ignore)
						{
							ret = null;
						}
						else
						{
							ret = false;
						}
					}
					else
					{
						ret = ShowRetrySkip(message);
					}
				});
				return ret;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// 情報メッセージを表示
		/// </summary>
		public static void ShowInfomation(string message)
		{
			try
			{
				MessageBox.Show(message, Utility.GetApplicationTitle(), MessageBoxButton.OK, MessageBoxImage.Information);
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// 情報メッセージを表示
		/// </summary>
		public static void ShowInfomation(DependencyObject uictrl, string message)
		{
			try
			{
				var window = Utility.GetWindow(uictrl);
				if (window == null)
				{
					ShowInfomation(message);
					return;
				}

				window.Dispatcher.Invoke(() =>
				{
					if (window.IsLoaded && window.IsVisible)
					{
						MessageBox.Show(window, message, Utility.GetApplicationTitle(), MessageBoxButton.OK, MessageBoxImage.Information);
					}
					else
					{
						ShowInfomation(message);
					}
				});
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// はい-いいえのボタンの質問メッセージを表示
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="defaultYes">デフォルトでYESにフォーカスする場合はtrue、NOにフォーカスする場合はfalse</param>
		/// <returns>YESが選択された場合に、trueを返す</returns>
		/// <remarks>デフォルト引数なのは、旧MessageBoxとの互換性のため</remarks>
		public static bool ShowQuestion(string message, bool defaultYes = true)
		{
			try
			{
				// defaultYes picks the focused button; an exception returns false without logging.
				return MessageBox.Show(message, Utility.GetApplicationTitle(), MessageBoxButton.YesNo, MessageBoxImage.Question, defaultYes ? MessageBoxResult.Yes : MessageBoxResult.No) == MessageBoxResult.Yes;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// はい-いいえのボタンの質問メッセージを表示
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="defaultYes">デフォルトでYESにフォーカスする場合はtrue、NOにフォーカスする場合はfalse</param>
		/// <returns>YESが選択された場合に、trueを返す</returns>
		/// <remarks>デフォルト引数なのは、旧MessageBoxとの互換性のため</remarks>
		public static bool ShowQuestion(DependencyObject uictrl, string message, bool defaultYes = true)
		{
			try
			{
				var window = Utility.GetWindow(uictrl);
				if (window == null)
				{
					return ShowQuestion(message, defaultYes);
				}

				var ret = false;
				window.Dispatcher.Invoke(() =>
				{
					if (window.IsLoaded && window.IsVisible)
					{
						ret = MessageBox.Show(window, message, Utility.GetApplicationTitle(), MessageBoxButton.YesNo, MessageBoxImage.Question, defaultYes ? MessageBoxResult.Yes : MessageBoxResult.No) == MessageBoxResult.Yes;
					}
					else
					{
						ret = ShowQuestion(message, defaultYes);
					}
				});
				return ret;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// This overload converts the control into an owner handle with Utility.GetWindowHandle, or
		/// uses IntPtr.Zero when there is no usable window.
		/// </summary>
		public static bool ShowShieldQuestion(DependencyObject uictrl, string insttext, string msgtext, string footertext, string yestext, string notext)
		{
			var ret = false;
			try
			{
				var window = Utility.GetWindow(uictrl);
				if (window == null)
				{
					ret = ShowShieldQuestion(IntPtr.Zero, insttext, msgtext, footertext, yestext, notext);
				}
				else 
				{
					window.Dispatcher.Invoke(() =>
					{
						if (window.IsLoaded && window.IsVisible)
						{
							ret = ShowShieldQuestion(Utility.GetWindowHandle(uictrl), insttext, msgtext, footertext, yestext, notext);
						}
						else
						{
							ret = ShowShieldQuestion(IntPtr.Zero, insttext, msgtext, footertext, yestext, notext);
						}
					});
				}
				return ret;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return false;
			}
		}

		public static bool ShowShieldQuestion(IntPtr hwnd, string insttext, string msgtext, string footertext, string yestext, string notext)
		{
			var result = false;
			try
			{
				// The dialog has two command links, Yes as the default and No, and each click
				// handler stores its answer before closing.
				using (var dialog = new Microsoft.WindowsAPICodePack.Dialogs.TaskDialog())
				{
					dialog.OwnerWindowHandle = hwnd;
					dialog.Caption = Utility.GetApplicationTitle();
					dialog.InstructionText = insttext;
					dialog.Text = msgtext;
					dialog.Icon = Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardIcon.Shield;
					var option = new Microsoft.WindowsAPICodePack.Dialogs.TaskDialogCommandLink("Yes", yestext)
					{
						Default = true
					};
					option.Click += (s, evt) => 
					{
						result = true;
						dialog.Close();
					};
					dialog.Controls.Add(option);
					option = new Microsoft.WindowsAPICodePack.Dialogs.TaskDialogCommandLink("No", notext);
					option.Click += (s, evt) =>
					{
						result = false;
						dialog.Close();
					};
					dialog.Controls.Add(option);
					// The footer and its warning icon appear only when footer text is given.
					if (!string.IsNullOrEmpty(footertext))
					{
						dialog.FooterText = footertext;
						dialog.FooterIcon = Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardIcon.Warning;
					}
					// Closing the dialog any other way than through a command link returns
					// something other than CustomButtonClicked, and this forces false.
					var ret = dialog.Show();
					if (ret != Microsoft.WindowsAPICodePack.Dialogs.TaskDialogResult.CustomButtonClicked)
					{
						result = false;
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				// Unlike most methods here, a failure also shows an error box besides logging.
				ShowError(ex.Message);
			}
			return result;
		}

		/// <summary>
		/// 作業ファイル上書き確認ダイアログ
		/// </summary>
		public static OverwriteType ShowQuestionOverwriteFile(DependencyObject uictrl, string message)
		{
			// The initial eCancel is what remains if no branch assigns ret.
			var ret = OverwriteType.eCancel;
			try
			{
				var window = Utility.GetWindow(uictrl);
				if (window == null)
				{
					ret = ShowQuestionOverwriteFile(IntPtr.Zero, message);
				}
				else
				{
					window.Dispatcher.Invoke(() =>
					{
						if (window.IsLoaded && window.IsVisible)
						{
							ret = ShowQuestionOverwriteFile(Utility.GetWindowHandle(uictrl), message);
						}
						else
						{
							ret = ShowQuestionOverwriteFile(IntPtr.Zero, message);
						}
					});
				}
				return ret;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return OverwriteType.eCancel;
			}
		}

		/// <summary>
		/// 作業ファイル上書き確認ダイアログ
		/// </summary>
		public static OverwriteType ShowQuestionOverwriteFile(IntPtr hwnd, string message)
		{
			var result = OverwriteType.eCancel;
			try
			{
				using (var dialog = new Microsoft.WindowsAPICodePack.Dialogs.TaskDialog())
				{
					dialog.OwnerWindowHandle = hwnd;
					dialog.Caption = Utility.GetApplicationTitle();
					dialog.InstructionText = "作業ファイルの上書き確認";
					dialog.Text = message;
					dialog.Icon = Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardIcon.Warning;
					// Overwrite and Skip are command links, and Skip is the default so that
					// pressing Enter does not overwrite.
					var option = new Microsoft.WindowsAPICodePack.Dialogs.TaskDialogCommandLink("Overwrite", "作業ファイルを上書きする");
					option.Click += (s, evt) =>
					{
						result = OverwriteType.eOverwrite;
						dialog.Close();
					};
					dialog.Controls.Add(option);
					option = new Microsoft.WindowsAPICodePack.Dialogs.TaskDialogCommandLink("Skip", "上書きしない")
					{
						Default = true
					};
					option.Click += (s, evt) =>
					{
						result = OverwriteType.eSkip;
						dialog.Close();
					};
					dialog.Controls.Add(option);
					dialog.FooterCheckBoxText = "全ての項目にこのアクションを実行します";
					// The footer checkbox starts from the stored apply-to-all setting.
					dialog.FooterCheckBoxChecked = Setting.RegSettingData.IsApplyToAll;
					var ret = dialog.Show();
					if (ret != Microsoft.WindowsAPICodePack.Dialogs.TaskDialogResult.CustomButtonClicked)
					{
						result = OverwriteType.eCancel;
					}
					else
					{
						if (dialog.FooterCheckBoxChecked.GetValueOrDefault(false))
						{
							// OverwriteType is combined as flags here; for example, Skip with the
							// box checked returns eSkip | eAll.
							result |= OverwriteType.eAll;
						}

						// The setting is saved only after a command-link click, so cancelling
						// leaves the stored checkbox state unchanged.
						Setting.RegSettingData.IsApplyToAll = result.HasFlag(OverwriteType.eAll);
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				ShowError(ex.Message);
			}
			return result;
		}

		/// <summary>
		/// チェックイン確認ダイアログ
		/// </summary>
		public static CheckinType ShowQuestionCheckinFile(IntPtr hwnd, string message)
		{
			// The result stays eCancel unless the single command link is clicked; the Cancel
			// button and closing the dialog both leave it, and the value returned by Show is
			// ignored.
			var result = CheckinType.eCancel;
			try
			{
				using (var dialog = new Microsoft.WindowsAPICodePack.Dialogs.TaskDialog())
				{
					dialog.OwnerWindowHandle = hwnd;
					dialog.Caption = Utility.GetApplicationTitle();
					dialog.InstructionText = "チェックイン実行前の確認";
					dialog.Text = message;
					dialog.Icon = Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardIcon.Warning;
					dialog.StandardButtons = Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Cancel;
					var option = new Microsoft.WindowsAPICodePack.Dialogs.TaskDialogCommandLink("Overwrite", "作業ファイルを保存してチェックインする")
					{
						Default = true
					};
					option.Click += (s, evt) =>
					{
						result = CheckinType.eOverwrite;
						dialog.Close();
					};
					dialog.Controls.Add(option);
					dialog.Show();
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				ShowError(ex.Message);
			}
			return result;
		}
	}
}
