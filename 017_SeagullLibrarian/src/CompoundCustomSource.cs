/*
 * Attaches Windows shell autocomplete to an edit window and feeds it from several lists at once.
 * The constructor creates a multi-source manager, and string lists or shell lists are appended to
 * it or removed from it. Bind creates the autocomplete object on the edit handle with that manager
 * as its source. Only one binding exists at a time, so call Unbind or Rebind before binding again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace Seagull.Librarian {
  class CompoundCustomSource {
    static public readonly Guid CLSID_AutoComplete    = new Guid("{00BB2763-6A77-11D0-A535-00C04FD7D062}");
    static public readonly Guid CLSID_ACLHistory             = new Guid("{00BB2764-6A77-11D0-A535-00C04FD7D062}");
    static public readonly Guid CLSID_ACListISF       = new Guid("{03C036F1-A186-11D0-824A-00AA005B4383}");
    static public readonly Guid CLSID_ACLMRU                 = new Guid("{6756A641-dE71-11D0-831B-00AA005B4383}");
    static public readonly Guid CLSID_ACLMulti        = new Guid("{00BB2765-6A77-11D0-A535-00C04FD7D062}");

    /// <summary>
    /// Non-null once bound; both Bind overloads refuse while it is set.
    /// </summary>
    IAutoComplete2      _iac2AutoCompleteObject = null;
    /// <summary>
    /// Created once by the constructor and given to Init as the source, so each list appended here
    /// feeds the bound control.
    /// </summary>
    IObjMgr _iacSourceObjectMgr = null;

    public CompoundCustomSource() {
      InternalInit();
    }

    /// <summary>
    /// Only clears references; ReleaseComObject is called from Unbind, not here.
    /// </summary>
    ~CompoundCustomSource() {
      Release();
    }

    /// <summary>
    /// Adds ACO_UPDOWNKEYDROPSLIST to the options. Any exception gives false, including off
    /// Windows, where no object is created and Init cannot be called.
    /// </summary>
    bool CreateAutoComplete(System.Runtime.InteropServices.HandleRef edit, int options) {
      try {
        // Off Windows no shell COM object is asked for: Mono on x86-64 aborts when it looks for ole32.
        _iac2AutoCompleteObject = Environment.OSVersion.Platform == PlatformID.Win32NT ? Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_AutoComplete)) as IAutoComplete2 : null;		
        _iac2AutoCompleteObject.Init(edit, _iacSourceObjectMgr, null, null);
        _iac2AutoCompleteObject.SetOptions(options+(int)AUTOCOMPLETEOPTIONS.ACO_UPDOWNKEYDROPSLIST);
      }
      catch {
        return false;
      }

      return true;
    }


    /// <summary>
    /// Binds to the combo's inner edit window found by GetComboBoxInfo, using the combo's
    /// AutoCompleteMode value as the option bits. Returns false if already bound, if the info call
    /// fails or user32 is missing, if the edit handle is zero, or if creation fails.
    /// </summary>
    public bool Bind(ComboBox comboBox) {
      // If already bound, then disallow.
      if (_iac2AutoCompleteObject != null)
        return false;

      COMBOBOXINFO comInfo = new COMBOBOXINFO();
      // GetComboBoxInfo requires cbSize to be set to the structure size before the call.
      comInfo.cbSize = Marshal.SizeOf(comInfo);

      // Get the edit componnet's handle, not the combo's
      if ((!TryGetComboBoxInfo(comboBox.Handle, ref comInfo)) ||
          (comInfo.hwndEdit == IntPtr.Zero) ||
          (!CreateAutoComplete(new HandleRef(comboBox, comInfo.hwndEdit), (int)comboBox.AutoCompleteMode))
         )
        return false;

      return true;
    }

    /// <summary>
    /// Bind using the handle of the Edit control or other control which supports it
    /// </summary>
    public bool Bind(HandleRef edit, int options) {
      if (_iac2AutoCompleteObject != null)
        return false;

      return CreateAutoComplete(edit, options);
    }

    /// <summary>
    /// The manager and its lists survive this, so a later Bind reuses them.
    /// </summary>
    public void Unbind() {
      if (_iac2AutoCompleteObject != null)
        _iac2AutoCompleteObject.Enable(false);
      ReleaseCOMObject(_iac2AutoCompleteObject);
      _iac2AutoCompleteObject = null;
    }

    public void Rebind(ComboBox comboBox) {
      Unbind();
      Bind(comboBox);
    }

    public void Rebind(HandleRef edit, int options) {
      Unbind();
      Bind(edit, options);
    }

    /// <summary>
    /// The list is returned even when no manager exists and nothing was appended; keep it for
    /// refresh or removal.
    /// </summary>
    public CustomSourceList AddAutoCompleteSourceCustomList(string[] customSource) {
      CustomSourceList acsList = new CustomSourceList(customSource);
      AddAutoCompleteSource(acsList);
      return acsList;
    }

    public void RemoveAutoCompleteSourceCustomList(CustomSourceList acCustomList) {
      if ((acCustomList != null) && (RemoveAutoCompleteSource(acCustomList) == 0))
        acCustomList = null;
    }

    public void RefreshAutoCompleteSourceCustomList(CustomSourceList acCustomList, string[] customSource) {
      if (acCustomList != null)
        acCustomList.RefreshList(customSource);
    }

    /// <summary>
    /// Options are applied only for CLSID_ACListISF. Off Windows no object is created, so the
    /// result is null; any exception also gives null.
    /// </summary>
    public IACList2 AddAutoCompleteSourceACList(System.Guid guidACList, AUTOCOMPLETELISTOPTIONS nSetOptions) {
      try {
        IACList2 acl2ListObject = Environment.OSVersion.Platform == PlatformID.Win32NT ? Activator.CreateInstance(Type.GetTypeFromCLSID(guidACList)) as IACList2 : null;
        if (guidACList == CLSID_ACListISF) {
          acl2ListObject.SetOptions((uint)nSetOptions);
        }
        AddAutoCompleteSource(acl2ListObject);
        return acl2ListObject;
      }
      catch {
        return null;
      }
    }

    public void RemoveAutoCompleteSourceACList(IACList2 iacl2ListObject) {
      RemoveAutoCompleteSource(iacl2ListObject);
      iacl2ListObject = null;
    }

    /// <summary>
    /// Returns 0 without a manager, otherwise Append's result.
    /// </summary>
    protected int AddAutoCompleteSource(object autoCompleteSourceList) {
      if (_iacSourceObjectMgr == null)
        return 0;
      return _iacSourceObjectMgr.Append(autoCompleteSourceList);
    }

    protected int RemoveAutoCompleteSource(object autoCompleteSourceList) {
      if (_iacSourceObjectMgr == null)
        return 0;

      return _iacSourceObjectMgr.Remove(autoCompleteSourceList);
    }

    private void InternalInit() {
      // Where the shell's COM objects cannot be made (no Windows shell), the manager stays null.
      try { _iacSourceObjectMgr = Environment.OSVersion.Platform == PlatformID.Win32NT ? Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_ACLMulti)) as IObjMgr : null; }
      catch (Exception) { _iacSourceObjectMgr = null; }
      _iac2AutoCompleteObject = null;
    }

    /// <summary>
    /// Drops references without disabling or ReleaseComObject; afterwards source calls return 0 and
    /// Bind is allowed again.
    /// </summary>
    public void Release() {
      _iac2AutoCompleteObject = null;
      _iacSourceObjectMgr = null;
    }

    private void ReleaseCOMObject(object comObject) {
      if (comObject != null) {
        try {
          Marshal.ReleaseComObject(comObject);
        }
        catch {
        }
      }
    }

    [DllImport("user32.dll")]
    public static extern bool GetComboBoxInfo(IntPtr hWnd, ref COMBOBOXINFO pcbi);

    /// <summary>
    /// GetComboBoxInfo, false where user32 does not exist (not Windows).
    /// </summary>
    private static bool TryGetComboBoxInfo(IntPtr hWnd, ref COMBOBOXINFO pcbi) {
      try {
        return GetComboBoxInfo(hWnd, ref pcbi);
      }
      catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException) {
        return false;
      }
    }


  }
}
