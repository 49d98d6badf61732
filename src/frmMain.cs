/*
 * A Windows Forms window that finds a USB HID device by vendor ID and sends it a configuration
 * output report built from its drop-down lists. Load runs Startup, which fills and preselects
 * every list and hides the send button. The find button runs FindTheHid, which walks the HID
 * device paths, opens a query handle on each and keeps the first one whose vendor ID, product-ID
 * range and interface suffix match. It then opens separate read and write handles and registers
 * the window for device-change notifications. The send button packs the selections into bytes and
 * writes them through ExchangeInputAndOutputReports, while WndProc passes WM_DEVICECHANGE to
 * OnDeviceChange, which closes the handles when the device is removed. The handles,
 * MyDeviceDetected and MyDevicePathName are shared by all of these, and lstResults serves as a
 * running log that ScrollToBottomOfListBox trims.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;
using static Microsoft.VisualBasic.Information;
using static Microsoft.VisualBasic.Conversion;
using static Microsoft.VisualBasic.Strings;
using static Microsoft.VisualBasic.CompilerServices.Operators;
using static Microsoft.VisualBasic.ControlChars;
using Microsoft.VisualBasic;

namespace Admitto_Config

{
    internal class frmMain : System.Windows.Forms.Form
    {

       // Konstanten
        public enum VALNEMEX_PRODUCT_ID_TYP : int
        {
            /// <summary>
            /// The four product IDs are consecutive, 0x0816 to 0x0819. FindTheHid accepts exactly
            /// the range PID_CDC_ONLY..PID_HID, so a value added outside that range is never
            /// matched unless the range check is widened too.
            /// </summary>
            PID_HID = 0x0819, // dieser HID hat den Steuerkanal über HID
            PID_CDC = 0x0818, // dieser HID hat den Steuerkanal über CDC
            PID_HID_ONLY = 0x0817, // dieser HID hat den Steuerkanal über nur über HID
            PID_CDC_ONLY = 0x0816 // dieser HID hat den Steuerkanal nur über CDC
        }
        /// <summary>
        /// The only vendor value declared here. FindTheHid does not read it; it compares against
        /// the hex text in txtVendorID, which defaults to "16D0".
        /// </summary>
        public enum VALNEMEX_VENDOR_ID_TYP : int
        {
            VALNEMEX_VID = 0x16D0
        }



        // statische Methoden der API
        [DllImport("hid.dll", EntryPoint = "HidD_GetHidGuid", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern void HidD_GetHidGuid(ref System.Guid HidGuid);

        /// <summary>
        /// Backing field for DefInstance. It is set either lazily by the getter or by the
        /// constructor when the start-up form is built.
        /// </summary>
        private static frmMain m_vb6FormDefInstance;
        /// <summary>
        /// True only while the DefInstance getter is running its own `new frmMain()`. The
        /// constructor reads it to store itself as the default instance.
        /// </summary>
        private static bool m_InitializingDefInstance;
        /// <summary>
        /// Shared access point that other code in this class uses to reach the form's controls, for
        /// example DefInstance.cmdOnce and DefInstance.cboProductId.
        /// </summary>
        public static frmMain DefInstance
        {
            get
            {
                // A disposed form is replaced as well, so reading DefInstance after the window has
                // been closed builds a fresh, unshown form rather than returning the dead one.
                if (m_vb6FormDefInstance == null || m_vb6FormDefInstance.IsDisposed)
                {
                    // The flag is raised around the constructor call so that the constructor's own
                    // check stores `this` as the default instance before the getter assigns it
                    // again.
                    m_InitializingDefInstance = true;
                    m_vb6FormDefInstance = new frmMain();
                    m_InitializingDefInstance = false;
                }

                // Return a reference to the form.
                return m_vb6FormDefInstance;
            }

            // Lets callers replace or clear the default instance; after a null assignment the
            // getter will build a new form on next access.
            set
            {
                m_vb6FormDefInstance = value;
            }
        }


        #region Global variable declarations

        /// <summary>
        /// Handle returned by RegisterForDeviceNotifications. DeviceHasChanged and Shutdown pass it
        /// back to stop the notifications.
        /// </summary>
        private IntPtr DeviceNotificationHandle;
        /// <summary>
        /// Set to true when the read handle cannot be opened, which this form reports as the device
        /// being configured as a system keyboard.
        /// </summary>
        private bool ExclusiveAccess;
        /// <summary>
        /// Query handle from CreateFile with no read or write access. It is used for attributes,
        /// capabilities and buffer counts. The value 0 means no handle is held and -1 means
        /// CreateFile failed.
        /// </summary>
        private int HIDHandle;
        /// <summary>
        /// Usage text taken from the device capabilities after a successful search.
        /// </summary>
        private string HIDUsage;
        /// <summary>
        /// True once a device has passed every filter in FindTheHid. ReadAndWriteToDevice searches
        /// again whenever it is false, and removal or a vendor-ID edit clears it.
        /// </summary>
        private bool MyDeviceDetected;
        /// <summary>
        /// Device path of the matched device. It is used to open the read and write handles and, in
        /// OnDeviceChange, to decide whether an arrival or removal concerns this device.
        /// </summary>
        private string MyDevicePathName;
        private Hid MyHID;
        /// <summary>
        /// Overlapped read handle. 0 means none is held and -1 means the open failed, which
        /// ExchangeInputAndOutputReports treats as no control channel.
        /// </summary>
        private int ReadHandle;
        /// <summary>
        /// Write handle used for the output report. It follows the same 0 and -1 convention as
        /// ReadHandle.
        /// </summary>
        private int WriteHandle;


        /// <summary>
        /// Makes sure the removal message is logged only once per connection. FindTheHid resets it
        /// to false when a device matches again.
        /// </summary>
        private bool RemoveMessageSent;
        private Debugging MyDebugging;
        private DeviceManagement MyDeviceManagement;

        /// <summary>
        /// Set to `this` in frmMain_Load. OnDeviceChange and FindTheHid read the window handle and
        /// the detected flag through it, so both rely on Load having run first.
        /// </summary>
        internal frmMain frmMy;

        /// <summary>
        /// Container that owns the timers and the tooltip, so Dispose(true) releases them together.
        /// </summary>
        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.ToolTip ToolTip1;
        private System.Windows.Forms.Timer _tmrContinuousDataCollect;

        /// <summary>
        /// Every wired control property follows one pattern: the setter detaches its handler from
        /// the old control and attaches it to the new one. Assigning a control in
        /// InitializeComponent is therefore what connects its event.
        /// </summary>
        public virtual System.Windows.Forms.Timer tmrContinuousDataCollect
        {
            get
            {
                return _tmrContinuousDataCollect;
            }
            // Synchronized locks on the form instance, so two threads cannot swap a control while
            // the handler is being moved.
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // The handler is taken from the method group on every set. Removing it from the
                // old timer and adding it to the new one keeps each Tick wired exactly once.
                EventHandler obj = tmrContinuousDataCollect_Tick;
                if (_tmrContinuousDataCollect != null)
                {
                    _tmrContinuousDataCollect.Tick -= obj;
                }
                _tmrContinuousDataCollect = value;
                if (_tmrContinuousDataCollect != null)
                {
                    _tmrContinuousDataCollect.Tick += obj;
                }
            }
        }

        private System.Windows.Forms.Button _cmdOnce;
        /// <summary>
        /// Send button. FindTheHid shows it when a device matches, and OnDeviceChange and
        /// InitializeDisplay hide it again. The click handler disables it until the exchange
        /// finishes.
        /// </summary>
        public virtual System.Windows.Forms.Button cmdOnce
        {
            get
            {
                return _cmdOnce;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler obj = cmdOnce_Click;
                if (_cmdOnce != null)
                {
                    _cmdOnce.Click -= obj;
                }
                _cmdOnce = value;
                if (_cmdOnce != null)
                {
                    _cmdOnce.Click += obj;
                }
            }
        }

        private System.Windows.Forms.GroupBox _GroupBoxSendData;
        public virtual System.Windows.Forms.GroupBox GroupBoxSendData
        {
            get
            {
                return _GroupBoxSendData;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _GroupBoxSendData = value;
            }
        }

        private System.Windows.Forms.GroupBox _GroupBoxHidSettings;
        public virtual System.Windows.Forms.GroupBox GroupBoxHidSettings
        {
            get
            {
                return _GroupBoxHidSettings;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _GroupBoxHidSettings = value;
            }
        }

        private System.Windows.Forms.Timer _tmrDelay;
        public virtual System.Windows.Forms.Timer tmrDelay
        {
            get
            {
                return _tmrDelay;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _tmrDelay = value;
            }
        }

        private System.Windows.Forms.ListBox _lstResults;
        /// <summary>
        /// Log list. AccessForm, ScrollToBottomOfListBox and nearly every method append to it.
        /// Entries are never persisted.
        /// </summary>
        public virtual System.Windows.Forms.ListBox lstResults
        {
            get
            {
                return _lstResults;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler obj = lstResults_SelectedIndexChanged;
                if (_lstResults != null)
                {
                    _lstResults.SelectedIndexChanged -= obj;
                }
                _lstResults = value;
                if (_lstResults != null)
                {
                    _lstResults.SelectedIndexChanged += obj;
                }
            }
        }

        private System.Windows.Forms.GroupBox _GroupBoxDeviceIdentifiers;
        internal virtual System.Windows.Forms.GroupBox GroupBoxDeviceIdentifiers
        {
            get
            {
                return _GroupBoxDeviceIdentifiers;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _GroupBoxDeviceIdentifiers = value;
            }
        }

        private System.Windows.Forms.Label _lblVendorID;
        internal virtual System.Windows.Forms.Label lblVendorID
        {
            get
            {
                return _lblVendorID;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _lblVendorID = value;
            }
        }

        private System.Windows.Forms.TextBox _txtVendorID;
        /// <summary>
        /// Vendor ID in hex without a prefix. Any edit calls DeviceHasChanged, so the next send has
        /// to search again.
        /// </summary>
        internal virtual System.Windows.Forms.TextBox txtVendorID
        {
            get
            {
                return _txtVendorID;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler obj = txtVendorID_TextChanged;
                if (_txtVendorID != null)
                {
                    _txtVendorID.TextChanged -= obj;
                }
                _txtVendorID = value;
                if (_txtVendorID != null)
                {
                    _txtVendorID.TextChanged += obj;
                }
            }
        }

        private System.Windows.Forms.Label _lblProductID;
        internal virtual System.Windows.Forms.Label lblProductID
        {
            get
            {
                return _lblProductID;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _lblProductID = value;
            }
        }

        private System.Windows.Forms.ComboBox _cboDatabits;
        public virtual System.Windows.Forms.ComboBox cboDatabits
        {
            get
            {
                return _cboDatabits;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _cboDatabits = value;
            }
        }

        private System.Windows.Forms.ComboBox _cboBaudrate;
        public virtual System.Windows.Forms.ComboBox cboBaudrate
        {
            get
            {
                return _cboBaudrate;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _cboBaudrate = value;
            }
        }

        private System.Windows.Forms.ComboBox _cboStopbits;
        public virtual System.Windows.Forms.ComboBox cboStopbits
        {
            get
            {
                return _cboStopbits;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _cboStopbits = value;
            }
        }

        private System.Windows.Forms.ComboBox _cboParity;
        public virtual System.Windows.Forms.ComboBox cboParity
        {
            get
            {
                return _cboParity;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _cboParity = value;
            }
        }

        private System.Windows.Forms.ComboBox _cboBootloader;
        /// <summary>
        /// The selected index, not the item text, becomes a flag bit in output byte 1, so
        /// reordering the items changes what is sent.
        /// </summary>
        public virtual System.Windows.Forms.ComboBox cboBootloader
        {
            get
            {
                return _cboBootloader;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _cboBootloader = value;
            }
        }

        private System.Windows.Forms.Label _lblBaudrate;
        internal virtual System.Windows.Forms.Label lblBaudrate
        {
            get
            {
                return _lblBaudrate;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _lblBaudrate = value;
            }
        }

        private System.Windows.Forms.Label _lblParity;
        internal virtual System.Windows.Forms.Label lblParity
        {
            get
            {
                return _lblParity;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _lblParity = value;
            }
        }

        private System.Windows.Forms.Label _lblStopbits;
        internal virtual System.Windows.Forms.Label lblStopbits
        {
            get
            {
                return _lblStopbits;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _lblStopbits = value;
            }
        }

        private System.Windows.Forms.Label _lblAnzBit;
        internal virtual System.Windows.Forms.Label lblAnzBit
        {
            get
            {
                return _lblAnzBit;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _lblAnzBit = value;
            }
        }

        private System.Windows.Forms.GroupBox _GroupBoxSettings;
        public virtual System.Windows.Forms.GroupBox GroupBoxSettings
        {
            get
            {
                return _GroupBoxSettings;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler obj = GroupBoxSettings_Enter;
                if (_GroupBoxSettings != null)
                {
                    _GroupBoxSettings.Enter -= obj;
                }
                _GroupBoxSettings = value;
                if (_GroupBoxSettings != null)
                {
                    _GroupBoxSettings.Enter += obj;
                }
            }
        }

        private System.Windows.Forms.Label _lblBootMode;
        internal virtual System.Windows.Forms.Label lblBootMode
        {
            get
            {
                return _lblBootMode;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _lblBootMode = value;
            }
        }

        private System.Windows.Forms.Label _lblOpMode;
        internal virtual System.Windows.Forms.Label lblOpMode
        {
            get
            {
                return _lblOpMode;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _lblOpMode = value;
            }
        }

        private System.Windows.Forms.ComboBox _cboOpMode;
        public virtual System.Windows.Forms.ComboBox cboOpMode
        {
            get
            {
                return _cboOpMode;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _cboOpMode = value;
            }
        }

        private System.Windows.Forms.ComboBox _cboProductId;
        /// <summary>
        /// Filled by FindTheHid with a zero-padded hex product ID and a type suffix. It is display
        /// only; GetVendorAndProductIDsFromTextBoxes does not read it.
        /// </summary>
        public virtual System.Windows.Forms.ComboBox cboProductId
        {
            get
            {
                return _cboProductId;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _cboProductId = value;
            }
        }

        private System.Windows.Forms.Label _lblInterface;
        internal virtual System.Windows.Forms.Label lblInterface
        {
            get
            {
                return _lblInterface;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler obj = lblInterface_Click;
                if (_lblInterface != null)
                {
                    _lblInterface.Click -= obj;
                }
                _lblInterface = value;
                if (_lblInterface != null)
                {
                    _lblInterface.Click += obj;
                }
            }
        }

        private System.Windows.Forms.ComboBox _cboIfType;
        public virtual System.Windows.Forms.ComboBox cboIfType
        {
            get
            {
                return _cboIfType;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _cboIfType = value;
            }
        }

        private System.Windows.Forms.Label _lblSprache;
        internal virtual System.Windows.Forms.Label lblSprache
        {
            get
            {
                return _lblSprache;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _lblSprache = value;
            }
        }

        private System.Windows.Forms.ComboBox _cboSprache;
        public virtual System.Windows.Forms.ComboBox cboSprache
        {
            get
            {
                return _cboSprache;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler obj = cboSprache_SelectedIndexChanged;
                if (_cboSprache != null)
                {
                    _cboSprache.SelectedIndexChanged -= obj;
                }
                _cboSprache = value;
                if (_cboSprache != null)
                {
                    _cboSprache.SelectedIndexChanged += obj;
                }
            }
        }

        private System.Windows.Forms.Button _cmdFindDevice;
        internal virtual System.Windows.Forms.Button cmdFindDevice
        {
            get
            {
                return _cmdFindDevice;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler obj = cmdFindDevice_Click;
                if (_cmdFindDevice != null)
                {
                    _cmdFindDevice.Click -= obj;
                }
                _cmdFindDevice = value;
                if (_cmdFindDevice != null)
                {
                    _cmdFindDevice.Click += obj;
                }
            }
        }

        #endregion

        /// <summary>
        /// Signature for an asynchronous input-report read. GetInputReportData recovers it from
        /// IAsyncResult.AsyncState and calls EndInvoke with the same ref parameters to collect the
        /// buffer and success flag.
        /// </summary>
        private delegate void ReadInputReportDelegate(int readHandle, int hidHandle, int writeHandle, ref bool myDeviceDetected, ref byte[] readBuffer, ref bool success);
        /// <summary>
        /// Signature of AccessForm, used by MyMarshalToForm to run list-box updates on the form's
        /// own thread.
        /// </summary>
        private delegate void MarshalToForm(string action, string textToAdd);





        #region --- Constructor and Main ---

        /// <summary>
        /// STAThread is needed because Windows Forms, and COM-based controls such as the clipboard
        /// and dialogs, require a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Starts the message loop with the form returned by that property. Closing the form
            // ends Application.Run and fires frmMain_Closed.
            Application.Run(Admitto_Config.My.MyProject.Forms.frmMain);
        }
        public frmMain() : base()
        {
            // Handlers are attached before InitializeComponent. Load therefore fires only once the
            // form is shown, after every control exists.
            Closed += frmMain_Closed;
            Load += frmMain_Load;
            // A second Hid instance replaces this one in Startup, so anything stored on MyHID
            // before Load is lost.
            MyHID = new Hid();
            MyDebugging = new Debugging();
            MyDeviceManagement = new DeviceManagement();
            if (m_vb6FormDefInstance == null)
            {
                // When DefInstance's getter is constructing this form, the form claims the default
                // slot itself.
                if (m_InitializingDefInstance)
                {
                    m_vb6FormDefInstance = this;
                }
                else
                {
                    // Otherwise the first form built becomes the default only if this type
                    // declares the program's entry point. Since Main is declared here, the first
                    // frmMain constructed normally takes the slot.
                    try
                    {

                        //For the start-up form, the first instance created is the default instance.
                        if (System.Reflection.Assembly.GetExecutingAssembly().EntryPoint.DeclaringType == GetType())
                        {
                            m_vb6FormDefInstance = this;
                        }
                    }
                    catch (Exception exc)
                    {
                        // Any reflection failure is recorded in and then cleared from the Visual
                        // Basic Err object and otherwise ignored, so the form still builds without
                        // a default instance.
                        ProjectData.SetProjectError(exc);
                        ProjectData.ClearProjectError();
                    }
                }
            }

            //This call is required by the Windows Form Designer.
            InitializeComponent();
        }
        //Form overrides dispose to clean up the component list.
        protected override void Dispose(bool Disposing)
        {
            // Managed components are released only on an explicit Dispose, not from a finalizer.
            // The base call always runs so the window handle is freed.
            if (Disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(Disposing);
        }



        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ToolTip1 = new System.Windows.Forms.ToolTip(components);
            this.tmrContinuousDataCollect = new System.Windows.Forms.Timer(components);
            this.GroupBoxSendData = new System.Windows.Forms.GroupBox();
            this.cmdFindDevice = new System.Windows.Forms.Button();
            this.cmdOnce = new System.Windows.Forms.Button();
            this.GroupBoxHidSettings = new System.Windows.Forms.GroupBox();
            this.lblSprache = new System.Windows.Forms.Label();
            this.cboSprache = new System.Windows.Forms.ComboBox();
            this.lblParity = new System.Windows.Forms.Label();
            this.lblStopbits = new System.Windows.Forms.Label();
            this.lblAnzBit = new System.Windows.Forms.Label();
            this.lblBaudrate = new System.Windows.Forms.Label();
            this.cboParity = new System.Windows.Forms.ComboBox();
            this.cboStopbits = new System.Windows.Forms.ComboBox();
            this.cboDatabits = new System.Windows.Forms.ComboBox();
            this.cboBaudrate = new System.Windows.Forms.ComboBox();
            this.cboBootloader = new System.Windows.Forms.ComboBox();
            this.tmrDelay = new System.Windows.Forms.Timer(components);
            this.lstResults = new System.Windows.Forms.ListBox();
            this.GroupBoxDeviceIdentifiers = new System.Windows.Forms.GroupBox();
            this.cboProductId = new System.Windows.Forms.ComboBox();
            this.lblProductID = new System.Windows.Forms.Label();
            this.txtVendorID = new System.Windows.Forms.TextBox();
            this.lblVendorID = new System.Windows.Forms.Label();
            this.GroupBoxSettings = new System.Windows.Forms.GroupBox();
            this.cboIfType = new System.Windows.Forms.ComboBox();
            this.lblInterface = new System.Windows.Forms.Label();
            this.lblOpMode = new System.Windows.Forms.Label();
            this.lblBootMode = new System.Windows.Forms.Label();
            this.cboOpMode = new System.Windows.Forms.ComboBox();
            this.GroupBoxSendData.SuspendLayout();
            this.GroupBoxHidSettings.SuspendLayout();
            this.GroupBoxDeviceIdentifiers.SuspendLayout();
            this.GroupBoxSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // tmrContinuousDataCollect
            // 
            this.tmrContinuousDataCollect.Interval = 1;
            // 
            // GroupBoxSendData
            // 
            this.GroupBoxSendData.BackColor = System.Drawing.SystemColors.Control;
            this.GroupBoxSendData.Controls.Add(this.cmdFindDevice);
            this.GroupBoxSendData.Controls.Add(this.cmdOnce);
            this.GroupBoxSendData.Font = new System.Drawing.Font("Arial", 8.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            this.GroupBoxSendData.ForeColor = System.Drawing.SystemColors.ControlText;
            this.GroupBoxSendData.Location = new System.Drawing.Point(12, 110);
            this.GroupBoxSendData.Name = "GroupBoxSendData";
            this.GroupBoxSendData.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.GroupBoxSendData.Size = new System.Drawing.Size(293, 224);
            this.GroupBoxSendData.TabIndex = 7;
            this.GroupBoxSendData.TabStop = false;
            this.GroupBoxSendData.Text = "ADMITTO";
            // 
            // cmdFindDevice
            // 
            this.cmdFindDevice.Location = new System.Drawing.Point(9, 24);
            this.cmdFindDevice.Name = "cmdFindDevice";
            this.cmdFindDevice.Size = new System.Drawing.Size(278, 87);
            this.cmdFindDevice.TabIndex = 11;
            this.cmdFindDevice.Text = "Suche ADMITTO";
            this.cmdFindDevice.UseMnemonic = false;
            // 
            // cmdOnce
            // 
            this.cmdOnce.BackColor = System.Drawing.SystemColors.Control;
            this.cmdOnce.Cursor = System.Windows.Forms.Cursors.Default;
            this.cmdOnce.Font = new System.Drawing.Font("Arial", 8.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            this.cmdOnce.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cmdOnce.Location = new System.Drawing.Point(9, 121);
            this.cmdOnce.Name = "cmdOnce";
            this.cmdOnce.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cmdOnce.Size = new System.Drawing.Size(278, 92);
            this.cmdOnce.TabIndex = 8;
            this.cmdOnce.Text = "Sende Parameter an ADMITTO";
            this.cmdOnce.UseVisualStyleBackColor = false;
            // 
            // GroupBoxHidSettings
            // 
            this.GroupBoxHidSettings.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.GroupBoxHidSettings.Controls.Add(this.lblSprache);
            this.GroupBoxHidSettings.Controls.Add(this.cboSprache);
            this.GroupBoxHidSettings.Controls.Add(this.lblParity);
            this.GroupBoxHidSettings.Controls.Add(this.lblStopbits);
            this.GroupBoxHidSettings.Controls.Add(this.lblAnzBit);
            this.GroupBoxHidSettings.Controls.Add(this.lblBaudrate);
            this.GroupBoxHidSettings.Controls.Add(this.cboParity);
            this.GroupBoxHidSettings.Controls.Add(this.cboStopbits);
            this.GroupBoxHidSettings.Controls.Add(this.cboDatabits);
            this.GroupBoxHidSettings.Controls.Add(this.cboBaudrate);
            this.GroupBoxHidSettings.Font = new System.Drawing.Font("Arial", 8.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            this.GroupBoxHidSettings.ForeColor = System.Drawing.SystemColors.ControlText;
            this.GroupBoxHidSettings.Location = new System.Drawing.Point(311, 159);
            this.GroupBoxHidSettings.Name = "GroupBoxHidSettings";
            this.GroupBoxHidSettings.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.GroupBoxHidSettings.Size = new System.Drawing.Size(307, 175);
            this.GroupBoxHidSettings.TabIndex = 1;
            this.GroupBoxHidSettings.TabStop = false;
            this.GroupBoxHidSettings.Text = "PRIMO Interface-Parameter (nur für den HID-Mode!)";
            // 
            // lblSprache
            // 
            this.lblSprache.Location = new System.Drawing.Point(7, 139);
            this.lblSprache.Name = "lblSprache";
            this.lblSprache.Size = new System.Drawing.Size(100, 23);
            this.lblSprache.TabIndex = 15;
            this.lblSprache.Text = "Sprache:";
            // 
            // cboSprache
            // 
            this.cboSprache.BackColor = System.Drawing.SystemColors.Window;
            this.cboSprache.Cursor = System.Windows.Forms.Cursors.Default;
            this.cboSprache.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboSprache.Font = new System.Drawing.Font("Arial", 8.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            this.cboSprache.ForeColor = System.Drawing.SystemColors.WindowText;
            this.cboSprache.Location = new System.Drawing.Point(145, 136);
            this.cboSprache.Name = "cboSprache";
            this.cboSprache.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboSprache.Size = new System.Drawing.Size(156, 22);
            this.cboSprache.TabIndex = 14;
            // 
            // lblParity
            // 
            this.lblParity.Location = new System.Drawing.Point(6, 111);
            this.lblParity.Name = "lblParity";
            this.lblParity.Size = new System.Drawing.Size(100, 23);
            this.lblParity.TabIndex = 13;
            this.lblParity.Text = "Parität:";
            // 
            // lblStopbits
            // 
            this.lblStopbits.Location = new System.Drawing.Point(6, 83);
            this.lblStopbits.Name = "lblStopbits";
            this.lblStopbits.Size = new System.Drawing.Size(100, 23);
            this.lblStopbits.TabIndex = 12;
            this.lblStopbits.Text = "Anzahl Stopbits:";
            // 
            // lblAnzBit
            // 
            this.lblAnzBit.Location = new System.Drawing.Point(7, 55);
            this.lblAnzBit.Name = "lblAnzBit";
            this.lblAnzBit.Size = new System.Drawing.Size(100, 23);
            this.lblAnzBit.TabIndex = 11;
            this.lblAnzBit.Text = "Anzahl Datenbits:";
            // 
            // lblBaudrate
            // 
            this.lblBaudrate.Location = new System.Drawing.Point(6, 28);
            this.lblBaudrate.Name = "lblBaudrate";
            this.lblBaudrate.Size = new System.Drawing.Size(100, 23);
            this.lblBaudrate.TabIndex = 10;
            this.lblBaudrate.Text = "Baudrate:";
            // 
            // cboParity
            // 
            this.cboParity.BackColor = System.Drawing.SystemColors.Window;
            this.cboParity.Cursor = System.Windows.Forms.Cursors.Default;
            this.cboParity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboParity.Font = new System.Drawing.Font("Arial", 8.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            this.cboParity.ForeColor = System.Drawing.SystemColors.WindowText;
            this.cboParity.Location = new System.Drawing.Point(145, 108);
            this.cboParity.Name = "cboParity";
            this.cboParity.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboParity.Size = new System.Drawing.Size(156, 22);
            this.cboParity.TabIndex = 5;
            // 
            // cboStopbits
            // 
            this.cboStopbits.BackColor = System.Drawing.SystemColors.Window;
            this.cboStopbits.Cursor = System.Windows.Forms.Cursors.Default;
            this.cboStopbits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboStopbits.Font = new System.Drawing.Font("Arial", 8.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            this.cboStopbits.ForeColor = System.Drawing.SystemColors.WindowText;
            this.cboStopbits.Location = new System.Drawing.Point(145, 80);
            this.cboStopbits.Name = "cboStopbits";
            this.cboStopbits.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboStopbits.Size = new System.Drawing.Size(156, 22);
            this.cboStopbits.TabIndex = 4;
            // 
            // cboDatabits
            // 
            this.cboDatabits.BackColor = System.Drawing.SystemColors.Window;
            this.cboDatabits.Cursor = System.Windows.Forms.Cursors.Default;
            this.cboDatabits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDatabits.Font = new System.Drawing.Font("Arial", 8.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            this.cboDatabits.ForeColor = System.Drawing.SystemColors.WindowText;
            this.cboDatabits.Location = new System.Drawing.Point(145, 52);
            this.cboDatabits.Name = "cboDatabits";
            this.cboDatabits.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboDatabits.Size = new System.Drawing.Size(156, 22);
            this.cboDatabits.TabIndex = 3;
            // 
            // cboBaudrate
            // 
            this.cboBaudrate.BackColor = System.Drawing.SystemColors.Window;
            this.cboBaudrate.Cursor = System.Windows.Forms.Cursors.Default;
            this.cboBaudrate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboBaudrate.Font = new System.Drawing.Font("Arial", 8.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            this.cboBaudrate.ForeColor = System.Drawing.SystemColors.WindowText;
            this.cboBaudrate.Location = new System.Drawing.Point(145, 25);
            this.cboBaudrate.Name = "cboBaudrate";
            this.cboBaudrate.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboBaudrate.Size = new System.Drawing.Size(156, 22);
            this.cboBaudrate.TabIndex = 2;
            // 
            // cboBootloader
            // 
            this.cboBootloader.BackColor = System.Drawing.SystemColors.Window;
            this.cboBootloader.Cursor = System.Windows.Forms.Cursors.Default;
            this.cboBootloader.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboBootloader.Font = new System.Drawing.Font("Arial", 8.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            this.cboBootloader.ForeColor = System.Drawing.SystemColors.WindowText;
            this.cboBootloader.Location = new System.Drawing.Point(146, 62);
            this.cboBootloader.Name = "cboBootloader";
            this.cboBootloader.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboBootloader.Size = new System.Drawing.Size(155, 22);
            this.cboBootloader.TabIndex = 6;
            // 
            // tmrDelay
            // 
            this.tmrDelay.Interval = 1;
            // 
            // lstResults
            // 
            this.lstResults.BackColor = System.Drawing.SystemColors.Window;
            this.lstResults.Cursor = System.Windows.Forms.Cursors.Default;
            this.lstResults.Font = new System.Drawing.Font("Arial", 8.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            this.lstResults.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lstResults.HorizontalScrollbar = true;
            this.lstResults.ItemHeight = 14;
            this.lstResults.Location = new System.Drawing.Point(12, 349);
            this.lstResults.Name = "lstResults";
            this.lstResults.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lstResults.Size = new System.Drawing.Size(606, 200);
            this.lstResults.TabIndex = 0;
            // 
            // GroupBoxDeviceIdentifiers
            // 
            this.GroupBoxDeviceIdentifiers.Controls.Add(this.cboProductId);
            this.GroupBoxDeviceIdentifiers.Controls.Add(this.lblProductID);
            this.GroupBoxDeviceIdentifiers.Controls.Add(this.txtVendorID);
            this.GroupBoxDeviceIdentifiers.Controls.Add(this.lblVendorID);
            this.GroupBoxDeviceIdentifiers.Location = new System.Drawing.Point(12, 12);
            this.GroupBoxDeviceIdentifiers.Name = "GroupBoxDeviceIdentifiers";
            this.GroupBoxDeviceIdentifiers.Size = new System.Drawing.Size(293, 92);
            this.GroupBoxDeviceIdentifiers.TabIndex = 10;
            this.GroupBoxDeviceIdentifiers.TabStop = false;
            this.GroupBoxDeviceIdentifiers.Text = "USB Kennungen";
            // 
            // cboProductId
            // 
            this.cboProductId.BackColor = System.Drawing.SystemColors.Window;
            this.cboProductId.Cursor = System.Windows.Forms.Cursors.Default;
            this.cboProductId.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboProductId.Font = new System.Drawing.Font("Arial", 8.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            this.cboProductId.ForeColor = System.Drawing.SystemColors.WindowText;
            this.cboProductId.Location = new System.Drawing.Point(98, 62);
            this.cboProductId.Name = "cboProductId";
            this.cboProductId.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboProductId.Size = new System.Drawing.Size(189, 22);
            this.cboProductId.TabIndex = 8;
            // 
            // lblProductID
            // 
            this.lblProductID.Location = new System.Drawing.Point(6, 67);
            this.lblProductID.Name = "lblProductID";
            this.lblProductID.Size = new System.Drawing.Size(112, 23);
            this.lblProductID.TabIndex = 2;
            this.lblProductID.Text = "Product ID (hex):";
            // 
            // txtVendorID
            // 
            this.txtVendorID.Location = new System.Drawing.Point(98, 24);
            this.txtVendorID.Name = "txtVendorID";
            this.txtVendorID.Size = new System.Drawing.Size(189, 20);
            this.txtVendorID.TabIndex = 1;
            this.txtVendorID.Text = "16D0";
            // 
            // lblVendorID
            // 
            this.lblVendorID.Location = new System.Drawing.Point(6, 27);
            this.lblVendorID.Name = "lblVendorID";
            this.lblVendorID.Size = new System.Drawing.Size(112, 23);
            this.lblVendorID.TabIndex = 0;
            this.lblVendorID.Text = "Vendor ID (hex):";
            // 
            // GroupBoxSettings
            // 
            this.GroupBoxSettings.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.GroupBoxSettings.Controls.Add(this.cboIfType);
            this.GroupBoxSettings.Controls.Add(this.lblInterface);
            this.GroupBoxSettings.Controls.Add(this.lblOpMode);
            this.GroupBoxSettings.Controls.Add(this.lblBootMode);
            this.GroupBoxSettings.Controls.Add(this.cboBootloader);
            this.GroupBoxSettings.Controls.Add(this.cboOpMode);
            this.GroupBoxSettings.Font = new System.Drawing.Font("Arial", 8.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            this.GroupBoxSettings.ForeColor = System.Drawing.SystemColors.ControlText;
            this.GroupBoxSettings.Location = new System.Drawing.Point(311, 12);
            this.GroupBoxSettings.Name = "GroupBoxSettings";
            this.GroupBoxSettings.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.GroupBoxSettings.Size = new System.Drawing.Size(307, 141);
            this.GroupBoxSettings.TabIndex = 11;
            this.GroupBoxSettings.TabStop = false;
            this.GroupBoxSettings.Text = "ADMITTO Interface-Parameter ";
            // 
            // cboIfType
            // 
            this.cboIfType.BackColor = System.Drawing.SystemColors.Window;
            this.cboIfType.Cursor = System.Windows.Forms.Cursors.Default;
            this.cboIfType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboIfType.Font = new System.Drawing.Font("Arial", 8.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            this.cboIfType.ForeColor = System.Drawing.SystemColors.WindowText;
            this.cboIfType.Location = new System.Drawing.Point(145, 105);
            this.cboIfType.Name = "cboIfType";
            this.cboIfType.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboIfType.Size = new System.Drawing.Size(156, 22);
            this.cboIfType.TabIndex = 2;
            // 
            // lblInterface
            // 
            this.lblInterface.Location = new System.Drawing.Point(7, 100);
            this.lblInterface.Name = "lblInterface";
            this.lblInterface.Size = new System.Drawing.Size(122, 29);
            this.lblInterface.TabIndex = 10;
            this.lblInterface.Text = "Hupe auf ADMITTO-Interface";
            // 
            // lblOpMode
            // 
            this.lblOpMode.Location = new System.Drawing.Point(7, 24);
            this.lblOpMode.Name = "lblOpMode";
            this.lblOpMode.Size = new System.Drawing.Size(133, 22);
            this.lblOpMode.TabIndex = 12;
            this.lblOpMode.Text = "Betriebsmode:";
            // 
            // lblBootMode
            // 
            this.lblBootMode.Location = new System.Drawing.Point(7, 56);
            this.lblBootMode.Name = "lblBootMode";
            this.lblBootMode.Size = new System.Drawing.Size(133, 34);
            this.lblBootMode.TabIndex = 11;
            this.lblBootMode.Text = "Bootloader aktivieren:      (für Firmware-Update)";
            // 
            // cboOpMode
            // 
            this.cboOpMode.BackColor = System.Drawing.SystemColors.Window;
            this.cboOpMode.Cursor = System.Windows.Forms.Cursors.Default;
            this.cboOpMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboOpMode.Font = new System.Drawing.Font("Arial", 8.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            this.cboOpMode.ForeColor = System.Drawing.SystemColors.WindowText;
            this.cboOpMode.Location = new System.Drawing.Point(146, 22);
            this.cboOpMode.Name = "cboOpMode";
            this.cboOpMode.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboOpMode.Size = new System.Drawing.Size(155, 22);
            this.cboOpMode.TabIndex = 7;
            // 
            // frmMain
            // 
            this.ClientSize = new System.Drawing.Size(630, 556);
            this.Controls.Add(this.GroupBoxSettings);
            this.Controls.Add(this.GroupBoxDeviceIdentifiers);
            this.Controls.Add(this.GroupBoxSendData);
            this.Controls.Add(this.GroupBoxHidSettings);
            this.Controls.Add(this.lstResults);
            this.Font = new System.Drawing.Font("Arial", 8.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            this.Location = new System.Drawing.Point(21, 28);
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "valnemex - Admitto-Konfigurator BRIVAVEL 28.06.2021";
            this.GroupBoxSendData.ResumeLayout(false);
            this.GroupBoxHidSettings.ResumeLayout(false);
            this.GroupBoxDeviceIdentifiers.ResumeLayout(false);
            this.GroupBoxDeviceIdentifiers.PerformLayout();
            this.GroupBoxSettings.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Called from WndProc for every WM_DEVICECHANGE. Only arrival and remove-complete events
        /// for the stored device path change anything; all other events just rescroll the log.
        /// </summary>
        internal void OnDeviceChange(Message m)
        {
            try
            {
                // DBT_DEVICEARRIVAL
                if (m.WParam.ToInt32() == 0x8000)
                {
                    // Arrival only logs a message. Handles are not reopened here, so the user must
                    // search again or press send, which calls FindTheHid because MyDeviceDetected
                    // is still false after a removal.
                    if (MyDeviceManagement.DeviceNameMatch(m, MyDevicePathName))
                    {
                        _ = lstResults.Items.Add("ADMITTO erkannt.");
                    }
                }


                // DBT_DEVICEREMOVECOMPLETE
                else if (m.WParam.ToInt32() == 0x8004)
                {
                    if (MyDeviceManagement.DeviceNameMatch(m, MyDevicePathName))
                    {
                        // Windows can report the same removal more than once. The flag keeps the
                        // log to one line until a new match resets it.
                        if (!RemoveMessageSent)
                        {
                            _ = lstResults.Items.Add("ADMITTO wurde entfernt.");
                            RemoveMessageSent = true;
                        }

                        // Hiding the send button, clearing the product list, closing every handle
                        // and clearing the detected flag together leave the form in the same state
                        // as before a search.
                        DefInstance.cmdOnce.Hide();
                        DefInstance.cboProductId.Items.Clear();
                        CloseHandles();
                        frmMy.MyDeviceDetected = false;
                    }
                }

                // Runs for every device-change event, including unrelated ones, so the list
                // selection always jumps to the last entry.
                ScrollToBottomOfListBox();
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Returns true when a matching device is found. On success it also leaves HIDHandle,
        /// ReadHandle, WriteHandle, MyDevicePathName and the notification registration set up for
        /// ExchangeInputAndOutputReports. Any exception is shown by HandleException and yields
        /// false.
        /// </summary>
        private bool FindTheHid()
        {
            bool result = default;

            short myVendorID = default;   // product IDs and vendor IDs to search for
            short myProductID = default;
            FileIOApiDeclarations.SECURITY_ATTRIBUTES Security = default;
            int NextIndex = default;

            // Fixed table of 128 path slots filled by FindDeviceFromGuid. The search loop runs
            // over every slot until it finds a match.
            string[] DevicePathName = new string[128];

            try
            {

                var HidGuid = Guid.Empty;
                bool MyDeviceFound = false;
                // Handles from an earlier search are closed first so that repeated clicks do not
                // leak them.
                CloseHandles();
                MyDeviceDetected = false;
                Security.lpSecurityDescriptor = 0;
                // -1 is the Visual Basic True value, so handles opened with this structure are
                // marked inheritable; nLength must hold the structure size for CreateFile.
                Security.bInheritHandle = -1;
                Security.nLength = Len(Security);
                // The log is cleared at the start of each search, so only this search's messages
                // remain.
                lstResults.Items.Clear();
                // Only the vendor ID is taken from the text box. myProductID is always 0 and the
                // product filter is the fixed enum range.
                GetVendorAndProductIDsFromTextBoxes(ref myVendorID, ref myProductID);
                // Gets the HID interface-class GUID used both to enumerate device paths and to
                // register for notifications.
                HidD_GetHidGuid(ref HidGuid);

                MyDeviceFound = MyDeviceManagement.FindDeviceFromGuid(HidGuid, ref DevicePathName);

                if (MyDeviceFound)
                {
                    int MemberIndex = 0;

                    do
                    {
                        // The handle is opened with no read or write access and shared read/write.
                        // It is only used for HidD_GetAttributes and later capability queries,
                        // which works even for devices that cannot be opened for data.
                        HIDHandle = FileIOApiDeclarations.CreateFile(DevicePathName[MemberIndex], 0, FileIOApiDeclarations.FILE_SHARE_READ | FileIOApiDeclarations.FILE_SHARE_WRITE, ref Security, FileIOApiDeclarations.OPEN_EXISTING, 0, 0);
                        // The product list is cleared on every slot, so it shows only the entry
                        // added for the device that ends the loop.
                        DefInstance.cboProductId.Items.Clear();

                        if (HIDHandle != -1)
                        {
                            // HidD_GetAttributes expects the Size field to hold the structure size
                            // before the call.
                            MyHID.DeviceAttributes.Size = Marshal.SizeOf(MyHID.DeviceAttributes);
                            bool Result = HidApiDeclarations.HidD_GetAttributes(HIDHandle, ref MyHID.DeviceAttributes);

                            if (Result)
                            {
                                // All three tests must hold: vendor ID equal to the text-box
                                // value, product ID between 0x0816 and 0x0819 inclusive, and a
                                // path containing "mi_00" or "mi_02", which restricts the match to
                                // those interfaces of a composite device. The & and | operators
                                // evaluate every operand. IndexOf is case-sensitive.
                                if ((MyHID.DeviceAttributes.VendorID == myVendorID & (MyHID.DeviceAttributes.ProductID <= (int)VALNEMEX_PRODUCT_ID_TYP.PID_HID) & (MyHID.DeviceAttributes.ProductID >= (int)VALNEMEX_PRODUCT_ID_TYP.PID_CDC_ONLY)) & (DevicePathName[MemberIndex].IndexOf("mi_00") > 0 | DevicePathName[MemberIndex].IndexOf("mi_02") > 0))
                                {
                                    // A match allows sending and re-arms the one-time removal
                                    // message.
                                    DefInstance.cmdOnce.Show();
                                    RemoveMessageSent = false;
                                    // The padding in each branch pads the hex text to four digits.
                                    // For 0x0819, Hex gives "819" (length 3), StrDup(1, "0") gives
                                    // "0", and the entry reads "0819-HID-ADMITTO".
                                    if (MyHID.DeviceAttributes.ProductID == (int)VALNEMEX_PRODUCT_ID_TYP.PID_HID)
                                    {
                                        // es ist ein ADMITTO HID mit Steuerkanal
                                        DefInstance.cboProductId.Items.Insert(NextIndex, StrDup(checked(4 - Hex((int)VALNEMEX_PRODUCT_ID_TYP.PID_HID).Length), "0") + Hex((int)VALNEMEX_PRODUCT_ID_TYP.PID_HID) + "-HID-ADMITTO");
                                        _ = lstResults.Items.Add("Es wurde ein ADMITTO  mit HID-Steuerkanal gefunden:");
                                    }
                                    else if (MyHID.DeviceAttributes.ProductID == (int)VALNEMEX_PRODUCT_ID_TYP.PID_CDC)
                                    {
                                        // es ist ein ADMITTO mit CDC-Steuerkanal
                                        DefInstance.cboProductId.Items.Insert(NextIndex, StrDup(checked(4 - Hex((int)VALNEMEX_PRODUCT_ID_TYP.PID_CDC).Length), "0") + Hex((int)VALNEMEX_PRODUCT_ID_TYP.PID_CDC) + "-CDC-ADMITTO");
                                        _ = lstResults.Items.Add("Es wurde ein ADMITTO mit CDC-Steuerkanal gefunden:");
                                    }
                                    else if (MyHID.DeviceAttributes.ProductID == (int)VALNEMEX_PRODUCT_ID_TYP.PID_CDC_ONLY)
                                    {
                                        // es ist ein ADMITTO CDC ohne Steuerkanal
                                        DefInstance.cboProductId.Items.Insert(NextIndex, StrDup(checked(4 - Hex((int)VALNEMEX_PRODUCT_ID_TYP.PID_CDC_ONLY).Length), "0") + Hex((int)VALNEMEX_PRODUCT_ID_TYP.PID_CDC_ONLY) + "-CDC-ONLY-ADMITTO");
                                        _ = lstResults.Items.Add("Es wurde ein CDC-ADMITTO ohne HID-Steuerkanal gefunden:");
                                    }
                                    else if (MyHID.DeviceAttributes.ProductID == (int)VALNEMEX_PRODUCT_ID_TYP.PID_HID_ONLY)
                                    {
                                        // es ist ein ADMITTO HID ohne Steuerkanal
                                        DefInstance.cboProductId.Items.Insert(NextIndex, StrDup(checked(4 - Hex((int)VALNEMEX_PRODUCT_ID_TYP.PID_HID_ONLY).Length), "0") + Hex((int)VALNEMEX_PRODUCT_ID_TYP.PID_HID_ONLY) + "- ADMITTO ohne Steuerkanal");
                                        _ = lstResults.Items.Add("Es wurde ein HID-ADMITTO ohne HID-Steuerkanal gefunden:");
                                    }
                                    else
                                    {
                                        // This branch cannot be reached while the range check
                                        // above limits IDs to the four enum values. It still pads
                                        // the same way, e.g. Hex(0x1A) "1A" becomes "001A".
                                        DefInstance.cboProductId.Items.Insert(NextIndex, StrDup(checked(4 - Hex(MyHID.DeviceAttributes.ProductID).Length), "0") + Hex(MyHID.DeviceAttributes.ProductID) + "-kein valnemex-ADMITTO");
                                        _ = lstResults.Items.Add("Kein valnemex HID-Device gefunden:");
                                    }

                                    // Selects the entry just inserted at NextIndex, which is index
                                    // 0 because the list was cleared in this iteration.
                                    DefInstance.cboProductId.SelectedIndex = 0;
                                    NextIndex = checked(NextIndex + 1);
                                    ScrollToBottomOfListBox();
                                    MyDeviceDetected = true;
                                    // Setting MyDeviceDetected ends the loop, so the handle opened
                                    // for this slot stays in HIDHandle for the capability queries
                                    // below.
                                    MyDevicePathName = DevicePathName[MemberIndex];
                                }
                                else
                                {
                                    // Handles of non-matching devices are closed right away.
                                    // HIDHandle keeps the closed value until the next slot
                                    // overwrites it.
                                    MyDeviceDetected = false;
                                    Result = FileIOApiDeclarations.CloseHandle(HIDHandle);
                                }
                            }
                            else
                            {
                                MyDeviceDetected = false;
                                Result = FileIOApiDeclarations.CloseHandle(HIDHandle);
                            }

                        }
                        MemberIndex = checked(MemberIndex + 1);
                    }

                    while (!(MyDeviceDetected | (MemberIndex == checked(UBound(DevicePathName, 1) + 1))));
                }

                if (MyDeviceDetected)
                {
                    // after you open a handle to the device, register for device event notifications
                    bool Result = MyDeviceManagement.RegisterForDeviceNotifications(MyDevicePathName, frmMy.Handle, HidGuid, ref DeviceNotificationHandle);
                    // get the capabilities of the device
                    MyHID.Capabilities = MyHID.GetDeviceCapabilities(HIDHandle);
                    // If registration fails, no read or write handle is opened, so
                    // ExchangeInputAndOutputReports finds them still 0.
                    if (Result)
                    {
                        HIDUsage = MyHID.GetHIDUsage(MyHID.Capabilities);
                        GetInputReportBufferSize();
                        // ---- get a file handle for reading the Input report ----

                        ReadHandle = FileIOApiDeclarations.CreateFile(MyDevicePathName, FileIOApiDeclarations.GENERIC_READ, FileIOApiDeclarations.FILE_SHARE_READ | FileIOApiDeclarations.FILE_SHARE_WRITE, ref Security, FileIOApiDeclarations.OPEN_EXISTING, FileIOApiDeclarations.FILE_FLAG_OVERLAPPED, 0);
                        // A failed read open is reported as the device acting as a system
                        // keyboard. The write handle stays 0 and no configuration can be sent.
                        if (ReadHandle == -1)
                        {
                            ExclusiveAccess = true;
                            _ = lstResults.Items.Add("Der ADMITTO ist als System Keyboard konfiguriert.");
                            _ = lstResults.Items.Add("Zur Konfiguration bitte den HID-Steuerkanal aktivieren.");
                            _ = lstResults.Items.Add("");
                            ScrollToBottomOfListBox();
                        }
                        else
                        {
                            WriteHandle = FileIOApiDeclarations.CreateFile(MyDevicePathName, FileIOApiDeclarations.GENERIC_WRITE, FileIOApiDeclarations.FILE_SHARE_READ | FileIOApiDeclarations.FILE_SHARE_WRITE, ref Security, FileIOApiDeclarations.OPEN_EXISTING, 0, 0);
                            // Stale input reports are discarded so a later read only returns data
                            // sent after the connection.
                            MyHID.FlushQueue(ReadHandle);
                        }
                    }
                }

                else
                {
                    // Reached both when enumeration finds nothing and when no path passes the
                    // filters.
                    _ = lstResults.Items.Add("Kein valnemex HID-Device gefunden.");
                    cmdOnce.Enabled = true;
                    ScrollToBottomOfListBox();
                }

                result = MyDeviceDetected;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }

            return result;
        }
        /// <summary>
        /// Runs on the UI thread through MyMarshalToForm. A null or unknown action does nothing,
        /// because null is mapped to "", which matches no case.
        /// </summary>
        private void AccessForm(string action, string formText)
        {
            try
            {
                switch (action ?? "")
                {
                    case "AddItemToListBox":
                        {
                            _ = lstResults.Items.Add(formText);
                            break;
                        }

                    case "EnableCmdOnce":
                        {
                            cmdOnce.Enabled = true;
                            break;
                        }

                    case "ScrollToBottomOfListBox":
                        {
                            // Count - 1 is -1 for an empty list, which clears the selection
                            // instead of throwing.
                            lstResults.SelectedIndex = checked(lstResults.Items.Count - 1);
                            break;
                        }
                }
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Only searches. Any earlier handles and the earlier product list are discarded inside
        /// FindTheHid.
        /// </summary>
        private void cmdFindDevice_Click(object sender, EventArgs e)
        {
            try
            {
                // Finds a device that matches the given VID and PID.
                _ = FindTheHid();
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }

        private void cmdOnce_Click(object eventSender, EventArgs eventArgs)
        {
            try
            {



                // Disabling first prevents a second click during the blocking exchange.
                // ExchangeInputAndOutputReports or GetInputReportData enables it again, and on
                // some failure paths it stays disabled.
                cmdOnce.Enabled = false;
                // Read and write to the device.
                // The user must click this button again for the next read/write.
                ReadAndWriteToDevice();
            }


            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Called when the vendor ID text changes. Clearing the flag makes the next
        /// ReadAndWriteToDevice search again with the new value; notifications are stopped only if
        /// a device was registered.
        /// </summary>
        private void DeviceHasChanged()
        {
            try
            {
                if (MyDeviceDetected)
                    MyDeviceManagement.StopReceivingDeviceNotifications(DeviceNotificationHandle);
                MyDeviceDetected = false;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }


        /// <summary>
        /// Requires a completed FindTheHid. Each drop-down's selected index becomes a bit field in
        /// a fixed-layout output report, which Hid.OutputReportViaControlTransfer writes through
        /// the write handle; the bytes sent are then logged. The method blocks the UI thread for
        /// one second afterwards.
        /// </summary>
        private void ExchangeInputAndOutputReports()
        {
            try
            {
                // Exchanges Input and Output reports with the device connected to ReadHandle and WriteHandle.
                string ByteValue;
                int iOut;
                byte[] InputReportBuffer, OutputReportBuffer;
                byte LowByte;
                bool Result1 = false;
                // Both handles must differ from -1. After a failed read open, the failure message
                // below is shown instead.
                if (!(ReadHandle == -1) & !(WriteHandle == -1))

                {
                    // A zero output length means the device has no output report to carry the
                    // settings.
                    if (MyHID.Capabilities.OutputReportByteLength > 0)
                    {
                        // The layout writes indexes 0 to 8, so the report must be at least 9 bytes
                        // long, otherwise the indexing throws and HandleException shows it. Byte 0
                        // is the report ID.
                        OutputReportBuffer = new byte[MyHID.Capabilities.OutputReportByteLength];
                        // Einige Feldpositionen vorbesetzen
                        OutputReportBuffer[0] = 0;


                        // Conf-Mode - HID-Mode oder CDC-Mode
                        if (checked((byte)cboOpMode.SelectedIndex) == 1)
                            OutputReportBuffer[1] = 0x1; // HID-Mode
                        else
                        {
                            // Each checked byte cast throws on index -1. InitializeDisplay
                            // preselects every list, which keeps the indexes at 0 or above.
                            OutputReportBuffer[1] = 0x0; // CDC-Mode
                        }

                        if (checked((byte)cboBootloader.SelectedIndex) == 0)
                            LowByte = 0x00;  // kein Bootloader
                        else
                        {
                            LowByte = 0x02; // Bootloader aktiv
                        }

                        // Byte 1 combines mode and bootloader flags. HID-Mode (0x01) with the
                        // bootloader active (0x02) sends 0x03; CDC-Mode with it inactive sends
                        // 0x00.
                        OutputReportBuffer[1] = checked((byte)unchecked(OutputReportBuffer[1] + LowByte));



                        //HID-Parameter
                        OutputReportBuffer[2] = checked((byte)cboBaudrate.SelectedIndex);

                        // Number of data bits, Number of stop bits, partity settings and interface byte
                        OutputReportBuffer[3] = checked((byte)cboDatabits.SelectedIndex);

                        if (checked((byte)cboStopbits.SelectedIndex) == 0)
                            LowByte = 0x00; // 1 Stop bit
                        else
                        {
                            LowByte = 0x04;  // 2 Stop bit
                        }

                        // The data-bit index (0-3 for 5-8 bits) occupies the low two bits, and two
                        // stop bits add 0x04.
                        OutputReportBuffer[3] = checked((byte)unchecked(OutputReportBuffer[3] + LowByte));



                        // Parität einstellen
                        if (checked((byte)cboParity.SelectedIndex) == 0)
                            LowByte = 0x00; // keine Parität - 8N1
                        else if (checked((byte)cboParity.SelectedIndex) == 1)
                            LowByte = 0x08; //Odd parity, one stop bit  - 8O1
                        else if (checked((byte)cboParity.SelectedIndex) == 2)
                            LowByte = 0x18;  //Even parity, one stop bit - 8E1
                        else if (checked((byte)cboParity.SelectedIndex) == 3)
                            LowByte = 0x28;  // Mark parity, one stop bit - 8M1
                        else
                        {
                            LowByte = 0x38; //Space parity, one stop bit - 8S1
                        }

                        // Parity adds its code on top. 8 data bits (3), 2 stop bits (0x04) and
                        // even parity (0x18) give 3 + 4 + 24 = 0x1F in byte 3.
                        OutputReportBuffer[3] = checked((byte)unchecked(OutputReportBuffer[3] + LowByte));


                        // Hupe
                        if (checked((byte)cboIfType.SelectedIndex) == 0)
                            LowByte = 0x00;
                        else
                        {
                            LowByte = 0x01;
                        }

                        // Byte 4 holds only the horn flag, 0x00 or 0x01.
                        OutputReportBuffer[4] = LowByte;


                        // Sprachauswahl
                        LowByte = checked((byte)cboSprache.SelectedIndex);
                        // Byte 5 is the language index: 0 "de", 1 "us", 2 "fr".
                        OutputReportBuffer[5] = LowByte;


                        // Bytes 6 to 8 are always sent as zero.
                        OutputReportBuffer[6] = 0;
                        OutputReportBuffer[7] = 0;
                        OutputReportBuffer[8] = 0;



                        var MyDevice = new Hid.OutputReportViaControlTransfer();    //The object MyDevice is used to access the Hid.OutputReportViaControlTransfer class.

                        // The report goes out as a control transfer on the write handle, not
                        // through the overlapped read path.
                        Result1 = MyDevice.Write(OutputReportBuffer, WriteHandle);

                        if (Result1)
                        {
                            _ = lstResults.Items.Add("");
                            _ = lstResults.Items.Add("Folgende Parameter wurden an den ADMITTO übertragen");
                            _ = lstResults.Items.Add("Output Report Data:");
                            // Logging starts at index 1, skipping the report ID, and stops at 8.
                            // Each byte is padded to two hex digits, e.g. 0x3 becomes "03".
                            iOut = 1;
                            do
                            {
                                if (Len(Hex(OutputReportBuffer[iOut])) < 2)
                                    ByteValue = "0" + Hex(OutputReportBuffer[iOut]);
                                else
                                {
                                    ByteValue = Hex(OutputReportBuffer[iOut]);
                                }

                                _ = lstResults.Items.Add(" " + ByteValue); // die Bytes des OutputReports
                                                                           // im Hex-Format auflisten


                                iOut = checked(iOut + 1);

                            }
                            while (iOut <= 8);
                        }
                        else
                        {
                            _ = lstResults.Items.Add("");
                            _ = lstResults.Items.Add("Fehler beim Übertragen der Parameter an den ADMITTO.");
                        }
                    }
                    else
                    {
                        _ = lstResults.Items.Add("");
                        _ = lstResults.Items.Add("Das HID Gerät hat keinen Steuerkanal.");
                    }

                    // Blocks the UI thread for one second after the write, so the window does not
                    // repaint during that time.
                    System.Threading.Thread.Sleep(1000);


                    Result1 = false;
                    // A device with input reports re-enables the send button. Otherwise the button
                    // stays disabled from the click handler and an error is logged.
                    if (MyHID.Capabilities.InputReportByteLength > 0)
                    {
                        InputReportBuffer = new byte[MyHID.Capabilities.InputReportByteLength];

                        ScrollToBottomOfListBox();

                        cmdOnce.Enabled = true;
                    }
                    else
                    {
                        _ = lstResults.Items.Add("");
                        _ = lstResults.Items.Add("Fehler beim Übertragen der Parameter an den ADMITTO.");
                        _ = lstResults.Items.Add("Der ADMITTO unterstützt kein USB Input report.");
                    }
                }
                else
                {
                    _ = lstResults.Items.Add("");
                    _ = lstResults.Items.Add("Die Konfiguration über den Steuerkanal ist fehlgeschlagen.");
                    _ = lstResults.Items.Add("Das Gerät ist möglicherweise als System Keyboard ohne Steuerkanal konfiguriert.");
                    _ = lstResults.Items.Add("");
                }
                ScrollToBottomOfListBox();
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }


        /// <summary>
        /// Runs once the window has closed. The handles are released and notifications are stopped.
        /// </summary>
        private void frmMain_Closed(object eventSender, EventArgs eventArgs)
        {
            try
            {
                Shutdown();
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// frmMy must be set before anything that reads frmMy, such as FindTheHid or
        /// OnDeviceChange. Startup then fills the lists.
        /// </summary>
        private void frmMain_Load(object eventSender, EventArgs eventArgs)
        {
            try
            {
                frmMy = this;
                DefInstance.Show();
                Startup();
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Asks Hid for the input-buffer count through HIDHandle. The count is kept only in a local
        /// variable.
        /// </summary>
        private void GetInputReportBufferSize()
        {
            //' Get the Input report points buffer size from the HID class.
            int NumberOfInputReportBuffers = default;

            try
            {
                MyHID.GetNumberOfInputBuffers(HIDHandle, ref NumberOfInputReportBuffers);
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }
        /// <summary>
        /// Completion callback for an asynchronous read started with a ReadInputReportDelegate,
        /// which must be passed as AsyncState. It may run off the UI thread, so every list change
        /// goes through MyMarshalToForm.
        /// </summary>
        private void GetInputReportData(IAsyncResult ar)
        {
            // Retrieves the Input report that was read.
            string ByteValue;
            int j;
            byte[] ReadBuffer;
            bool success = default;
            try
            {

                ReadBuffer = null;
                var ird = (ReadInputReportDelegate)ar.AsyncState;
                // EndInvoke writes back MyDeviceDetected, the read buffer and the success flag, so
                // a failed read can also clear the detected state.
                ird.EndInvoke(ref MyDeviceDetected, ref ReadBuffer, ref success, ar);
                if (ar.IsCompleted & success)
                {
                    MyMarshalToForm("AddItemToListBox", "An Input report has been read.");
                    MyMarshalToForm("AddItemToListBox", " Input Report ID: " + Conversions.ToString(ReadBuffer[0]));
                    MyMarshalToForm("AddItemToListBox", " Input Report Data:");
                    // Byte 0 is shown as the report ID above; the loop prints the data bytes 1 to
                    // UBound as two-digit hex.
                    int UB = UBound(ReadBuffer, 1);
                    for (j = 1; j <= UB; j = checked(j + 1))
                    {
                        if (Len(Hex(ReadBuffer[j])) < 2)
                            ByteValue = "0" + Hex(ReadBuffer[j]);
                        else
                        {
                            ByteValue = Hex(ReadBuffer[j]);
                        }

                        MyMarshalToForm("AddItemToListBox", " " + ByteValue);
                    }
                }

                else
                {
                    MyMarshalToForm("AddItemToListBox", "The attempt to read an Input report has failed.");
                }

                MyMarshalToForm("ScrollToBottomOfListBox", "");
                // The send button is re-enabled whether the read succeeded or failed.
                MyMarshalToForm("EnableCmdOnce", "");
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                frmMain.HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }

        private void GetVendorAndProductIDsFromTextBoxes(ref short myVendorID, ref short myProductID)
        {
            try
            {
                // Val with the "&H" prefix parses the text as hex, e.g. "16D0" gives 5840. A value
                // above 0x7FFF overflows the checked short cast and is reported through
                // HandleException, leaving myVendorID at its earlier value.
                myVendorID = checked((short)Math.Round(Val("&H" + txtVendorID.Text)));
                // ProductID wird bei der Suche nicht verwendet.
                myProductID = 0;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }
        private void InitializeDisplay()
        {
            try
            {
                {
                    // The insertion order fixes the index sent for each setting, so the item order
                    // here must match the report layout in ExchangeInputAndOutputReports.
                    DefInstance.cboBaudrate.Items.Insert(0, "9600");
                    DefInstance.cboBaudrate.Items.Insert(1, "19200");
                    DefInstance.cboBaudrate.Items.Insert(2, "38400");
                    DefInstance.cboBaudrate.Items.Insert(3, "57600");
                    DefInstance.cboBaudrate.Items.Insert(4, "115200");


                    DefInstance.cboDatabits.Items.Insert(0, "5 Datenbits");
                    DefInstance.cboDatabits.Items.Insert(1, "6 Datenbits");
                    DefInstance.cboDatabits.Items.Insert(2, "7 Datenbits");
                    DefInstance.cboDatabits.Items.Insert(3, "8 Datenbits");

                    DefInstance.cboStopbits.Items.Insert(0, "1 Stopbit");
                    DefInstance.cboStopbits.Items.Insert(1, "2 Stopbits");


                    DefInstance.cboParity.Items.Insert(0, "No Parity");
                    DefInstance.cboParity.Items.Insert(1, "Odd Parity");
                    DefInstance.cboParity.Items.Insert(2, "Even Parity");
                    DefInstance.cboParity.Items.Insert(3, "Mark Parity");
                    DefInstance.cboParity.Items.Insert(4, "Space Parity");

                    DefInstance.cboSprache.Items.Insert(0, "de");
                    DefInstance.cboSprache.Items.Insert(1, "us");
                    DefInstance.cboSprache.Items.Insert(2, "fr");

                    DefInstance.cboOpMode.Items.Insert(0, "CDC-Mode");
                    DefInstance.cboOpMode.Items.Insert(1, "HID-Mode");

                    DefInstance.cboBootloader.Items.Insert(0, "Bootloader inaktiv");
                    DefInstance.cboBootloader.Items.Insert(1, "BL aktiv - Admitto-FW-Update");

                    DefInstance.cboIfType.Items.Insert(0, "Hupe deaktiviert");
                    DefInstance.cboIfType.Items.Insert(1, "Hupe aktiviert");

                    // Every list gets a selection so the checked casts in
                    // ExchangeInputAndOutputReports never see -1. The defaults are 9600 baud, 8
                    // data bits, 1 stop bit, no parity, "de", CDC-Mode, bootloader inactive and
                    // horn off.
                    DefInstance.cboBaudrate.SelectedIndex = 0;
                    DefInstance.cboDatabits.SelectedIndex = 3;
                    DefInstance.cboStopbits.SelectedIndex = 0;
                    DefInstance.cboParity.SelectedIndex = 0;
                    DefInstance.cboSprache.SelectedIndex = 0;
                    DefInstance.cboOpMode.SelectedIndex = 0;
                    DefInstance.cboBootloader.SelectedIndex = 0;
                    DefInstance.cboIfType.SelectedIndex = 0;

                    // The send button stays hidden until FindTheHid finds a matching device.
                    DefInstance.cmdOnce.Hide();
                }
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }
        /// <summary>
        /// Control.Invoke runs AccessForm on the thread that owns the form and waits for it to
        /// finish, so log updates keep their order.
        /// </summary>
        private void MyMarshalToForm(string action, string textToDisplay)
        {
            var arguments = new object[] { action, textToDisplay };
            var marshalToForm = new MarshalToForm(AccessForm);
            _ = Invoke(marshalToForm, arguments);
        }
        /// <summary>
        /// Searches first if no device is known. After each step it waits half a second on the
        /// calling thread, which is the UI thread for both the button and the timer.
        /// </summary>
        private void ReadAndWriteToDevice()
        {
            try
            {
                if (!MyDeviceDetected)
                {
                    // The search result becomes the detected flag directly, so a failed search
                    // skips the exchange below.
                    MyDeviceDetected = FindTheHid();
                    System.Threading.Thread.Sleep(500);
                }

                if (MyDeviceDetected)

                {
                    ExchangeInputAndOutputReports();
                    System.Threading.Thread.Sleep(500);
                }
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                frmMain.HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Besides selecting the last line, it keeps the log bounded. Once there are more than 1000
        /// entries, 800 are removed from index 1, keeping the first line; 1001 entries become 201.
        /// </summary>
        private void ScrollToBottomOfListBox()
        {
            try
            {
                // Scroll to the bottom of the listbox.
                lstResults.SelectedIndex = checked(lstResults.Items.Count - 1);
                // ' If the listbox is filled, remove the top entries to keep it from filling up.
                if (lstResults.Items.Count > 1000)
                {
                    int i = 1;
                    do
                    {
                        lstResults.Items.RemoveAt(1);
                        i = checked(i + 1);
                    }

                    while (i <= 800);
                }
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }
        /// <summary>
        /// Asks the driver for 8 input buffers on HIDHandle, then queries the count back through
        /// GetInputReportBufferSize.
        /// </summary>
        private void SetInputReportBufferSize()
        {
            try
            {
                int numberOfInputReportBuffers = 8;
                MyHID.SetNumberOfInputBuffers(HIDHandle, numberOfInputReportBuffers);
                GetInputReportBufferSize();
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }
        /// <summary>
        /// 0 means "no handle", so calling this twice is harmless. The order of the closes does not
        /// matter because each handle is independent.
        /// </summary>
        private void CloseHandles()
        {
            // schließt die Handles der letzten Suche und setzt sie auf 0
            if (HIDHandle != 0)
                _ = FileIOApiDeclarations.CloseHandle(HIDHandle);
            if (ReadHandle != 0)
                _ = FileIOApiDeclarations.CloseHandle(ReadHandle);
            if (WriteHandle != 0)
                _ = FileIOApiDeclarations.CloseHandle(WriteHandle);
            // The chained assignment resets all three handles to 0 in one statement.
            HIDHandle = ReadHandle = WriteHandle = 0;
        }
        private void Shutdown()
        {
            try
            {
                CloseHandles();
                // Runs even if no device was ever registered, in which case the stored
                // notification handle is still the default value.
                MyDeviceManagement.StopReceivingDeviceNotifications(DeviceNotificationHandle);
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }
        /// <summary>
        /// Builds a fresh Hid instance, fills the drop-downs and leaves the polling timer off with
        /// a one-second interval, so only button clicks talk to the device.
        /// </summary>
        private void Startup()
        {
            try
            {
                MyHID = new Hid();
                InitializeDisplay();
                tmrContinuousDataCollect.Enabled = false;
                tmrContinuousDataCollect.Interval = 1000;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }
        /// <summary>
        /// Lets other code append a log line directly. Because it does not marshal, it must be
        /// called on the UI thread.
        /// </summary>
        public void AddItemsToLstResults(ref string ItemsToAdd)
        {
            _ = lstResults.Items.Add(ItemsToAdd);
        }
        /// <summary>
        /// While the timer is enabled, each tick repeats the same search-and-send step as the send
        /// button.
        /// </summary>
        private void tmrContinuousDataCollect_Tick(object eventSender, EventArgs eventArgs)
        {
            try
            {
                ReadAndWriteToDevice();
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                frmMain.HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Does the same as the vendor-ID handler and forces a new search on the next send.
        /// </summary>
        private void txtProductID_TextChanged(object sender, EventArgs e)
        {
            try
            {
                DeviceHasChanged();
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }
        private void txtVendorID_TextChanged(object sender, EventArgs e)
        {
            try
            {
                DeviceHasChanged();
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }
        /// <summary>
        /// WM_DEVICECHANGE messages reach this window because FindTheHid registered its handle. The
        /// base procedure still runs for every message, including device changes, so normal window
        /// handling is kept.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                // WM_DEVICECHANGE
                if (m.Msg == 0x0219)
                {
                    OnDeviceChange(m);
                }

                base.WndProc(ref m);
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                HandleException(Name, ex);
                ProjectData.ClearProjectError();
            }
        }
        /// <summary>
        /// Static so that any method can report an error. It shows the message, the module name
        /// passed in and the name of the method that threw, in a modal box that blocks until
        /// dismissed.
        /// </summary>
        public static void HandleException(string moduleName, Exception e)
        {
            // Provide information for debugging.
            try
            {
                string message = "Exception: " + e.Message + CrLf + "Module: " + moduleName + CrLf + "Method: " + e.TargetSite.Name;
                string caption = "Unexpected Exception";
                _ = MessageBox.Show(message, caption, MessageBoxButtons.OK);
            }
            finally
            {
            }
        }
        #region --- Events ---

        #endregion

        /// <summary>
        /// Attached by the lstResults setter. It does nothing, and removing it requires removing
        /// the setter wiring as well.
        /// </summary>
        private void lstResults_SelectedIndexChanged(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Attached by the GroupBoxSettings setter and intentionally empty.
        /// </summary>
        private void GroupBoxSettings_Enter(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Attached by the lblInterface setter. Clicking the label has no effect.
        /// </summary>
        private void lblInterface_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Attached by the cboSprache setter. A language change is only sent when the report is
        /// next written.
        /// </summary>
        private void cboSprache_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
    }
}
