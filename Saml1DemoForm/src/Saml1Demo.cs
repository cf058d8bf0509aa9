/*
 * Runs a Windows Forms demo of SAML 1.x objects from the referenced SAML library. It builds
 * assertions, requests and responses, marshals them to XML and parses them back, and signs and
 * verifies them with X.509 certificates loaded from keystore or certificate files. Each button
 * handler clears the output pane, runs its steps in a fixed order, reports progress through
 * WriteLine in one of three colours, and sends any exception to ShowError. The handlers share
 * certificate fields that must be loaded before signing or validation, and data directories that
 * are computed lazily from WorkingDir. Field values on the signing and verifying tabs are read
 * from stored settings in OnLoad and written back in OnClosed.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ComponentPro.Saml1;
using ComponentPro.Saml1.Binding;
using ComponentPro.Saml;
using ComponentPro.Saml.Binding;
using Attribute=ComponentPro.Saml1.Attribute;
using System.Drawing;
using System.ComponentModel;

namespace Saml1Demo
{
    /// <summary>
    /// Form that hosts the four demo tabs together with their handlers. All the handlers run on the
    /// UI thread and share the path and certificate fields declared in this class, so each one sets
    /// the fields it needs before it reads them.
    /// </summary>
    public class Saml1Demo : Form
    {
        /// <summary>
        /// Shared password for the bundled test keystores, also used as the default in the signing
        /// password field.
        /// </summary>
        private const string CertPassword = "password";
        /// <summary>
        /// Colours passed to WriteLine: plain progress and result lines, pretty-printed XML dumps,
        /// and error lines such as a bad issuer.
        /// </summary>
        private readonly Color InformationColor = Color.White;
        private readonly Color XmlColor = Color.FromArgb(254, 213, 98);
        private readonly Color ErrorColor = Color.Red;
        /// <summary>
        /// Stays null until AssertionDataDir first computes it. The other data-directory fields and
        /// _workingDir follow the same compute-once pattern.
        /// </summary>
        private string _assertionDataDir;
        /// <summary>
        /// Set by LoadAssertionTestCertificateAndKey when GenerateAssertionSignature runs.
        /// VerifyAssertionSignature reads it later in the same click, so it must be loaded before
        /// verification starts.
        /// </summary>
        private X509Certificate2 _assertionX509Certificate;

        /// <summary>
        /// The constructor only builds the controls. Stored settings are applied later in OnLoad,
        /// once the controls they fill exist.
        /// </summary>
        public Saml1Demo()
        {
            try
            {
                // A failure here is reported and recorded rather than rethrown, so the form still
                // gets created and OnLoad can close it.
                InitializeComponent();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Error");
                _exception = true;
            }
        }
        /// <summary>
        /// These five bare file names are defaults only. btnTestProtocolSignature_Click replaces
        /// all of them with full paths under ProtocolDataDir before any of them is read.
        /// </summary>
        private string _protocolCertFileName = "test.pfx";
        private string _protocolUnsignedRequestFileName = "UnsignedRequest.xml";
        private string _protocolSignedRequestFileName = "SignedRequest.xml";
        private string _protocolUnsignedResponseFileName = "UnsignedResponse.xml";
        private string _protocolSignedResponseFileName = "SignedResponse.xml";
        /// <summary>
        /// Filled by LoadProtocolTestCertificateAndKey and used to sign both the request and the
        /// response in one protocol-signature click.
        /// </summary>
        private X509Certificate2 _protocolX509Certificate;
        private string _protocolDataDir;

        /// <summary>
        /// Base folder for the default paths that LoadSignConfig puts into the signing fields.
        /// </summary>
        private string _signDataDir;
        /// <summary>
        /// Set by LoadSignKeyAndCertificate at the start of btnSign_Click. SignAssertion,
        /// SignRequest and SignResponse all sign with it, so it must be loaded before any of them
        /// runs.
        /// </summary>
        private X509Certificate2 _signX509Certificate;

        /// <summary>
        /// Base folder for the default verification paths that LoadVerifyConfig uses.
        /// </summary>
        private string _verifyDataDir;
        /// <summary>
        /// Set by LoadVerifyCertificate. Each Verify* method passes it to Validate, so it is
        /// replaced on every Verify click.
        /// </summary>
        private X509Certificate2 _verifyX509Certificate;

        /// <summary>
        /// Cached application base directory, always with a trailing backslash once computed.
        /// </summary>
        private string _workingDir;
        /// <summary>
        /// Assigned only in the constructor, and readonly, so OnLoad and OnClosed both see the same
        /// value for the life of the form.
        /// </summary>
        private readonly bool _exception;
        #region "Saml Properties  "

        /// <summary>
        /// Folder that holds the assertion test keystore, UnsignedAssertion.xml and the
        /// SignedAssertion.xml written by btnTestSignature_Click. Callers append a backslash and a
        /// file name to it.
        /// </summary>
        public string AssertionDataDir
        {
            get
            {
                if (_assertionDataDir == null)
                {
                    _assertionDataDir = WorkingDir;
                    // A Data folder two levels above the base directory is preferred when it
                    // exists. Otherwise the Data folder under the base directory is used. The
                    // result is cached after the first read.
                    _assertionDataDir += Directory.Exists(_assertionDataDir + @"..\\..\\Data\SamlAssertion") ? @"..\\..\\Data\SamlAssertion" : "Data\\SamlAssertion";
                }
                return _assertionDataDir;
            }
        }

        

        
        /// <summary>
        /// Folder for the protocol test keystore and the unsigned and signed request and response
        /// files. btnTestProtocolSignature_Click builds all five of its paths from it.
        /// </summary>
        public string ProtocolDataDir
        {
            get
            {
                if (_protocolDataDir == null)
                {
                    _protocolDataDir = WorkingDir;
                    // Same lookup as AssertionDataDir: the directory two levels up first, then
                    // Data under the base directory. It is computed once and cached.
                    _protocolDataDir += Directory.Exists(_protocolDataDir + @"..\\..\\Data\SamlProtocol") ? @"..\\..\\Data\SamlProtocol" : "Data\\SamlProtocol";
                }
                return _protocolDataDir;
            }
        }

        

        

        
        /// <summary>
        /// Read only by LoadSignConfig to build default field values. It uses the same two-location
        /// lookup and caching as the other data-directory properties.
        /// </summary>
        public string SignDataDir
        {
            get
            {
                if (_signDataDir == null)
                {
                    _signDataDir = WorkingDir;
                    _signDataDir += Directory.Exists(_signDataDir + @"..\\..\\Data\SamlSign") ? @"..\\..\\Data\SamlSign" : "Data\\SamlSign";
                }
                return _signDataDir;
            }
        }


        

        /// <summary>
        /// Read only by LoadVerifyConfig to build the default certificate and XML paths for the
        /// verifying tab.
        /// </summary>
        public string VerifyDataDir
        {
            get
            {
                if (_verifyDataDir == null)
                {
                    _verifyDataDir = WorkingDir;
                    _verifyDataDir += Directory.Exists(_verifyDataDir + @"..\\..\\Data\SamlVerify") ? @"..\\..\\Data\SamlVerify" : "Data\\SamlVerify";
                }
                return _verifyDataDir;
            }
        }

        #endregion
        #region "Overrides  "

        /// <summary>
        /// Starts from the application domain's base directory rather than the process's current
        /// directory, so the data folders are found wherever the program is launched from.
        /// </summary>
        public string WorkingDir
        {
            get
            {
                if (_workingDir == null)
                {
                    // A trailing backslash is guaranteed so that the data-directory properties can
                    // append relative paths directly. For example, "C:\App" becomes "C:\App\" and
                    // an existing "C:\App\" is kept.
                    _workingDir = AppDomain.CurrentDomain.BaseDirectory.EndsWith("\\") ?
                        AppDomain.CurrentDomain.BaseDirectory : AppDomain.CurrentDomain.BaseDirectory + '\\';
                }
                return _workingDir;
            }
        }

        /// <summary>
        /// Applies the stored settings once the form loads, after the constructor has built every
        /// control.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // The base call comes first so the Load event is raised before the early close or the
            // settings are applied.
            base.OnLoad(e);
            // _exception is set only when InitializeComponent threw in the constructor.
            if (_exception)
            {
                // Closing here also raises OnClosed, which skips saving because _exception is set.
                Close();
                return;
            }
            // Fills the signing and verifying fields from stored settings. OnClosed writes them
            // back, so values persist between runs.
            LoadSignConfig();
            LoadVerifyConfig();
        }

        /// <summary>
        /// Saving happens before the base call, while the controls can still be read.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // Saves the current field values so that LoadSignConfig and LoadVerifyConfig restore
            // them on the next start; nothing is saved when InitializeComponent threw.
            if (!_exception)
            {
                SaveSignConfig();
                SaveVerifyConfig();
            }
            base.OnClosed(e);
        }

        #endregion
        #region "Main Functions  "

        /// <summary>
        /// Appends one coloured line to the read-only output pane. Every handler reports progress
        /// and results only through this method.
        /// </summary>
        private void WriteLine(string str, Color color)
        {
            // The line break is added here, so callers pass text without one. An indented XML dump
            // is passed as one string and lands as one block.
            string line = str + "\r\n";
            // An empty selection at the end of the text, replaced by SelectedText, appends the
            // line without touching earlier output; its colour is set once the caret is there.
            txtOutput.SelectionStart = txtOutput.Text.Length;
            txtOutput.SelectionColor = color;
            txtOutput.SelectedText = line;
            // Keeps the newest line visible as output grows.
            txtOutput.ScrollToCaret();
        }

        /// <summary>
        /// Static so that any handler can call it, including by class name. All catch blocks in
        /// this form send their exceptions here.
        /// </summary>
        public static void ShowError(Exception exc)
        {
            // Only one level of nesting is unwrapped. When an inner exception exists, its message
            // is shown instead of the outer one, and deeper inner exceptions are ignored.
            string msg = exc.InnerException == null ?
                string.Format("An error occurred: {0}", exc.Message) : string.Format("An error occurred: {0}", exc.InnerException.Message);
            MessageBox.Show(msg, "Error");
        }

        /// <summary>
        /// Loads an XML file for the assertion test, the protocol test and the verifying tab.
        /// LoadSignXmlDocument repeats these same settings for the signing tab.
        /// </summary>
        private static XmlDocument LoadXmlDocument(string fileName)
        {
            XmlDocument document = new XmlDocument();
            // Signatures are computed over the exact text of the document, so whitespace must
            // survive loading. If it is normalised, a signed file read back can fail verification,
            // and a signature made here can fail once the file is saved and reloaded.
            document.PreserveWhitespace = true;
            // With no resolver, external DTDs and entities are never fetched while loading, so
            // loading needs no network or file access beyond the named file.
            document.XmlResolver = null;
            // A missing file or malformed XML throws here. The exception reaches the calling
            // handler's catch block and is shown by ShowError.
            document.Load(fileName);
            return document;
        }

        #endregion


        #region " Windows Form Designer generated code "
        /// <summary>
        /// Standard form disposal: the component container is released only on an explicit Dispose,
        /// not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Controls created in InitializeComponent. The handlers read them directly by these names.
        /// </summary>
        private Button btnTestAssertion;
        private Label label2;
        private Button btnTestSignature;
        private Label label1;
        private RichTextBox txtOutput;
        private TabControl tabControl;
        private TabPage tabPageAssertion;
        private TabPage tabPageProtocol;
        private TabPage tabPageSigning;
        private Label label3;
        private Button btnTestProtocolSignature;
        private Label label4;
        private Button btnTestProtocol;
        private TabPage tabPageVerifying;
        private Button btnOutput;
        private TextBox txtSignOutput;
        private Label lblOutput;
        private Label label5;
        private ComboBox cbxSignType;
        private Label label6;
        private Button btnSign;
        private TextBox txtSignPassword;
        private Label lblPassword;
        private Button btnBrowseSamlAssertion;
        private TextBox txtSignFile;
        private Label lblSamlAssertion;
        private Button btnBrowseKeystore;
        private TextBox txtSignKeystore;
        private Label lblKeystore;
        private Label label7;
        private ComboBox cbxVerifyType;
        private Label label8;
        private Button btnVerify;
        private Button btnVerifyFileBrowse;
        private TextBox txtVerifyFile;
        private Label label9;
        private Button btnVerifyCertBrowse;
        private TextBox txtVerifyCert;
        private Label label10;
        /// <summary>
        /// InitializeComponent never assigns this container, which is why Dispose checks it for
        /// null.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Lays out the four tab pages, wires each button's Click event to a handler in this class,
        /// and places txtOutput below the tab control. The item order of cbxSignType and
        /// cbxVerifyType set here is the order the switch statements in btnSign_Click and
        /// btnVerify_Click depend on.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnTestAssertion = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.btnTestSignature = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.txtOutput = new System.Windows.Forms.RichTextBox();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageVerifying = new System.Windows.Forms.TabPage();
            this.label7 = new System.Windows.Forms.Label();
            this.cbxVerifyType = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.btnVerify = new System.Windows.Forms.Button();
            this.btnVerifyFileBrowse = new System.Windows.Forms.Button();
            this.txtVerifyFile = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.btnVerifyCertBrowse = new System.Windows.Forms.Button();
            this.txtVerifyCert = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.tabPageAssertion = new System.Windows.Forms.TabPage();
            this.tabPageProtocol = new System.Windows.Forms.TabPage();
            this.label3 = new System.Windows.Forms.Label();
            this.btnTestProtocolSignature = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.btnTestProtocol = new System.Windows.Forms.Button();
            this.tabPageSigning = new System.Windows.Forms.TabPage();
            this.btnOutput = new System.Windows.Forms.Button();
            this.txtSignOutput = new System.Windows.Forms.TextBox();
            this.lblOutput = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.cbxSignType = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.btnSign = new System.Windows.Forms.Button();
            this.txtSignPassword = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.btnBrowseSamlAssertion = new System.Windows.Forms.Button();
            this.txtSignFile = new System.Windows.Forms.TextBox();
            this.lblSamlAssertion = new System.Windows.Forms.Label();
            this.btnBrowseKeystore = new System.Windows.Forms.Button();
            this.txtSignKeystore = new System.Windows.Forms.TextBox();
            this.lblKeystore = new System.Windows.Forms.Label();
            this.tabPageVerifying.SuspendLayout();
            this.tabPageAssertion.SuspendLayout();
            this.tabPageProtocol.SuspendLayout();
            this.tabPageSigning.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnTestAssertion
            // 
            this.btnTestAssertion.Location = new System.Drawing.Point(12, 87);
            this.btnTestAssertion.Name = "btnTestAssertion";
            this.btnTestAssertion.Size = new System.Drawing.Size(119, 23);
            this.btnTestAssertion.TabIndex = 20;
            this.btnTestAssertion.Text = "Test SAML Assertion";
            this.btnTestAssertion.Click += new System.EventHandler(this.btnTestAssertion_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(11, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(278, 75);
            this.label2.TabIndex = 22;
            this.label2.Text = "Press \"Test SAML Assertion\" to test:\r\n  1. Creating a SAML assertion\r\n  2. Marshal" +
                "ing to XML\r\n  3. Unmarshaling from XML\r\n  4. Iterating through all fields in th" +
                "e assertion.";
            // 
            // btnTestSignature
            // 
            this.btnTestSignature.Location = new System.Drawing.Point(338, 87);
            this.btnTestSignature.Name = "btnTestSignature";
            this.btnTestSignature.Size = new System.Drawing.Size(119, 23);
            this.btnTestSignature.TabIndex = 23;
            this.btnTestSignature.Text = "Test SAML Signature";
            this.btnTestSignature.Click += new System.EventHandler(this.btnTestSignature_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(337, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(278, 62);
            this.label1.TabIndex = 24;
            this.label1.Text = "Press Test SAML Signature to test:\r\n   1. Generating an XML signature over a SAM" +
                "L assertion\r\n   2. Verifying an XML signature over a SAML assertion.";
            // 
            // txtOutput
            // 
            this.txtOutput.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtOutput.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(141)))), ((int)(((byte)(147)))), ((int)(((byte)(156)))));
            this.txtOutput.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtOutput.Location = new System.Drawing.Point(5, 211);
            this.txtOutput.Name = "txtOutput";
            this.txtOutput.ReadOnly = true;
            this.txtOutput.Size = new System.Drawing.Size(657, 193);
            this.txtOutput.TabIndex = 25;
            this.txtOutput.Text = "";
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Location = new System.Drawing.Point(4, 8);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(658, 197);
            this.tabControl.TabIndex = 27;
            this.tabControl.TabPages.AddRange(new System.Windows.Forms.TabPage[] {
            this.tabPageAssertion,
            this.tabPageProtocol,
            this.tabPageSigning,
            this.tabPageVerifying});
            // 
            // tabPageVerifying
            // 
            this.tabPageVerifying.Controls.Add(this.label7);
            this.tabPageVerifying.Controls.Add(this.cbxVerifyType);
            this.tabPageVerifying.Controls.Add(this.label8);
            this.tabPageVerifying.Controls.Add(this.btnVerify);
            this.tabPageVerifying.Controls.Add(this.btnVerifyFileBrowse);
            this.tabPageVerifying.Controls.Add(this.txtVerifyFile);
            this.tabPageVerifying.Controls.Add(this.label9);
            this.tabPageVerifying.Controls.Add(this.btnVerifyCertBrowse);
            this.tabPageVerifying.Controls.Add(this.txtVerifyCert);
            this.tabPageVerifying.Controls.Add(this.label10);
            this.tabPageVerifying.Location = new System.Drawing.Point(0, 0);
            this.tabPageVerifying.Name = "tabPageVerifying";
            this.tabPageVerifying.Size = new System.Drawing.Size(0, 0);
            this.tabPageVerifying.TabIndex = 3;
            this.tabPageVerifying.Text = "Verifying Signature";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(14, 9);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(630, 30);
            this.label7.TabIndex = 32;
            this.label7.Text = "This sample demonstrates verifying SAML assertions, requests and responses using" +
                " XML digital signatures.";
            // 
            // cbxVerifyType
            // 
            this.cbxVerifyType.DrawMode = System.Windows.Forms.DrawMode.Normal;
            this.cbxVerifyType.DroppedDown = false;
            this.cbxVerifyType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxVerifyType.FormatInfo = null;
            this.cbxVerifyType.FormatString = "";
            this.cbxVerifyType.FormattingEnabled = true;
            this.cbxVerifyType.Items.AddRange(new object[] {
            "Assertion",
            "Request",
            "Response"});
            this.cbxVerifyType.Location = new System.Drawing.Point(109, 97);
            this.cbxVerifyType.Name = "cbxVerifyType";
            this.cbxVerifyType.Size = new System.Drawing.Size(143, 21);
            this.cbxVerifyType.Sorted = false;
            this.cbxVerifyType.TabIndex = 29;
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(17, 102);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(61, 13);
            this.label8.TabIndex = 30;
            this.label8.Text = "Input Type:";
            // 
            // btnVerify
            // 
            this.btnVerify.Location = new System.Drawing.Point(569, 141);
            this.btnVerify.Name = "btnVerify";
            this.btnVerify.Size = new System.Drawing.Size(75, 23);
            this.btnVerify.TabIndex = 31;
            this.btnVerify.Text = "Verify";
            this.btnVerify.Click += new System.EventHandler(this.btnVerify_Click);
            // 
            // btnVerifyFileBrowse
            // 
            this.btnVerifyFileBrowse.Location = new System.Drawing.Point(616, 72);
            this.btnVerifyFileBrowse.Name = "btnVerifyFileBrowse";
            this.btnVerifyFileBrowse.Size = new System.Drawing.Size(29, 21);
            this.btnVerifyFileBrowse.TabIndex = 28;
            this.btnVerifyFileBrowse.Text = "...";
            this.btnVerifyFileBrowse.Click += new System.EventHandler(this.btnVerifyBrowseSamlAssertion_Click);
            // 
            // txtVerifyFile
            // 
            this.txtVerifyFile.Location = new System.Drawing.Point(109, 72);
            this.txtVerifyFile.Name = "txtVerifyFile";
            this.txtVerifyFile.Size = new System.Drawing.Size(500, 21);
            this.txtVerifyFile.TabIndex = 27;
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(17, 70);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(78, 26);
            this.label9.TabIndex = 26;
            this.label9.Text = "SAML Protocol\r\nXML file:";
            // 
            // btnVerifyCertBrowse
            // 
            this.btnVerifyCertBrowse.Location = new System.Drawing.Point(616, 45);
            this.btnVerifyCertBrowse.Name = "btnVerifyCertBrowse";
            this.btnVerifyCertBrowse.Size = new System.Drawing.Size(29, 21);
            this.btnVerifyCertBrowse.TabIndex = 25;
            this.btnVerifyCertBrowse.Text = "...";
            this.btnVerifyCertBrowse.Click += new System.EventHandler(this.btnVerifyBrowseKeystore_Click);
            // 
            // txtVerifyCert
            // 
            this.txtVerifyCert.Location = new System.Drawing.Point(109, 47);
            this.txtVerifyCert.Name = "txtVerifyCert";
            this.txtVerifyCert.Size = new System.Drawing.Size(500, 21);
            this.txtVerifyCert.TabIndex = 24;
            // 
            // label10
            // 
            this.label10.Location = new System.Drawing.Point(17, 50);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(76, 13);
            this.label10.TabIndex = 23;
            this.label10.Text = "Certificate File:";
            // 
            // tabPageAssertion
            // 
            this.tabPageAssertion.Controls.Add(this.label1);
            this.tabPageAssertion.Controls.Add(this.label2);
            this.tabPageAssertion.Controls.Add(this.btnTestSignature);
            this.tabPageAssertion.Controls.Add(this.btnTestAssertion);
            this.tabPageAssertion.Location = new System.Drawing.Point(1, 1);
            this.tabPageAssertion.Name = "tabPageAssertion";
            this.tabPageAssertion.Size = new System.Drawing.Size(656, 176);
            this.tabPageAssertion.TabIndex = 0;
            this.tabPageAssertion.Text = "Assertion Test";
            // 
            // tabPageProtocol
            // 
            this.tabPageProtocol.Controls.Add(this.label3);
            this.tabPageProtocol.Controls.Add(this.btnTestProtocolSignature);
            this.tabPageProtocol.Controls.Add(this.label4);
            this.tabPageProtocol.Controls.Add(this.btnTestProtocol);
            this.tabPageProtocol.Location = new System.Drawing.Point(0, 0);
            this.tabPageProtocol.Name = "tabPageProtocol";
            this.tabPageProtocol.Size = new System.Drawing.Size(0, 0);
            this.tabPageProtocol.TabIndex = 1;
            this.tabPageProtocol.Text = "Protocol Test";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(308, 8);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(345, 62);
            this.label3.TabIndex = 28;
            this.label3.Text = "Press \"Test SAML Protocol Signature\" to test:\r\n  1. Generating an XML signature" +
                " over a SAML request and response\r\n  2. Verifying an XML signature over a SAM" +
                "L request and response.";
            // 
            // btnTestProtocolSignature
            // 
            this.btnTestProtocolSignature.Location = new System.Drawing.Point(311, 86);
            this.btnTestProtocolSignature.Name = "btnTestProtocolSignature";
            this.btnTestProtocolSignature.Size = new System.Drawing.Size(162, 23);
            this.btnTestProtocolSignature.TabIndex = 27;
            this.btnTestProtocolSignature.Text = "Test SAML Protocol Signature";
            this.btnTestProtocolSignature.Click += new System.EventHandler(this.btnTestProtocolSignature_Click);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(10, 8);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(310, 75);
            this.label4.TabIndex = 26;
            this.label4.Text = "Press \"Test SAML Protocol\" to test:\r\n  1. Creating SAML request and response\r\n  2" +
                ". Marshaling to XML\r\n  3. Unmarshaling from XML";
            // 
            // btnTestProtocol
            // 
            this.btnTestProtocol.Location = new System.Drawing.Point(13, 86);
            this.btnTestProtocol.Name = "btnTestProtocol";
            this.btnTestProtocol.Size = new System.Drawing.Size(119, 23);
            this.btnTestProtocol.TabIndex = 25;
            this.btnTestProtocol.Text = "Test SAML Protocol";
            this.btnTestProtocol.Click += new System.EventHandler(this.btnTestProtocol_Click);
            // 
            // tabPageSigning
            // 
            this.tabPageSigning.Controls.Add(this.btnOutput);
            this.tabPageSigning.Controls.Add(this.txtSignOutput);
            this.tabPageSigning.Controls.Add(this.lblOutput);
            this.tabPageSigning.Controls.Add(this.label5);
            this.tabPageSigning.Controls.Add(this.cbxSignType);
            this.tabPageSigning.Controls.Add(this.label6);
            this.tabPageSigning.Controls.Add(this.btnSign);
            this.tabPageSigning.Controls.Add(this.txtSignPassword);
            this.tabPageSigning.Controls.Add(this.lblPassword);
            this.tabPageSigning.Controls.Add(this.btnBrowseSamlAssertion);
            this.tabPageSigning.Controls.Add(this.txtSignFile);
            this.tabPageSigning.Controls.Add(this.lblSamlAssertion);
            this.tabPageSigning.Controls.Add(this.btnBrowseKeystore);
            this.tabPageSigning.Controls.Add(this.txtSignKeystore);
            this.tabPageSigning.Controls.Add(this.lblKeystore);
            this.tabPageSigning.Location = new System.Drawing.Point(0, 0);
            this.tabPageSigning.Name = "tabPageSigning";
            this.tabPageSigning.Size = new System.Drawing.Size(0, 0);
            this.tabPageSigning.TabIndex = 2;
            this.tabPageSigning.Text = "Signing SAML Object";
            // 
            // btnOutput
            // 
            this.btnOutput.Location = new System.Drawing.Point(404, 95);
            this.btnOutput.Name = "btnOutput";
            this.btnOutput.Size = new System.Drawing.Size(29, 21);
            this.btnOutput.TabIndex = 40;
            this.btnOutput.Text = "...";
            this.btnOutput.Click += new System.EventHandler(this.btnSignOutput_Click);
            // 
            // txtSignOutput
            // 
            this.txtSignOutput.Location = new System.Drawing.Point(104, 96);
            this.txtSignOutput.Name = "txtSignOutput";
            this.txtSignOutput.Size = new System.Drawing.Size(296, 21);
            this.txtSignOutput.TabIndex = 39;
            // 
            // lblOutput
            // 
            this.lblOutput.Location = new System.Drawing.Point(12, 98);
            this.lblOutput.Name = "lblOutput";
            this.lblOutput.Size = new System.Drawing.Size(83, 13);
            this.lblOutput.TabIndex = 38;
            this.lblOutput.Text = "Output XML file:";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(9, 6);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(634, 30);
            this.label5.TabIndex = 37;
            this.label5.Text = "This sample demonstrates signing SAML assertions, requests and responses using XM" +
                "L digital signatures.";
            // 
            // cbxSignType
            // 
            this.cbxSignType.DrawMode = System.Windows.Forms.DrawMode.Normal;
            this.cbxSignType.DroppedDown = false;
            this.cbxSignType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxSignType.FormatInfo = null;
            this.cbxSignType.FormatString = "";
            this.cbxSignType.FormattingEnabled = true;
            this.cbxSignType.Items.AddRange(new object[] {
            "Assertion",
            "Request",
            "Response"});
            this.cbxSignType.Location = new System.Drawing.Point(502, 69);
            this.cbxSignType.Name = "cbxSignType";
            this.cbxSignType.Size = new System.Drawing.Size(143, 21);
            this.cbxSignType.Sorted = false;
            this.cbxSignType.TabIndex = 34;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(435, 73);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(61, 13);
            this.label6.TabIndex = 35;
            this.label6.Text = "Input Type:";
            // 
            // btnSign
            // 
            this.btnSign.Location = new System.Drawing.Point(570, 141);
            this.btnSign.Name = "btnSign";
            this.btnSign.Size = new System.Drawing.Size(75, 23);
            this.btnSign.TabIndex = 36;
            this.btnSign.Text = "Sign";
            this.btnSign.Click += new System.EventHandler(this.btnSign_Click);
            // 
            // txtSignPassword
            // 
            this.txtSignPassword.Location = new System.Drawing.Point(502, 44);
            this.txtSignPassword.Name = "txtSignPassword";
            this.txtSignPassword.PasswordChar = '*';
            this.txtSignPassword.Size = new System.Drawing.Size(143, 21);
            this.txtSignPassword.TabIndex = 29;
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new System.Drawing.Point(435, 47);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(56, 13);
            this.lblPassword.TabIndex = 33;
            this.lblPassword.Text = "Password:";
            // 
            // btnBrowseSamlAssertion
            // 
            this.btnBrowseSamlAssertion.Location = new System.Drawing.Point(404, 69);
            this.btnBrowseSamlAssertion.Name = "btnBrowseSamlAssertion";
            this.btnBrowseSamlAssertion.Size = new System.Drawing.Size(29, 21);
            this.btnBrowseSamlAssertion.TabIndex = 32;
            this.btnBrowseSamlAssertion.Text = "...";
            this.btnBrowseSamlAssertion.Click += new System.EventHandler(this.btnSignBrowseSamlAssertion_Click);
            // 
            // txtSignFile
            // 
            this.txtSignFile.Location = new System.Drawing.Point(104, 70);
            this.txtSignFile.Name = "txtSignFile";
            this.txtSignFile.Size = new System.Drawing.Size(296, 21);
            this.txtSignFile.TabIndex = 31;
            // 
            // lblSamlAssertion
            // 
            this.lblSamlAssertion.Location = new System.Drawing.Point(12, 68);
            this.lblSamlAssertion.Name = "lblSamlAssertion";
            this.lblSamlAssertion.Size = new System.Drawing.Size(82, 26);
            this.lblSamlAssertion.TabIndex = 30;
            this.lblSamlAssertion.Text = "SAML Assertion\r\nXML file:";
            // 
            // btnBrowseKeystore
            // 
            this.btnBrowseKeystore.Location = new System.Drawing.Point(404, 43);
            this.btnBrowseKeystore.Name = "btnBrowseKeystore";
            this.btnBrowseKeystore.Size = new System.Drawing.Size(29, 21);
            this.btnBrowseKeystore.TabIndex = 28;
            this.btnBrowseKeystore.Text = "...";
            this.btnBrowseKeystore.Click += new System.EventHandler(this.btnSignBrowseKeystore_Click);
            // 
            // txtSignKeystore
            // 
            this.txtSignKeystore.Location = new System.Drawing.Point(104, 44);
            this.txtSignKeystore.Name = "txtSignKeystore";
            this.txtSignKeystore.Size = new System.Drawing.Size(296, 21);
            this.txtSignKeystore.TabIndex = 27;
            // 
            // lblKeystore
            // 
            this.lblKeystore.Location = new System.Drawing.Point(12, 47);
            this.lblKeystore.Name = "lblKeystore";
            this.lblKeystore.Size = new System.Drawing.Size(70, 13);
            this.lblKeystore.TabIndex = 26;
            this.lblKeystore.Text = "Keystore File:";
            // 
            // Saml1Demo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(668, 410);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.txtOutput);
            this.Name = "Saml1Demo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "UltimateSaml SAML v1.x Demo";
            this.tabPageVerifying.ResumeLayout(false);
            this.tabPageVerifying.PerformLayout();
            this.tabPageAssertion.ResumeLayout(false);
            this.tabPageAssertion.PerformLayout();
            this.tabPageProtocol.ResumeLayout(false);
            this.tabPageProtocol.PerformLayout();
            this.tabPageSigning.ResumeLayout(false);
            this.tabPageSigning.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        #region Assertion

        /// <summary> 
        /// SAML Assertion sample
        /// </summary>
        private static Assertion CreateAssertion()
        {
            // Builds an assertion in memory with one authentication statement and one attribute
            // statement. btnTestAssertion_Click marshals it to XML and parses it back.
            Assertion assertion = new Assertion();
            // ProcessAssertion rejects any other issuer, so this value and the check there must
            // change together.
            assertion.Issuer = "urn:test";
            // The validity window is built from a one-hour span. ProcessAssertion checks it with
            // IsWithin, so an assertion reprocessed after the window fails that check.
            assertion.Conditions = new Conditions(new TimeSpan(1, 0, 0));
            // Records that the subject authenticated with a password, using the SAML 1.0 method
            // URI.
            AuthenticationStatement authenStatement = new AuthenticationStatement("urn:oasis:names:tc:SAML:1.0:am:password");
            // The X509SubjectName format means the value is a distinguished name. ProcessAssertion
            // prints this value as the name identifier.
            NameIdentifier nameIdentifier = new NameIdentifier("urn:test", "urn:oasis:names:tc:SAML:1.1:nameid-format:X509SubjectName",
                "uid=test,ou=People,dc=test,dc=com");
            // Bearer confirmation: the subject is confirmed by whoever presents the assertion.
            SubjectConfirmation confirmation = new SubjectConfirmation("urn:oasis:names:tc:SAML:1.0:cm:bearer");
            authenStatement.Subject = new Subject(nameIdentifier, confirmation);
            assertion.Statements.Add(authenStatement);

            AttributeStatement attributeStatement = new AttributeStatement();
            // Both statements share one Subject instance, so a change to one is seen by the other.
            attributeStatement.Subject = authenStatement.Subject;
            // Each attribute has exactly one value, so ProcessAssertion prints every one of these
            // attributes as name=value.
            attributeStatement.Attributes.Add(new Attribute("email", "urn:test", "alex@test.example"));
            attributeStatement.Attributes.Add(new Attribute("FirstName", "urn:test", "Alex"));
            attributeStatement.Attributes.Add(new Attribute("LastName", "urn:test", "Doe"));
            assertion.Statements.Add(attributeStatement);

            return assertion;
        }

        /// <summary>
        /// Overload chosen for Assertion arguments. The SignableSamlObject overload further down
        /// serves requests and responses the same way.
        /// </summary>
        private XmlElement ToXml(Assertion assertion)
        {
            // The element that is both printed and returned. btnTestAssertion_Click parses it back
            // into a new Assertion.
            XmlElement element = assertion.GetXml();
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
            // Indentation affects only the text written to the pane. The returned element is
            // unchanged, so it can be parsed back as is.
            xmlWriter.Formatting = Formatting.Indented;
            element.WriteTo(xmlWriter);
            // The indented text goes to the pane in the XML colour as one block.
            WriteLine(stringWriter.ToString(), XmlColor);
            return element;
        }

        /// <summary>
        /// Reads a parsed assertion back and prints its contents in the order the statements are
        /// enumerated. The checks run in a fixed order: issuer first, then the time window, then
        /// the statements.
        /// </summary>
        private void ProcessAssertion(Assertion assertion)
        {
            // Only the issuer set in CreateAssertion is accepted. The first failed check ends
            // processing and nothing further is printed.
            if (assertion.Issuer != "urn:test")
            {
                WriteLine("Bad issuer.", ErrorColor);
                return;
            }

            // An assertion without Conditions skips the time check entirely.
            if (assertion.Conditions != null && !assertion.Conditions.IsWithin())
            {
                WriteLine("Assertion is no longer valid.", ErrorColor);
                return;
            }

            // Statements of any type other than authentication or attribute are ignored without
            // output.
            foreach (Statement statement in assertion.Statements)
            {
                // The safe cast yields null for other statement types, which sends the loop on to
                // the attribute-statement test.
                AuthenticationStatement authenStatement = statement as AuthenticationStatement;
                if (authenStatement != null)
                {
                    // An authentication statement without a name identifier prints nothing.
                    if (authenStatement.Subject.NameIdentifier != null)
                    {
                        WriteLine("Name identifier: " + authenStatement.Subject.NameIdentifier.Value, InformationColor);
                    }
                }
                else
                {
                    AttributeStatement attrStatement = statement as AttributeStatement;
                    if (attrStatement != null)
                    {
                        foreach (Attribute attribute in attrStatement.Attributes)
                        {
                            // Attributes with no values are skipped. For multi-valued attributes,
                            // only the first value is printed.
                            if (attribute.AttributeValues.Count > 0)
                            {
                                WriteLine("Attribute: " + attribute.Name  + "=" + attribute.AttributeValues[0], InformationColor);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the assertion test keystore from AssertionDataDir. It runs on every signature
        /// click, so a keystore changed on disk is picked up next time.
        /// </summary>
        private void LoadAssertionTestCertificateAndKey()
        {
            string certFileName = AssertionDataDir + "\\Pkey.pfx";
            // The existence check turns a missing keystore into an ArgumentException before the
            // certificate constructor is reached.
            if (!File.Exists(certFileName))
            {
                throw new ArgumentException("The certificate file test.pfx doesn't exist.");
            }

            // Throws if the password does not open the keystore. The caller catches the error and
            // shows it.
            _assertionX509Certificate = new X509Certificate2(certFileName, CertPassword);
        }

        /// <summary>
        /// Loads the key, signs the element in place and prints the whole signed document. The
        /// element must belong to a loaded XmlDocument, because OwnerDocument is written out below.
        /// </summary>
        private Assertion GenerateAssertionSignature(XmlElement xmlElement)
        {
            LoadAssertionTestCertificateAndKey();
            // Wraps the element of the loaded document, so the signature is computed over the XML
            // as loaded, whitespace included.
            Assertion assertion = new Assertion(xmlElement);
            // Uses the private key from the keystore. The certificate must carry one for signing
            // to succeed.
            assertion.Sign(_assertionX509Certificate);
            // Sign only computes the signature. ExportSignature writes it into the element that
            // was passed in, so the owning document carries it when it is saved afterwards. Sign
            // must run first.
            assertion.ExportSignature(xmlElement);

            // The indented copy is for display only. The document itself keeps its original
            // whitespace, so the signature stays valid when it is saved.
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
            xmlWriter.Formatting = Formatting.Indented;
            // Writes the whole owning document, not just the element, so the pane shows exactly
            // what Save will write.
            xmlElement.OwnerDocument.WriteTo(xmlWriter);
            WriteLine(stringWriter.ToString(), XmlColor);
            // Only a message. The save itself is done by btnTestSignature_Click after this method
            // returns.
            WriteLine("Saving to SignedAssertion.xml", InformationColor);
            return assertion;
        }

        /// <summary>
        /// Precondition: _assertionX509Certificate was loaded by GenerateAssertionSignature earlier
        /// in the same click. The three Validate overloads are tried in turn. Only the last result
        /// is returned; the first two are only written to the pane.
        /// </summary>
        private bool VerifyAssertionSignature(Assertion assertion)
        {
            bool verified = assertion.Validate();
            WriteLine("SAML assertion signature verified: " + verified, InformationColor);

            verified = assertion.Validate(_assertionX509Certificate);
            WriteLine("SAML assertion signature verified: " + verified, InformationColor);

            // PublicKey.Key is the bare public key, so this third check validates without the
            // certificate wrapper around it.
            verified = assertion.Validate(_assertionX509Certificate.PublicKey.Key);
            WriteLine("SAML assertion signature verified: " + verified, InformationColor);

            return verified;
        }

        #endregion

        /// <summary>
        /// Shows a full round trip: build, marshal to XML, parse back, then process. Any exception
        /// stops the sequence at that step and is shown in a message box.
        /// </summary>
        private void btnTestAssertion_Click(object sender, EventArgs e)
        {
            try
            {
                // Clearing first means the pane shows only this run's output.
                txtOutput.Clear();
                // {{cs-start:Saml1Demo.AssertionTest}}

                // Creating SAML assertion
                WriteLine("Creating SAML assertion.", InformationColor);
                Assertion assertion = CreateAssertion();

                // Converting SAML assertion to XML
                WriteLine("Converting SAML assertion to XML.", InformationColor);
                // The returned element is the same one printed to the pane, not a re-read copy of
                // the printed text.
                XmlElement element = ToXml(assertion);

                // Creating SAML assertion from XML
                WriteLine("Creating SAML assertion from XML.", InformationColor);
                // The original object is replaced, so ProcessAssertion sees only what survived the
                // XML round trip.
                assertion = new Assertion(element);

                // Processing SAML assertion 
                WriteLine("Processing SAML assertion.", InformationColor);
                ProcessAssertion(assertion);

                // {{cs-end:Saml1Demo.AssertionTest}}
            }
            catch (Exception exc)
            {
                ShowError(exc);
            }
        }

        /// <summary>
        /// Signs UnsignedAssertion.xml, saves the result, reloads it from disk and verifies it with
        /// the same certificate.
        /// </summary>
        private void btnTestSignature_Click(object sender, EventArgs e)
        {
            try
            {
                txtOutput.Clear();
                // {{cs-start:Saml1Demo.AssertionSignature}}
                WriteLine("Loading UnsignedAssertion.xml", InformationColor);
                // Loading Unsigned Assertion
                XmlDocument document = LoadXmlDocument(AssertionDataDir + "\\UnsignedAssertion.xml");

                // Signing unsigned Assertion
                WriteLine("Signing UnsignedAssertion.xml", InformationColor);
                // Signs in place. The signature ends up inside document, which the next line
                // saves. The returned Assertion is not needed here.
                GenerateAssertionSignature(document.DocumentElement);
                // Overwrites any earlier SignedAssertion.xml in the assertion data folder.
                document.Save(AssertionDataDir + "\\SignedAssertion.xml");

                // Reloads the saved file, so verification checks what was actually written to disk
                // rather than the in-memory element.
                document = LoadXmlDocument(AssertionDataDir + "\\SignedAssertion.xml");

                // Parses the reloaded file, so verification sees exactly the saved text.
                Assertion assertion = new Assertion(document.DocumentElement);

                // Verifying assertion signature
                WriteLine("Verifying SignedAssertion.xml", InformationColor);
                // The result is only printed. "Completed" is written whether it is true or false.
                VerifyAssertionSignature(assertion);

                WriteLine("Completed", InformationColor);
                // {{cs-end:Saml1Demo.AssertionSignature}}
            }
            catch (Exception exc)
            {
                ShowError(exc);
            }
        }

        #region Protocol

        /// <summary>
        /// Builds a request that carries a single assertion-artifact query. It runs again on every
        /// protocol click, so each run gets a newly built artifact.
        /// </summary>
        private static Request CreateRequest()
        {
            Request request = new Request();
            // The artifact combines a source id derived from "test" with a handle obtained from
            // SamlArtifact. Only its string form goes into the query.
            Saml1ArtifactType0001 artifact = new Saml1ArtifactType0001(SamlArtifact.GetSourceId("test"), SamlArtifact.GetHandle());
            // The artifact goes in as a string. ProcessRequest prints it back from the parsed
            // request.
            request.Queries.Add(new AssertionArtifact(artifact.ToString()));

            return request;
        }

        /// <summary> 
        /// Process SAML request,
        /// This example shows retrieving all information from a SAML request.
        /// </summary>
        private void ProcessRequest(Request request)
        {
            // InitializeSamlResponse copies this same Id into the response's InResponseTo.
            WriteLine("Request identifier: " + request.Id, InformationColor);

            // Query types other than the five listed are passed over without output.
            foreach (Object message in request.Queries)
            {
                // The type tests run in a fixed order and at most one branch prints per query. A
                // request from CreateRequest reaches only the AssertionArtifact branch.
                if (message is AuthenticationQuery)
                {
                    AuthenticationQuery authenticationQuery = (AuthenticationQuery)message;
                    WriteLine("Authentication Method: " + authenticationQuery.AuthenticationMethod, InformationColor);
                }
                else if (message is AttributeQuery)
                {
                    AttributeQuery attributeQuery = (AttributeQuery)message;
                    WriteLine("Attribute Query's Subject: " + attributeQuery.Subject, InformationColor);
                }
                else if (message is AuthorizationDecisionQuery)
                {
                    AuthorizationDecisionQuery authorizationQuery = (AuthorizationDecisionQuery)message;
                    WriteLine("Authorization Decision Query: " + authorizationQuery.Subject, InformationColor);
                }
                else if (message is AssertionIdReference)
                {
                    AssertionIdReference assertionIdRef = (AssertionIdReference)message;
                    WriteLine("Assertion ID Reference: " + assertionIdRef.Reference, InformationColor);
                }
                else if (message is AssertionArtifact)
                {
                    AssertionArtifact assertionArtifact = (AssertionArtifact)message;
                    WriteLine("Assertion artifact: " + assertionArtifact.Artifact, InformationColor);
                }
            }
        }

        /// <summary>
        /// The parameter is typed as SignableSamlObject, and only its Id is read, so a request or
        /// any other signable object can be answered.
        /// </summary>
        private static Response InitializeSamlResponse(SignableSamlObject request)
        {
            Response response = new Response();
            // Links the response to the request through its Id, which ProcessResponse prints back
            // as "In response to".
            response.InResponseTo = request.Id;
            // ProcessResponse examines assertions only when Status.IsSuccess() holds for this
            // status.
            response.Status = new Status("Success");
            // Same issuer and authentication statement as CreateAssertion, but with no Conditions
            // and no attribute statement.
            Assertion assertion = new Assertion();
            assertion.Issuer = "urn:test";
            AuthenticationStatement authenticationStatement = new AuthenticationStatement("urn:oasis:names:tc:SAML:1.0:am:password");
            NameIdentifier nameIdentifier = new NameIdentifier("urn:test", "urn:oasis:names:tc:SAML:1.1:nameid-format:X509SubjectName",
                "uid=test,ou=People,dc=test,dc=com");
            SubjectConfirmation confirmation = new SubjectConfirmation("urn:oasis:names:tc:SAML:1.0:cm:bearer");
            authenticationStatement.Subject = new Subject(nameIdentifier, confirmation);
            assertion.Statements.Add(authenticationStatement);
            // The assertion is embedded in the response and marshaled with it by GetXml.
            response.Assertions.Add(assertion);
            return response;
        }

        /// <summary>
        /// Serves requests and responses alike through SignableSamlObject. The pretty-printed copy
        /// goes to the pane and the element itself is returned.
        /// </summary>
        private XmlElement ToXml(SignableSamlObject response)
        {
            // Works for both requests and responses, because only GetXml is needed.
            XmlElement element = response.GetXml();
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
            xmlWriter.Formatting = Formatting.Indented;
            element.WriteTo(xmlWriter);
            WriteLine(stringWriter.ToString(), XmlColor);
            return element;
        }

        /// <summary>
        /// Prints the identifiers, then checks the issuer of each embedded assertion. Nothing is
        /// printed for assertions that pass.
        /// </summary>
        private void ProcessResponse(Response response)
        {
            WriteLine("Response identifier: " + response.Id, InformationColor);
            WriteLine("In response to: " + response.InResponseTo, InformationColor);

            // A non-success status ends processing after the identifiers are printed. No
            // assertions are examined.
            if (!response.Status.IsSuccess())
            {
                return;
            }

            // A response with no assertions prints only the two identifier lines.
            foreach (Assertion assertion in response.Assertions)
            {
                // The first assertion with another issuer stops the loop. Earlier assertions have
                // already passed the check.
                if (assertion.Issuer != "urn:test")
                {
                    WriteLine("Bad issuer.", ErrorColor);
                    return;
                }

            }
        }

        #endregion

        /// <summary>
        /// Runs the request and the response through build, marshal, parse and process in that
        /// order. The response is built from the parsed request, so its InResponseTo carries the
        /// round-tripped Id.
        /// </summary>
        private void btnTestProtocol_Click(object sender, EventArgs e)
        {
            try
            {
                txtOutput.Clear();

                // Creating a request
                WriteLine("Creating SAML request.", InformationColor);
                // Built fresh on each click.
                Request request = CreateRequest();

                // Convert and write to XML
                WriteLine("Converting SAML request to XML.", InformationColor);
                // Prints the request XML and keeps the element for parsing.
                XmlElement element = ToXml(request);

                // Read the XML and validate
                WriteLine("Creating SAML request from XML.", InformationColor);
                // Parsing the element back shows that the marshaled XML round-trips into a
                // Request.
                request = new Request(element);

                WriteLine("Processing SAML request.", InformationColor);
                // For a request built by CreateRequest this prints the Id and the artifact string.
                ProcessRequest(request);

                // Creating a result
                WriteLine("Creating SAML response.", InformationColor);
                // Uses the parsed request, not the original one.
                Response response = InitializeSamlResponse(request);

                WriteLine("Converting SAML response to XML.", InformationColor);
                element = ToXml(response);
                WriteLine("Creating SAML response from XML.", InformationColor);
                // Round-trips the response through XML, as is done for the request above.
                response = new Response(element);

                WriteLine("Processing SAML response.", InformationColor);
                // Shows the response Id and the Id it answers, then runs the issuer check on the
                // embedded assertion.
                ProcessResponse(response);
                WriteLine("Completed", InformationColor);
            }
            catch (Exception exc)
            {
                ShowError(exc);
            }
        }

        /// <summary>
        /// Loads the protocol keystore named by _protocolCertFileName with the shared test
        /// password.
        /// </summary>
        private void LoadProtocolTestCertificateAndKey()
        {
            // The path is relative to the current directory until the click handler replaces it
            // with one under ProtocolDataDir.
            if (!File.Exists(_protocolCertFileName))
            {
                throw new ArgumentException("The certificate file " + _protocolCertFileName + " doesn't exist.");
            }
            // Uses the shared test password. A keystore protected by another password fails here
            // with an exception, which the caller reports.
            _protocolX509Certificate = new X509Certificate2(_protocolCertFileName, CertPassword);
        }

        /// <summary>
        /// Signs a request element in place. It requires _protocolX509Certificate, which
        /// LoadProtocolTestCertificateAndKey loads first.
        /// </summary>
        private Request GenerateRequestSignature(XmlElement xmlElement)
        {
            Request request = new Request(xmlElement);
            request.Sign(_protocolX509Certificate);
            // Same order as for assertions: sign, then export into the element so that the
            // document saved by the caller contains the signature.
            request.ExportSignature(xmlElement);

            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
            xmlWriter.Formatting = Formatting.Indented;
            // Prints only the signed element, while the assertion variant prints the whole owning
            // document.
            xmlElement.WriteTo(xmlWriter);
            WriteLine(stringWriter.ToString(), XmlColor);

            return request;
        }

        /// <summary>
        /// Parses the signed element again and checks it with the parameterless Validate. The
        /// boolean is printed and also returned.
        /// </summary>
        private bool VerifyRequestSignature(XmlElement xmlElement)
        {
            Request request = new Request(xmlElement);
            bool verified = request.Validate();
            WriteLine("SAML request signature verified: " + verified, InformationColor);
            return verified;
        }

        /// <summary>
        /// Response counterpart of GenerateRequestSignature, with the same precondition on
        /// _protocolX509Certificate.
        /// </summary>
        private Response GenerateResponseSignature(XmlElement xmlElement)
        {
            Response response = new Response(xmlElement);
            response.Sign(_protocolX509Certificate);
            // The signature is exported into the caller's element. The caller saves the document
            // after this returns, and the saved file depends on that order.
            response.ExportSignature(xmlElement);

            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
            xmlWriter.Formatting = Formatting.Indented;
            xmlElement.WriteTo(xmlWriter);
            WriteLine(stringWriter.ToString(), XmlColor);
            return response;
        }


        /// <summary>
        /// Parses the signed response element and checks it with the parameterless Validate. The
        /// result is printed and also returned.
        /// </summary>
        private bool VerifyResponseSignature(XmlElement xmlElement)
        {
            Response response = new Response(xmlElement);
            bool verified = response.Validate();
            WriteLine("SAML response signature verified: " + verified, InformationColor);
            return verified;
        }

        /// <summary>
        /// Signs and verifies a request, then a response, with one certificate loaded once at the
        /// start. A failure in the request part skips the response part entirely.
        /// </summary>
        private void btnTestProtocolSignature_Click(object sender, EventArgs e)
        {
            try
            {
                txtOutput.Clear();

                // Replaces the bare file-name defaults from the field initializers with paths
                // under ProtocolDataDir. This happens on every click, so the defaults are never
                // used by this handler.
                _protocolCertFileName = ProtocolDataDir + "\\Pkey.pfx";
                _protocolUnsignedRequestFileName = ProtocolDataDir + "\\UnsignedRequest.xml";
                _protocolSignedRequestFileName = ProtocolDataDir + "\\SignedRequest.xml";
                _protocolUnsignedResponseFileName = ProtocolDataDir + "\\UnsignedResponse.xml";
                _protocolSignedResponseFileName = ProtocolDataDir + "\\SignedResponse.xml";

                // Must run after the paths above are set and before GenerateRequestSignature and
                // GenerateResponseSignature, which both sign with _protocolX509Certificate.
                LoadProtocolTestCertificateAndKey();

                // {{cs-start:Saml1Demo.RequestSignature}}
                // Load unsigned request
                WriteLine("Loading request " + Path.GetFileName(_protocolUnsignedRequestFileName), InformationColor);
                // Whitespace is preserved here, so the saved file matches the signed text.
                XmlDocument document = LoadXmlDocument(_protocolUnsignedRequestFileName);

                // Sign request
                WriteLine("Signing request " + Path.GetFileName(_protocolUnsignedRequestFileName), InformationColor);
                // Signs the document's root element in place.
                Request request = GenerateRequestSignature(document.DocumentElement);

                // Save signed request
                WriteLine("Saving signed request to " + Path.GetFileName(_protocolSignedRequestFileName), InformationColor);
                // Saves after signing, so the file contains the exported signature.
                document.Save(_protocolSignedRequestFileName);

                // Verify request
                WriteLine("Verifying request signature " + Path.GetFileName(_protocolSignedRequestFileName), InformationColor);
                // Unlike the assertion test, this verifies the in-memory element after saving, not
                // a copy reloaded from the file.
                VerifyRequestSignature(document.DocumentElement);
                // {{cs-end:Saml1Demo.RequestSignature}}

                // {{cs-start:Saml1Demo.ResponseSignature}}
                // Load unsigned response

                WriteLine("Loading response " + Path.GetFileName(_protocolUnsignedResponseFileName), InformationColor);
                // The variable is reused. The request document is no longer needed after its
                // verification.
                document = LoadXmlDocument(_protocolUnsignedResponseFileName);

                // Sign response
                WriteLine("Signing response " + Path.GetFileName(_protocolUnsignedResponseFileName), InformationColor);
                // Uses the same certificate as the request signature.
                GenerateResponseSignature(document.DocumentElement);

                // Save signed response
                WriteLine("Saving response to " + Path.GetFileName(_protocolSignedResponseFileName), InformationColor);
                // Overwrites any earlier SignedResponse.xml.
                document.Save(_protocolSignedResponseFileName);

                // Verify response 
                WriteLine("Verifying response signature " + Path.GetFileName(_protocolSignedResponseFileName), InformationColor);
                // Verifies the in-memory element, as for the request.
                VerifyResponseSignature(document.DocumentElement);
                // {{cs-end:Saml1Demo.ResponseSignature}}

            }
            catch (Exception exc)
            {
                // Calls the same static ShowError as the other handlers, here qualified by the
                // class name.
                Saml1Demo.ShowError(exc);
            }
        }

        #region Signing

        /// <summary>
        /// Called from OnLoad to fill the signing tab from stored settings, with defaults when a
        /// key is absent.
        /// </summary>
        private void LoadSignConfig()
        {
            // The restored index must be within the item range. Setting SelectedIndex outside -1
            // to Count-1 throws, and this runs from OnLoad.
            cbxSignType.SelectedIndex = Util.GetIntProperty("Type", 0);
            // Each default points into SignDataDir and is used only when no stored value exists.
            txtSignKeystore.Text = (string)Util.GetProperty("Cert", SignDataDir + @"\Pkey.pfx");

            // The defaults here pair UnsignedAssertion.xml with assertion signing, which matches
            // type index 0.
            txtSignFile.Text = (string)Util.GetProperty("File", SignDataDir + @"\UnsignedAssertion.xml");
            txtSignOutput.Text = (string)Util.GetProperty("Output", SignDataDir + @"\Out_SignedAssertion.xml");
            // When no password was stored, the field starts with the test keystore password.
            txtSignPassword.Text = (string)Util.GetProperty("Password", CertPassword);
        }

        /// <summary>
        /// The keys written here must match the keys LoadSignConfig reads, or values will not come
        /// back on the next start.
        /// </summary>
        private void SaveSignConfig()
        {
            Util.SaveProperty("Type", cbxSignType.SelectedIndex);
            Util.SaveProperty("Cert", txtSignKeystore.Text);
            Util.SaveProperty("File", txtSignFile.Text);
            Util.SaveProperty("Output", txtSignOutput.Text);
            Util.SaveProperty("Password", txtSignPassword.Text);
        }
        /// <summary>
        /// Loads the key, loads the chosen XML, signs its root element as the selected type and
        /// saves the result to the output path.
        /// </summary>
        private void btnSign_Click(object sender, EventArgs e)
        {
            // The output pane is cleared before the try block, so errors from an earlier run never
            // remain visible.
            txtOutput.Clear();
            try
            {
                // {{cs-start:Saml1Demo.SignAssertion}}
                LoadSignKeyAndCertificate();

                // Must run after the key has loaded, because a missing keystore should stop the
                // click before any XML is read.
                XmlDocument document = LoadSignXmlDocument();

                // The index follows the order of cbxSignType's items: Assertion, Request,
                // Response. Reordering those items changes which method runs. Any other index
                // signs nothing, and the document is still saved unchanged.
                switch (cbxSignType.SelectedIndex)
                {
                    case 0: //Assertion
                        SignAssertion(document.DocumentElement);
                        break;
                    case 1: //Request
                        SignRequest(document.DocumentElement);
                        break;
                    case 2: //Response
                        SignResponse(document.DocumentElement);
                        break;
                }

                // Writes to the output path, replacing any existing file with the same name.
                SaveXmlDocument(document);
                // Written only when signing and saving both succeeded.
                WriteLine("Completed", InformationColor);
                // {{csend:Saml1Demo.SignAssertion}}

            }
            catch (Exception exc)
            {
                ShowError(exc);
            }
        }

        /// <summary>
        /// The dialog starts at the current field value. Cancelling leaves the field unchanged.
        /// </summary>
        private void btnSignBrowseKeystore_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Select Keystore File";
            openFileDialog.FileName = txtSignKeystore.Text;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtSignKeystore.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Chooses the input XML to sign. The .xml filter is selected first, and all files remain
        /// available.
        /// </summary>
        private void btnSignBrowseSamlAssertion_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Select SAML XML File";
            openFileDialog.FileName = txtSignFile.Text;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtSignFile.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// A save dialog, so the chosen output file need not exist yet.
        /// </summary>
        private void btnSignOutput_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.Title = "Select Output SAML XML File";
            saveFileDialog.FileName = txtSignOutput.Text;
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtSignOutput.Text = saveFileDialog.FileName;
            }
        }

        // {{cs-start:Saml1Demo.SignMethods}}
        private void LoadSignKeyAndCertificate()
        {
            // Only the file name is shown. The full path is used for the existence check and the
            // load.
            WriteLine("Loading certificate and key from " + Path.GetFileName(txtSignKeystore.Text), InformationColor);
            // Gives a clear error before the certificate constructor is reached.
            if (!File.Exists(txtSignKeystore.Text))
            {
                throw new ArgumentException("The certificate file " + Path.GetFileName(txtSignKeystore.Text) + " doesn't exist.");
            }

            // The password comes from the text box, which LoadSignConfig fills with CertPassword
            // unless a saved value exists.
            _signX509Certificate = new X509Certificate2(txtSignKeystore.Text, txtSignPassword.Text);
        }

        /// <summary>
        /// Reads the input chosen on the signing tab, with whitespace preserved so the signature
        /// matches the saved text.
        /// </summary>
        private XmlDocument LoadSignXmlDocument()
        {
            WriteLine("Loading " + Path.GetFileName(txtSignFile.Text), InformationColor);
            XmlDocument document = new XmlDocument();
            document.PreserveWhitespace = true;
            document.XmlResolver = null;
            document.Load(txtSignFile.Text);
            return document;
        }

        /// <summary>
        /// The pane shows only the file name, and the save uses the full path from the text box.
        /// </summary>
        private void SaveXmlDocument(XmlDocument xmlDocument)
        {
            WriteLine("Updating " + Path.GetFileName(txtSignOutput.Text), InformationColor);
            // The path comes from the output field and may be the same as the input file.
            xmlDocument.Save(txtSignOutput.Text);
        }

        /// <summary>
        /// Signs the root element as an assertion. The element must be a SAML 1.x assertion for the
        /// Assertion constructor to accept it.
        /// </summary>
        private Assertion SignAssertion(XmlElement xmlElement)
        {
            WriteLine("Signing SAML assertion", InformationColor);
            Assertion assertion = new Assertion(xmlElement);
            assertion.Sign(_signX509Certificate);
            // ExportSignature puts the signature into the loaded document. SaveXmlDocument later
            // writes out that document, not the returned Assertion.
            assertion.ExportSignature(xmlElement);
            return assertion;
        }

        /// <summary>
        /// Same steps as SignAssertion for a request element: parse, sign with
        /// _signX509Certificate, then export into the element.
        /// </summary>
        private Request SignRequest(XmlElement xmlElement)
        {
            WriteLine("Signing SAML request", InformationColor);
            Request request = new Request(xmlElement);
            request.Sign(_signX509Certificate);
            request.ExportSignature(xmlElement);
            return request;
        }

        /// <summary>
        /// Same steps for a response element. The exported signature is saved along with the
        /// document by btnSign_Click.
        /// </summary>
        private Response SignResponse(XmlElement xmlElement)
        {
            WriteLine("Signing SAML response", InformationColor);
            Response response = new Response(xmlElement);
            response.Sign(_signX509Certificate);
            response.ExportSignature(xmlElement);
            return response;
        }

        // {{cs-end:Saml1Demo.SignMethods}}

        #endregion

        #region Verifying

        private void LoadVerifyConfig()
        {
            // The stored index must be within the three items of cbxVerifyType, or setting
            // SelectedIndex throws during OnLoad.
            cbxVerifyType.SelectedIndex = Util.GetIntProperty("VerifyType", 0);
            // The defaults point into VerifyDataDir and are used only when nothing was stored.
            txtVerifyCert.Text = (string)Util.GetProperty("VerifyCert", VerifyDataDir + @"\selfcert.cer");
            // The default pairs with verify type 0 (Assertion), matching the default index above.
            txtVerifyFile.Text = (string)Util.GetProperty("VerifyFile", VerifyDataDir + @"\SignedAssertion.xml");
        }

        /// <summary>
        /// Stores under keys with a Verify prefix, so they stay apart from the signing tab's keys.
        /// </summary>
        private void SaveVerifyConfig()
        {
            Util.SaveProperty("VerifyType", cbxVerifyType.SelectedIndex);
            Util.SaveProperty("VerifyCert", txtVerifyCert.Text);
            Util.SaveProperty("VerifyFile", txtVerifyFile.Text);
        }

        /// <summary>
        /// Loads the certificate, loads the XML and validates the root element as the selected
        /// type. The result is printed, not returned.
        /// </summary>
        private void btnVerify_Click(object sender, EventArgs e)
        {
            txtOutput.Clear();
            try
            {
                // {{cs-start:Saml1Demo.VerifyAssertion}}
                // Load SAML verify certificate
                LoadVerifyCertificate();

                // Uses the same whitespace-preserving loader as the assertion and protocol tests.
                XmlDocument document = LoadXmlDocument(txtVerifyFile.Text);
                // Same mapping as cbxVerifyType's items. Any other index verifies nothing, yet
                // "Completed" is still written.
                switch (cbxVerifyType.SelectedIndex)
                {
                    case 0: //Assertion
                        VerifyAssertion(document.DocumentElement);
                        break;
                    case 1: //Request
                        VerifyRequest(document.DocumentElement);
                        break;
                    case 2: //Response
                        VerifyResponse(document.DocumentElement);
                        break;
                }

                WriteLine("Completed", InformationColor);
                // {{cs-end:Saml1Demo.VerifyAssertion}}

            }
            catch (Exception exc)
            {
                ShowError(exc);
            }
        }

        /// <summary>
        /// Fills the certificate field of the verifying tab. The dialog starts at its current
        /// value.
        /// </summary>
        private void btnVerifyBrowseKeystore_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Select Keystore File";
            openFileDialog.FileName = txtVerifyCert.Text;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtVerifyCert.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Chooses the signed XML to verify. Cancelling keeps the current path.
        /// </summary>
        private void btnVerifyBrowseSamlAssertion_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Select SAML XML File";
            openFileDialog.FileName = txtVerifyFile.Text;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtVerifyFile.Text = openFileDialog.FileName;
            }
        }

        // {{cs-start:Saml1Demo.VerifyMethods}}
        private void LoadVerifyCertificate()
        {
            if (txtVerifyCert.Text != null)
            {
                // Only the file name is printed. The missing-file error below shows the full path.
                WriteLine("Loading certificate " + Path.GetFileName(txtVerifyCert.Text), InformationColor);
                if (!File.Exists(txtVerifyCert.Text))
                {
                    throw new ArgumentException("The certificate file " + txtVerifyCert.Text + " doesn't exist.");
                }

                // Loaded without a password: only the certificate's public part is used here,
                // which is enough for validation.
                _verifyX509Certificate = new X509Certificate2(txtVerifyCert.Text);
            }
            else
            {
                _verifyX509Certificate = null;
            }
        }

        /// <summary>
        /// Validates against the certificate from the verifying tab. The return value is not used
        /// by btnVerify_Click.
        /// </summary>
        private Assertion VerifyAssertion(XmlElement xmlElement)
        {
            WriteLine("Verifying SAML assertion", InformationColor);
            Assertion assertion = new Assertion(xmlElement);
            bool verified = assertion.Validate(_verifyX509Certificate);
            WriteLine("Verified: " + verified, InformationColor);
            return assertion;
        }

        /// <summary>
        /// Request counterpart of VerifyAssertion, using the same certificate field.
        /// </summary>
        private Request VerifyRequest(XmlElement xmlElement)
        {
            WriteLine("Verifying SAML request", InformationColor);
            Request request = new Request(xmlElement);
            bool verified = request.Validate(_verifyX509Certificate);
            WriteLine("Verified: " + verified, InformationColor);
            return request;
        }

        /// <summary>
        /// Response counterpart. It returns nothing because its caller only needs the printed
        /// result.
        /// </summary>
        private void VerifyResponse(XmlElement xmlElement)
        {
            WriteLine("Verifying SAML response", InformationColor);
            Response response = new Response(xmlElement);
            bool verified = response.Validate(_verifyX509Certificate);
            WriteLine("Verified: " + verified, InformationColor);
        }

        // {{cs-end:Saml1Demo.VerifyMethods}}

        #endregion

    }
}
