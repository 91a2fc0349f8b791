/*
 * Publishes a set of items to the Visual Studio toolbox and later takes them back out. The
 * controller registers a data provider with the toolbox. It wraps each item's data in an OLE data
 * object stored under the VSDDataObject type and adds that object under the item's category. It
 * remembers every object and each distinct category it added. Releasing unregisters the provider,
 * removes those objects and deletes each remembered category tab that is left empty. The provider
 * answers toolbox queries by reading the VSDToolboxItem found in the Tag of that stored data.
 */
using com.quavanex.alsavel.codegen.Infra.Interfaces;
using com.quavanex.alsavel.codegen.Infra.Tools;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.VisualStudio;

using IServiceProvider = System.IServiceProvider;
using OleConstants = Microsoft.VisualStudio.OLE.Interop.Constants;
using VsShell = Microsoft.VisualStudio.Shell.Interop.SVsShell;
using VsConstants = Microsoft.VisualStudio.VSConstants;

namespace com.quavanex.alsavel.codegen.Infra
{
    public class VSDToolboxController
    {
        /// <summary>
        /// Data objects added by the last insert; null before the first insert and after a release,
        /// which makes ReleaseToolboxElements return at once.
        /// </summary>
        private List<IDataObject> _curToolboxItems;
        /// <summary>
        /// Distinct category names in first-seen order; items in categories A, B, A give [A, B], so
        /// each tab is checked once on release.
        /// </summary>
        private List<string> _categoriesUsed;
        private ServiceProvider _serviceProvider;
        /// <summary>
        /// Cookie returned by RegisterDataProvider; UnregisterDataProvider needs it to detach the
        /// same provider.
        /// </summary>
        uint tbRegisterCookie;

        internal VSDToolboxController()
        {
            // A null provider makes a release before any insert return immediately.
            _serviceProvider = null;
        }

        internal void InsertToolboxElements(VSDToolboxItem[] iItems, ServiceProvider iServiceProvider)
        {
            // Releasing first lets repeated calls replace the previous set instead of leaving the
            // earlier provider and items registered.
            ReleaseToolboxElements();

            // Must be assigned before GetVSService is called, since that method reads this field.
            _serviceProvider = iServiceProvider;

            // Get toolbox and register our own data provider.
            IVsToolbox toolbox = (IVsToolbox)GetVSService(typeof(SVsToolbox));

            var vbDataProvider = new VSDToolboxDataProvider();

            toolbox.RegisterDataProvider(vbDataProvider, out tbRegisterCookie);

            // Insert toolbox elements
            _curToolboxItems = new List<IDataObject>();
            _categoriesUsed = new List<string>();

            // A null array still registers the provider and leaves empty lists, so a later release
            // still unregisters it.
            if (iItems != null)
            {
                foreach (VSDToolboxItem dsToolboxItem in iItems)
                {
                    // Create a OleDataObject instance that holds our toolbox element data.
                    OleDataObject oleDataObj = new OleDataObject();

                    // The provider later reads this entry back by the same type key to find the
                    // VSDToolboxItem in its Tag.
                    oleDataObj.SetData(typeof(VSDDataObject), dsToolboxItem.Data);

                    TBXITEMINFO[] itemInfo = new TBXITEMINFO[1];

                    itemInfo[0].bstrText = dsToolboxItem.Name;
                    itemInfo[0].hBmp = dsToolboxItem.IconPtr;
                    itemInfo[0].clrTransparent = dsToolboxItem.TranparentColor;
                    // Do not add flag for importance for now 
                    itemInfo[0].dwFlags = 0;

                    // Insert items...
                    toolbox.AddItem(oleDataObj, itemInfo, dsToolboxItem.Category);

                    // The same instance is kept so it can be passed back to RemoveItem on release.
                    _curToolboxItems.Add(oleDataObj);

                    // Adding only unseen names keeps the category list free of duplicates.
                    if (!_categoriesUsed.Contains(dsToolboxItem.Category))
                    {
                        _categoriesUsed.Add(dsToolboxItem.Category);
                    }
                }
            }

            toolbox.SelectItem(null);
        }

        internal void ReleaseToolboxElements()
        {
            // Nothing to undo before the first insert or after an earlier release, because both
            // fields are set to null at the end of a release.
            if (_serviceProvider == null) return;

            if (_curToolboxItems == null) return;

            // Get toolbox and release the data provider.
            IVsToolbox toolbox = (IVsToolbox)GetVSService(typeof(SVsToolbox));

            toolbox.UnregisterDataProvider(tbRegisterCookie);

            // Get rid of the toolbox elements we won't need now...
            foreach (var o in _curToolboxItems)
            {
                toolbox.RemoveItem(o);
            }

            _curToolboxItems.Clear();
            _curToolboxItems = null;

            // unregister the different categories defined
            foreach (string itemCat in _categoriesUsed)
            {
                // Check all tabs and remove empty tabs at the end
                IEnumToolboxItems enumItems = null;
                // Fetching a single item is enough to tell whether the tab still holds anything,
                // including items that other sources added.
                toolbox.EnumItems(itemCat, out enumItems);
                if (enumItems != null)
                {
                    IDataObject[] items = new IDataObject[1];
                    uint pceltFetched = 0;
                    enumItems.Next(1, items, out pceltFetched);

                    // A tab that still has an item is kept. A tab with no item, or one whose
                    // enumerator came back null, is removed.
                    if (pceltFetched > 0)
                        continue;
                }

                toolbox.RemoveTab(itemCat);
            }

            _categoriesUsed.Clear();
            _categoriesUsed = null;

            // With the provider cleared, GetVSService cannot be used until the next insert.
            _serviceProvider = null;
        }

        /// <summary>
        /// Valid only between InsertToolboxElements and ReleaseToolboxElements; outside that window
        /// _serviceProvider is null and the call throws NullReferenceException.
        /// </summary>
        public object GetVSService(Type serviceType)
        {
            return _serviceProvider.GetService(serviceType);
        }
    }



    /// <summary>
    /// Answers the toolbox's questions about the data objects the controller added, identifying
    /// them through the VSDToolboxItem stored in their VSDDataObject.
    /// </summary>
    class VSDToolboxDataProvider : IVsToolboxDataProvider, IVsToolboxDataProvider2
    {
        public VSDToolboxDataProvider() { }

        /// <summary>
        /// The item whose data the controller stored under VSDDataObject, or null.
        /// </summary>
        private static VSDToolboxItem GetToolboxItem(OleDataObject iDataObject)
        {
            VSDDataObject vData = iDataObject.GetData(typeof(VSDDataObject)) as VSDDataObject;
            return (vData == null) ? null : vData.Tag as VSDToolboxItem;
        }

        #region IVsToolboxDataProvider Members

        public int GetDisplayName(out string pbstrName) { pbstrName = "VSDToolboxDataProvider"; return VSConstants.S_OK; }

        /// <summary>
        /// An object that is not an OleDataObject gets an empty ID with S_OK; one of ours gets the
        /// item's Name.
        /// </summary>
        public int GetItemID(IDataObject pDO, out string pbstrID)
        {
            pbstrID = "";
            OleDataObject oleDO = pDO as OleDataObject;
            if (oleDO == null)
                return VSConstants.S_OK; // Do not handle this item.

            var toolboxItem = GetToolboxItem(oleDO);
            if (toolboxItem != null)
            {
                pbstrID = toolboxItem.Name;
            }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Writes the item's Name and Description into the property bag; any step that fails to
        /// reach a VSDToolboxItem returns E_NOTIMPL.
        /// </summary>
        public int GetItemTipInfo(IDataObject pDO, string lpszCurrentName, Microsoft.VisualStudio.OLE.Interop.IPropertyBag pStrings)
        {
            OleDataObject oleDO = pDO as OleDataObject;
            if (oleDO == null)
                return VSConstants.E_NOTIMPL;

            var toolboxElementData = (VSDDataObject)oleDO.GetData(typeof(VSDDataObject));

            if (null == toolboxElementData)
            {
                return VSConstants.E_NOTIMPL;
            }

            VSDToolboxItem toolboxItem = toolboxElementData.Tag as VSDToolboxItem;
            if (toolboxItem == null)
            {
                return VSConstants.E_NOTIMPL;
            }

            object name = toolboxItem.Name;
            object description = toolboxItem.Description;
            pStrings.Write("Name", ref name);
            pStrings.Write("Description", ref description);

            return VSConstants.S_OK;
        }

        public int GetPackageGUID(out Guid pguidPkg)
        {
            pguidPkg = GuidList.guidCodeGenPlatformPkg;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Profile data is always empty, whatever the object.
        /// </summary>
        public int GetProfileData(IDataObject pDO, out string pbstrData)
        {
            pbstrData = "";
            return VSConstants.S_OK;
        }

        public int GetUniqueID(out Guid pguidID)
        {
            pguidID = Guid.Empty;
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Items cannot be rebuilt from persisted strings; the toolbox receives E_NOTIMPL and a
        /// null object.
        /// </summary>
        public int ReconstituteItem(string lpszCurrentName, string lpszID, string lpszData, out IDataObject ppDO, Microsoft.VisualStudio.Shell.Interop.TBXITEMINFO[] ptif)
        {
            ppDO = null;
            return VSConstants.E_NOTIMPL;
        }
        #endregion

        #region IVsToolboxDataProvider2 Members

        public int FileDropped(string pszFilename, IVsHierarchy pHierSource, out int pfFileProcessed)
        {
            pfFileProcessed = 0;
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// bstrText is cleared first so an unhandled object leaves an empty label. A
        /// non-OleDataObject returns S_OK, while an OleDataObject without an item returns
        /// E_NOTIMPL.
        /// </summary>
        public int GetItemInfo(IDataObject pDO, TBXITEMINFO[] ptif)
        {
            ptif[0].bstrText = "";

            OleDataObject oleDO = pDO as OleDataObject;
            if (oleDO == null)
                return VSConstants.S_OK; // Do not handle this item.

            VSDToolboxItem toolboxItem = GetToolboxItem(oleDO);

            if (toolboxItem == null)
                return VSConstants.E_NOTIMPL;

            ptif[0].bstrText = toolboxItem.Name;

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Fills only the first FORMATETC with fixed values and returns S_OK whatever the input;
        /// pstm is left untouched.
        /// </summary>
        public int IsDataSupported(FORMATETC[] pfetc, STGMEDIUM[] pstm)
        {
            pfetc[0].cfFormat = 257;
            pfetc[0].dwAspect = 0;
            pfetc[0].lindex = -1;
            pfetc[0].tymed = 0;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// S_OK only for data objects that carry a VSDToolboxItem, S_FALSE otherwise.
        /// </summary>
        public int IsSupported(IDataObject pDO)
        {
            OleDataObject oleDO = pDO as OleDataObject;
            if (oleDO == null)
                return VSConstants.S_FALSE;

            VSDToolboxItem toolboxItem = GetToolboxItem(oleDO);

            if (toolboxItem == null)
            {
                return VSConstants.S_FALSE;
            }

            return VSConstants.S_OK;
        }

        #endregion
    }
}
