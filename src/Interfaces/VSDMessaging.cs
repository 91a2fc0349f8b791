/*
 * Shows modal message boxes, all under one caption, for information, errors, unexpected failures
 * and yes/no questions. The catalog variants fetch their text through VSDGlobalResourceHandler and
 * format it before showing it.
 */
using System;
using System.Windows.Forms;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// Message boxes shown to the user.
  /// </summary>
  public static class VSDMessaging
  {
    private const string _caption = "CodeGenPlatform";

    public static void ShowMessage(string iMessage)
    {
      MessageBox.Show(iMessage, _caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    public static void ShowErrorMessage(string iMessage)
    {
      MessageBox.Show(iMessage, _caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    /// <summary>
    /// Shows an unexpected exception with the internal error text.
    /// </summary>
    public static void ShowFailureMessage(Exception iException)
    {
      // The internal error text comes first and the exception message follows on a new line. If
      // the catalog lacks the key, null concatenates as empty, leaving only the newline and the
      // message.
      ShowErrorMessage(VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "InternalErrorOccured") + Environment.NewLine + iException.Message);
    }

    /// <summary>
    /// Shows a catalog message whose {0} is replaced by the argument.
    /// </summary>
    public static void ShowNLSMessage(string iCatalog, string iKey, string iArgument)
    {
      // When the catalog has no such key, GetMessage returns null and string.Format throws
      // ArgumentNullException before any box is shown.
      ShowMessage(string.Format(VSDGlobalResourceHandler.GetMessage(iCatalog, iKey), iArgument));
    }

    public static void ShowNLSErrorMessage(string iCatalog, string iKey, string iArgument)
    {
      ShowErrorMessage(string.Format(VSDGlobalResourceHandler.GetMessage(iCatalog, iKey), iArgument));
    }

    public static DialogResult ShowYesNoMessage(string iMessage, DialogResult iDefaultResult)
    {
      // Only No selects the second button; any other default, Yes included, focuses the first.
      MessageBoxDefaultButton vDefaultButton = (iDefaultResult == DialogResult.No) ? MessageBoxDefaultButton.Button2 : MessageBoxDefaultButton.Button1;
      return MessageBox.Show(iMessage, _caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, vDefaultButton);
    }
  }
}
