/*
 * Extends the language service view filter so that the Insert Snippet and Surround With commands
 * open the snippet browser. Both commands are reported as enabled, and other commands go to the
 * base class.
 */
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;
using System;

using Microsoft.VisualStudio;
using Guid = System.Guid;

namespace com.quavanex.alsavel.codegen.Infra
{
    class VSDViewFilter : ViewFilter
    {
        public VSDViewFilter(CodeWindowManager mgr, IVsTextView view)
            : base(mgr, view)
        {
        }

        /// <summary>
        /// Both snippet commands are reported as supported and enabled here; every other command
        /// falls through to the base status logic.
        /// </summary>
        protected override int QueryCommandStatus(ref Guid guidCmdGroup, uint nCmdId)
        {
            if (guidCmdGroup == VSConstants.VSStd2K)
            {
                if (nCmdId == (uint)VSConstants.VSStd2KCmdID.INSERTSNIPPET
                    || nCmdId == (uint)VSConstants.VSStd2KCmdID.SURROUNDWITH)
                {
                    return (int)(OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED);
                }
            }

			return base.QueryCommandStatus(ref guidCmdGroup, nCmdId);
        }

        /// <summary>
        /// The base class gets the first chance at each command, so this code sees only commands
        /// that the base class left unhandled.
        /// </summary>
        public override bool HandlePreExec(ref Guid guidCmdGroup, uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            // Returns true when the base class handled the command.
            if (base.HandlePreExec(ref guidCmdGroup, nCmdId, nCmdexecopt, pvaIn, pvaOut))
            {
                return true;
            }

            // No need to specifiy MenuId...
            if (guidCmdGroup == VSConstants.VSStd2K)
            {
                if (nCmdId == (uint)VSConstants.VSStd2KCmdID.INSERTSNIPPET
                    || nCmdId == (uint)VSConstants.VSStd2KCmdID.SURROUNDWITH)
                {
                    ExpansionProvider provider = GetExpansionProvider();

                    // The browser opens only when both a view and an expansion provider exist,
                    // titled "MTL Snippet:".
                    if (TextView != null && provider != null)
                        provider.DisplayExpansionBrowser(TextView, "MTL Snippet:", null, false, null, false);

                    // Returns true even when the browser could not open, so the command counts as
                    // handled.
                    return true;
                }
            }
            return false;
        }
    }
}
