/*
 * Windows Forms demo that drives SAML v2.0 operations through the ComponentPro library from one
 * tabbed form. The Assertion tab runs an in-memory round trip: CreateResponse builds, signs and
 * encrypts an assertion, then wraps and signs a response, and ProcessResponse parses it back,
 * verifies it, decrypts it and prints the contents. The other tabs each load a certificate and an
 * XML file named in text boxes, then encrypt, decrypt, read metadata, sign or verify, print XML
 * through WriteLine and, for encrypt, decrypt and sign, save a result file. Every action button
 * clears the shared output box first and shows exceptions in a message box. OnLoad restores the
 * text boxes through Util.GetProperty with defaults under lazily resolved data directories, and
 * OnClosed stores them again unless InitializeComponent raised a license exception.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;
using System.Xml;
using ComponentPro.Licensing.Saml;
using ComponentPro.Saml;
using ComponentPro.Saml2;
using ComponentPro.Saml2.Metadata;

namespace Saml2Demo
{
	/// <summary>
	/// Single form with six tabs (Assertion, Encrypting, Decrypting, Metadata, Signing, Verifying).
	/// Each tab except Assertion has a Load/Save config pair, a lazily built data directory and its
	/// own certificate field, so tabs share only the output box and WorkingDir.
	/// </summary>
	public class Saml2Demo : Form
	{
		#region AssertionGroup
		/// <summary>
		/// These label, text box and button fields are placed on the decrypt tab by
		/// InitializeComponent even though they sit in this region; the assertion round trip itself
		/// reads only the password constant and the three fields that follow it.
		/// </summary>
		private Label lblKeystore;
		private TextBox txtDecryptKeystore;
		private Button btnDecryptBrowseKeystore;
		private Button btnDecryptBrowseSamlAssertion;
		private TextBox txtDecryptFile;
		private Label lblSamlAssertion;
		private TextBox txtDecryptPassword;
		private Label lblPassword;
		/// <summary>
		/// Password that LoadTestCertificateAndKey passes when opening Pkey.pfx from the assertion
		/// data directory; a PFX protected by any other password makes that load throw and the test
		/// run stop at its message box.
		/// </summary>
		private const String AssertionCertificateFilePassword = "password";
		/// <summary>
		/// Cache behind AssertionDataDir; null until the property is first read, after which it is
		/// never recomputed for the life of the form.
		/// </summary>
		private String _assertionDataDir;
		/// <summary>
		/// Assigned by btnTestAssertion_Click on every run, just before LoadTestCertificateAndKey
		/// reads it.
		/// </summary>
		private String _assertionCertificateFileName;
		/// <summary>
		/// Replaced on every test run. The same instance signs the assertion and the response,
		/// encrypts the assertion and later supplies the private key that decrypts it.
		/// </summary>
		private X509Certificate2 _assertionX509Certificate;
		#endregion

		#region DecryptGroup
		/// <summary>
		/// Replaced on every decrypt click by LoadDecryptCertificate; DecryptAssertion reads its
		/// PrivateKey.
		/// </summary>
		private X509Certificate2 _decryptX509Certificate;
		private String _decryptDataDir;
		/// <summary>
		/// Cache behind WorkingDir, filled on the first read.
		/// </summary>
		private String _workingDir;
		/// <summary>
		/// Set only in the constructor, when InitializeComponent throws UltimateLicenseException;
		/// readonly still allows that constructor assignment. OnLoad then closes the form and
		/// OnClosed skips saving settings.
		/// </summary>
		private readonly bool _exception;

		private IContainer components;
		private Button btnDecrypt;
		private Label label2;
		/// <summary>
		/// Single output box shared by every tab; all text reaches it through WriteLine, and each
		/// action button clears it before starting.
		/// </summary>
		private RichTextBox txtOutput;
		private Label lblAlgorithm;
		private Button btnOutput;
		private TextBox txtDecryptFileOut;
		private Label lblOutput;
		/// <summary>
		/// Its SelectedIndex is what DecryptAssertion switches on, and LoadDecryptConfig restores
		/// it from the "DecryptType" setting.
		/// </summary>
		private ComboBox cbxDecryptType;
		private TabControl tabControl;
		private TabPage tabPageDecrypt;
		private TabPage tabPageAssertion;
		private TabPage tabPageEncrypting;
		private TabPage tabPageMetadata;
		private TabPage tabPageSign;
		private TabPage tabPageVerify;
		private Label label1;
		private Label label3;
		private Button btnTestAssertion;
		/// <summary>
		/// Its SelectedIndex is what EncryptAssertion switches on, restored from the "EncryptType"
		/// setting.
		/// </summary>
		private ComboBox cbxEncryptType;
		private Button btnEncryptOutput;
		private TextBox txtEncryptOutput;
		private Label label4;
		private Label label5;
		private Label label6;
		private Button btnEncrypt;
		private Button btnEncryptXmlFileBrowse;
		private TextBox txtEncryptXmlFile;
		private Label label7;
		private Button btnEncryptCertBrowse;
		private TextBox txtEncryptCert;
		private Label label8;
		private Label label9;
		private Button btnMetadataRead;
		private Button btnMetadataBrowseFile;
		private TextBox txtMetadataFile;
		private Label lblFile;
		private Button btnSignBrowseOutput;
		private TextBox txtSignOutput;
		private Label label10;
		private Label label11;
		private Button btnSign;
		private TextBox txtSignPassword;
		private Label label12;
		private Button btnSignBrowseFile;
		private TextBox txtSignFile;
		private Label label13;
		private Button btnSignBrowseCert;
		private TextBox txtSignCert;
		private Label label14;
		private Label label15;
		private Button btnVerify;
		private Button btnVerifyBrowseFile;
		private TextBox txtVerifyFile;
		private Label label16;
		private Button btnVerifyBrowseCert;
		private TextBox txtVerifyCert;
		private Label label17;
		/// <summary>
		/// Loaded only when the encrypt certificate box is non-blank, so it can carry over from one
		/// encrypt click to the next.
		/// </summary>
		private X509Certificate2 _encryptX509Certificate;
		private String _encryptDataDir;
		private String _metadataDataDir;
		/// <summary>
		/// Replaced on each sign click with the PFX certificate, whose private key the Sign*Message
		/// helpers use.
		/// </summary>
		private X509Certificate2 _signX509Certificate;
		private String _signDataDir;
		/// <summary>
		/// Null whenever the verify certificate box is blank; the Verify* helpers pass it to
		/// Validate as it stands.
		/// </summary>
		private X509Certificate2 _verifyX509Certificate;
		private String _verifyDataDir;

		/// <summary>
		/// Returned path has no trailing backslash, so callers append file names with a leading
		/// "\\", as btnTestAssertion_Click does for Pkey.pfx.
		/// </summary>
		public string AssertionDataDir
		{
			get
			{
				if (_assertionDataDir == null)
				{
					_assertionDataDir = WorkingDir;
					// Checks two directory levels up first, so running from a build output folder
					// finds the project's Data folder. Example: base "C:\\App\\bin\\Debug\\" gives
					// "C:\\App\\bin\\Debug\\..\\..\\Data\\Saml2Assertion", which is
					// C:\\App\\Data\\Saml2Assertion. Otherwise it falls back to Data under the
					// base directory. The result is cached, so the check runs only on the first
					// read.
					if (!Directory.Exists(_assertionDataDir + "..\\..\\Data\\Saml2Assertion"))
					{
						_assertionDataDir += "Data\\Saml2Assertion";
					}
					else
					{
						_assertionDataDir += "..\\..\\Data\\Saml2Assertion";
					}
				}
				return _assertionDataDir;
			}
		}

		private void LoadTestCertificateAndKey() 
		{
			// Precondition: _assertionCertificateFileName is set by the caller. A missing file
			// raises ArgumentException with the path, which the click handler shows in a message
			// box.
			if (!File.Exists(_assertionCertificateFileName))
			{
				throw new ArgumentException("The certificate file " + _assertionCertificateFileName
					+ " doesn't exist.");
			}
			// Load Certificate
			_assertionX509Certificate = new X509Certificate2(_assertionCertificateFileName, AssertionCertificateFilePassword);
		}

		/// <summary>
		/// Builds an unsigned assertion with an issuer, an email-format subject name ID, one-hour
		/// conditions, one authentication statement and two attribute statements. It is static and
		/// touches no form state, so every call returns a fresh object that CreateResponse then
		/// signs and encrypts.
		/// </summary>
		private static ComponentPro.Saml2.Assertion CreateAssertion()
		{
           
			ComponentPro.Saml2.Assertion assertion = new ComponentPro.Saml2.Assertion();
			assertion.Issuer = new Issuer("http://idp.domain.org", null, null,
				"urn:oasis:names:tc:SAML:2.0:nameid-format:entity", null);
			assertion.Subject = new Subject(new NameId("jane.doe@mail.example", null, null,
				"urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress", null));
			// The conditions are built from a one-hour TimeSpan, which ProcessAssertion later
			// tests with IsWithinTimePeriod.
			assertion.Conditions = new Conditions(new TimeSpan(1, 0, 0));
			// The class reference set below is what ProcessAssertion later prints as the
			// authentication context.
			AuthnStatement authnStatement = new AuthnStatement();
			authnStatement.AuthnContext = new AuthnContext();
			authnStatement.AuthnContext.AuthnContextClassRef
				= new AuthnContextClassRef("urn:oasis:names:tc:SAML:2.0:ac:classes:InternetProtocolPassword");
			assertion.Statements.Add(authnStatement);
			AttributeStatement attributeStatement = new AttributeStatement();
			attributeStatement.Attributes.Add(new ComponentPro.Saml2.Attribute("FirstName",
				"urn:oasis:names:tc:SAML:2.0:attrname-format:basic", null, "Jane"));
			assertion.Statements.Add(attributeStatement);
			// A second AttributeStatement object rather than a second attribute in the first one,
			// so the assertion holds two attribute statements with one attribute each and
			// ProcessAssertion's outer loop runs twice.
			attributeStatement = new AttributeStatement();
			attributeStatement.Attributes.Add(
				new ComponentPro.Saml2.Attribute("LastName",
					"urn:oasis:names:tc:SAML:2.0:attrname-format:basic", null,
					"Doe"));
			assertion.Statements.Add(attributeStatement);
			return assertion;
		}

		/// <summary>
		/// Prints issuer, validity, subject, authentication contexts and attributes in that order,
		/// each guarded by its own null check. It returns nothing, so callers cannot tell an
		/// expired assertion from a valid one except through the output box.
		/// </summary>
		private void ProcessAssertion(ComponentPro.Saml2.Assertion samlAssertion) {
			if (samlAssertion.Issuer != null) 
			{
				// Printed before the time check, so even an expired assertion shows its issuer.
				WriteLine("Issuer: " + samlAssertion.Issuer.NameIdentifier, InformationColor);
			}
			// A null Conditions skips the time check. A failed check returns before subject,
			// authentication and attribute output.
			if (samlAssertion.Conditions != null && !samlAssertion.Conditions.IsWithinTimePeriod())
			{
				WriteLine("Assertion is no longer valid", ErrorColor);
				return;
			}
			if (samlAssertion.Subject != null && samlAssertion.Subject.NameId != null) 
			{
				WriteLine("Subject name ID: " + samlAssertion.Subject.NameId.NameIdentifier, 
					InformationColor);
			}
			foreach (AuthnStatement samlAuthnStatement in samlAssertion.AuthenticationStatements)
			{
				if (samlAuthnStatement.AuthnContext != null) 
				{
					// AuthnContextClassRef is not null-checked. An AuthnContext without a class
					// reference throws here and reaches the caller's catch.
					WriteLine("Authentication context: " + samlAuthnStatement.AuthnContext.AuthnContextClassRef.Uri, 
						InformationColor);
				}
			}
			foreach(AttributeStatement samlAttributeStatement in samlAssertion.AttributeStatements)
			{
				// Only UnencryptedAttributes are listed, so encrypted attributes in a statement
				// produce no output.
				foreach (ComponentPro.Saml2.Attribute attribute in samlAttributeStatement.UnencryptedAttributes)
				{
					WriteLine("Attribute name: " + attribute.Name, 
						InformationColor);
					foreach (AttributeValue attributeValue in attribute.Values)
					{
						// String concatenation calls the value's ToString, so what appears depends
						// on how AttributeValue formats itself.
						WriteLine("Attribute value: " + attributeValue, 
							InformationColor);
					}
				}
			}
		}

		/// <summary>
		/// Needs _assertionX509Certificate loaded first; every call signs and encrypts with it.
		/// Each intermediate stage is printed as XML, and the signed response element returned here
		/// is what ProcessResponse parses, so the round trip never touches a file.
		/// </summary>
		private XmlElement CreateResponse() 
		{
			WriteLine("Creating SAML assertion", InformationColor);
			ComponentPro.Saml2.Assertion assertion = CreateAssertion();
			// The assertion is signed before it is encrypted, so the signature travels inside the
			// encrypted data. ProcessEncryptedAssertion can check it only after decrypting.
			WriteLine("Signing SAML assertion", InformationColor);
			// Signing uses the certificate's private key, which is why the test certificate comes
			// from a password-protected PFX rather than a .cer file.
			assertion.Sign(_assertionX509Certificate);
			WriteLine(assertion.GetXml().OuterXml, XmlColor);
			WriteLine("Encrypting signed SAML assertion", InformationColor);
			// The same certificate signs and encrypts. ProcessEncryptedAssertion decrypts with its
			// private key, so Pkey.pfx must hold a private key.
			EncryptedAssertion encryptedAssertion = new EncryptedAssertion(assertion,
				_assertionX509Certificate, new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#aes256-cbc"));
			WriteLine(encryptedAssertion.GetXml().OuterXml, XmlColor);
			WriteLine("Creating SAML response", InformationColor);
			ComponentPro.Saml2.Response response = new ComponentPro.Saml2.Response();
			response.Issuer = new Issuer("http://idp.example.org");
			// The success status is what lets ProcessResponse get past IsSuccess; any other status
			// code would stop it before any assertion is printed.
			response.Status = new Status("urn:oasis:names:tc:SAML:2.0:status:Success", null);
			// The response carries the signed assertion twice, once in the clear and once
			// encrypted. ProcessResponse therefore prints the contents twice.
			response.Assertions.Add(assertion);
			response.Assertions.Add(encryptedAssertion);
			// Signed after both assertions are added, so the response signature covers them.
			// Adding anything after this point would leave it outside the signature.
			response.Sign(_assertionX509Certificate);
			// Written after Sign has already run, so if signing throws this line never appears.
			WriteLine("Signing SAML response", InformationColor);
			// Serialises the signed response; changing the response object after this call does
			// not alter the returned element.
			XmlElement xmlSamlResponse = response.GetXml();
			WriteLine(xmlSamlResponse.OuterXml, XmlColor);
			return xmlSamlResponse;
		}

		/// <summary>
		/// Decrypts with the private key of the same certificate that encrypted in CreateResponse,
		/// prints the result, checks its signature and only then passes it to ProcessAssertion.
		/// </summary>
		private void ProcessEncryptedAssertion(EncryptedAssertion encryptedAssertion)
		{
			WriteLine("Decrypting signed SAML assertion", InformationColor);
			// A null encryption method is passed here, the same value the decrypt tab uses for
			// "Auto Detect".
			ComponentPro.Saml2.Assertion samlAssertion = encryptedAssertion.Decrypt(
				_assertionX509Certificate.PrivateKey, null);
			WriteLine(samlAssertion.GetXml().OuterXml, XmlColor);
			WriteLine("Verifying signed SAML assertion signature", InformationColor);
			// The signature is checked on the decrypted assertion, because it was applied before
			// encryption in CreateResponse.
			if (!samlAssertion.Validate())
			{
				WriteLine("Failed to verify signature", ErrorColor);
				return;
			}
			WriteLine("Signature verified", InformationColor);
			WriteLine("Accessing SAML assertion contents", InformationColor);
			ProcessAssertion(samlAssertion);
		}

		/// <summary>
		/// Rebuilds a Response from the XML element instead of reusing the object CreateResponse
		/// built, so verification, status check and assertion lookup all run against parsed XML.
		/// </summary>
		private void ProcessResponse(XmlElement xmlSamlResponse) 
		{
			WriteLine("Verifying signed SAML response signature", InformationColor);
			WriteLine(xmlSamlResponse.OuterXml, XmlColor);        
			ComponentPro.Saml2.Response samlResponse = new ComponentPro.Saml2.Response(xmlSamlResponse);      
			// Signature first, then status. Either failure returns before any assertion is
			// processed, so unverified or failed responses are never read.
			if (!samlResponse.Validate())
			{
				WriteLine("Failed to verify signature", ErrorColor);
				return;
			}
			WriteLine("Signature verified", InformationColor);
			WriteLine("Accessing SAML response contents", InformationColor);
			if (!samlResponse.IsSuccess()) 
			{
				WriteLine("SAML response returned error", ErrorColor);
				return;
			}
			// Plain assertions are handled before encrypted ones. A validity failure inside one
			// does not stop the others.
			foreach (ComponentPro.Saml2.Assertion samlAssertion in samlResponse.GetAssertions())
			{
				ProcessAssertion(samlAssertion);
			}
			foreach (EncryptedAssertion encryptedAssertion in samlResponse.GetEncryptedAssertions()) 
			{
				ProcessEncryptedAssertion(encryptedAssertion);
			}
		}

		/// <summary>
		/// Runs the whole round trip: pick the PFX path, load the certificate, build the response,
		/// then process it. An exception at any step leaves whatever was already written in the
		/// output box and reports only its message.
		/// </summary>
		private void btnTestAssertion_Click(object sender, EventArgs e)
		{
			try 
			{
				txtOutput.Clear();
				// Must be set before LoadTestCertificateAndKey, which reads this field rather than
				// taking a parameter.
				_assertionCertificateFileName = AssertionDataDir + "\\Pkey.pfx";
				WriteLine("Loading Certificate file", InformationColor);
				LoadTestCertificateAndKey();
				XmlElement xmlSamlResponse = CreateResponse();
				ProcessResponse(xmlSamlResponse);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error");
			}
		}

		#endregion

		#region DecryptGroup

		/// <summary>
		/// Each (string) cast assumes the stored setting is a string. Building the defaults reads
		/// DecryptDataDir, so the first call also resolves and caches that directory.
		/// </summary>
		private void LoadDecryptConfig()
		{
			txtDecryptKeystore.Text = (string) Util.GetProperty("DecryptCert", DecryptDataDir + "\\Pkey.pfx");
			txtDecryptFile.Text = (string) Util.GetProperty("DecryptFile", 
				DecryptDataDir + "\\EncryptedSamlResponse.xml");
			txtDecryptFileOut.Text = (string) Util.GetProperty("DecryptFileOut", 
				DecryptDataDir + "\\DecryptedSamlResponse.xml");
			// The decrypt and sign password fields default to the same constant used for the test
			// assertion PFX.
			txtDecryptPassword.Text = (string) Util.GetProperty("DecryptPassword", AssertionCertificateFilePassword);
			// The stored index must lie within the eight combo items plus "Auto Detect".
			// ComboBox.SelectedIndex throws ArgumentOutOfRangeException for a value beyond the
			// list.
			cbxDecryptType.SelectedIndex = Util.GetIntProperty("DecryptType", 0);
		}

		/// <summary>
		/// Key names must match those read in LoadDecryptConfig, or the saved value is never
		/// restored. The password box text is stored along with the paths.
		/// </summary>
		private void SaveDecryptConfig()
		{
			Util.SaveProperty("DecryptCert", txtDecryptKeystore.Text);
			Util.SaveProperty("DecryptFile", txtDecryptFile.Text);
			Util.SaveProperty("DecryptFileOut", txtDecryptFileOut.Text);
			Util.SaveProperty("DecryptPassword", txtDecryptPassword.Text);
			Util.SaveProperty("DecryptType", cbxDecryptType.SelectedIndex);
		}

		/// <summary>
		/// Same lookup as AssertionDataDir, using Saml2Decrypt; the result keeps any "..\\.."
		/// segments rather than normalising them.
		/// </summary>
		public string DecryptDataDir
		{
			get
			{
				if (_decryptDataDir == null)
				{
					_decryptDataDir = WorkingDir;
					if (!Directory.Exists(_decryptDataDir + "..\\..\\Data\\Saml2Decrypt"))
					{
						_decryptDataDir += "Data\\Saml2Decrypt";
					}
					else
					{
						_decryptDataDir += "..\\..\\Data\\Saml2Decrypt";
					}
				}
				return _decryptDataDir;
			}
		}

		/// <summary>
		/// Order is certificate, input file, decryption, printing, then saving; a failure at any
		/// step skips every later one, so no output file is written.
		/// </summary>
		private void btnDecrypt_Click(object sender, EventArgs e)
		{
			// Cleared outside the try, so the previous run's output is gone even if loading the
			// certificate fails.
			txtOutput.Clear();
			try
			{
				// Must run before DecryptAssertion, which reads
				// _decryptX509Certificate.PrivateKey.
				LoadDecryptCertificate();
				// The root element of this file is what DecryptAssertion wraps as the encrypted
				// assertion.
				XmlDocument xmlDoc = LoadXmlDocument(txtDecryptFile.Text);

				XmlElement decryptedXmlElement = DecryptAssertion(xmlDoc.DocumentElement);

				WriteLine(decryptedXmlElement.OuterXml, XmlColor);
				// Saves the owner document of the decrypted element, not xmlDoc. Whether these are
				// the same document depends on DecryptToXmlElement.
				SaveXmlDocument(decryptedXmlElement.OwnerDocument, txtDecryptFileOut.Text);
			} 
			catch (Exception ex) 
			{
				MessageBox.Show(ex.Message, "Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// The dialog opens on the current box text, and the box changes only when the user
		/// confirms with OK; cancelling keeps the earlier path.
		/// </summary>
		private void btnDecryptBrowseKeystore_Click(object sender, EventArgs e)
		{
			OpenFileDialog openDialog = new OpenFileDialog();
			openDialog.Filter = "All files (*.*)|*.*";
			openDialog.FilterIndex = 1;
			openDialog.Title = "Select Keystore File";
			openDialog.FileName = txtDecryptKeystore.Text;
			if (openDialog.ShowDialog() == DialogResult.OK) 
			{
				txtDecryptKeystore.Text = openDialog.FileName;
			}
		}

		/// <summary>
		/// FilterIndex is 1-based, so index 1 selects the SAML XML filter first and "All files" is
		/// the second choice.
		/// </summary>
		private void btnDecryptBrowseSamlAssertion_Click(object sender, EventArgs e)
		{
			OpenFileDialog openDialog = new OpenFileDialog();
			openDialog.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
			openDialog.FilterIndex = 1;
			openDialog.Title = "Select SAML XML File";
			openDialog.FileName = txtDecryptFile.Text;
			if (openDialog.ShowDialog() == DialogResult.OK) 
			{
				txtDecryptFile.Text = openDialog.FileName;
			}
		}

		/// <summary>
		/// The loading message is written before the existence check, so a missing file still
		/// leaves that line in the output box. The password box text opens the PFX, whose private
		/// key DecryptAssertion needs.
		/// </summary>
		private void LoadDecryptCertificate()
		{
			WriteLine("Loading certificate " + Path.GetFileName(txtDecryptKeystore.Text),
				InformationColor);
			if (!File.Exists(txtDecryptKeystore.Text))
			{
				throw new ArgumentException("The certificate file " + txtDecryptKeystore.Text
					+ " doesn't exist.");
			}
			_decryptX509Certificate = new X509Certificate2(txtDecryptKeystore.Text, txtDecryptPassword.Text);
		}


		/// <summary>
		/// Turns the combo index into an XML Encryption method URI, or null for index 0, and asks
		/// the library for the decrypted element. Example: index 7 gives aes256-cbc, the method
		/// CreateResponse uses, so the test output decrypts with index 7 or with Auto Detect.
		/// </summary>
		private XmlElement DecryptAssertion(XmlElement xmlElement)
		{
			// Written to the console error stream, not the output box.
			Console.Error.WriteLine("Decrypting SAML assertion");
			EncryptedAssertion encryptedAssertion = new EncryptedAssertion(xmlElement);
			EncryptionMethod encryptionMethod = null;
			String encryptionMethodUri = null;
			// Index 0 is "Auto Detect" and leaves the URI null, so DecryptAssertion passes a null
			// EncryptionMethod. Indices 1 to 8 are one higher than the matching entries on the
			// encrypt tab. Both switches must follow the Items order set in InitializeComponent.
			switch (cbxDecryptType.SelectedIndex)
			{
				case 1:
					encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
					break;
				case 2:
					encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#kw-tripledes";
					break;
				case 3:
					encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#aes128-cbc";
					break;
				case 4:
					encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#kw-aes128";
					break;
				case 5:
					encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#aes192-cbc";
					break;
				case 6:
					encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#kw-aes192";
					break;
				case 7:
					encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
					break;
				case 8:
					encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#kw-aes256";
					break;
			}
			// The switch can only leave the URI null, so this check creates an EncryptionMethod
			// just for indices 1 to 8.
			if (!String.IsNullOrEmpty(encryptionMethodUri))
			{
				encryptionMethod = new EncryptionMethod(encryptionMethodUri);
			}
			return encryptedAssertion.DecryptToXmlElement(_decryptX509Certificate.PrivateKey,
				encryptionMethod);
		}

		/// <summary>
		/// Wired to btnOutput in InitializeComponent. It only picks the output path;
		/// btnDecrypt_Click does the saving.
		/// </summary>
		private void btnDecryptOutput_Click(object sender, EventArgs e)
		{
			SaveFileDialog saveDialog = new SaveFileDialog();
			saveDialog.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
			saveDialog.FilterIndex = 1;
			saveDialog.Title = "Save SAML XML File";
			saveDialog.FileName = txtDecryptFileOut.Text;
			if (saveDialog.ShowDialog() == DialogResult.OK) 
			{
				txtDecryptFileOut.Text = saveDialog.FileName;
			}
		}
		#endregion

		/// <summary>
		/// Colours passed to WriteLine: information lines, XML dumps and error lines; the output
		/// box background is set in InitializeComponent.
		/// </summary>
		readonly Color InformationColor = Color.White;
		readonly Color XmlColor = Color.FromArgb(254, 213, 98);
		readonly Color ErrorColor = Color.Red;

		/// <summary>
		/// Only UltimateLicenseException is caught; any other exception from InitializeComponent
		/// reaches the code that creates the form.
		/// </summary>
		public Saml2Demo()
		{
			try
			{
				//	Required for Windows Forms Designer support
				//
				InitializeComponent();
			}
			catch (UltimateLicenseException e)
			{
				MessageBox.Show(e.Message, "Error");
				_exception = true;
			}
		}

		/// <summary>
		/// Public, resolved once per form instance from the application domain base directory, and
		/// used as the starting point by every data directory property.
		/// </summary>
		public string WorkingDir
		{
			get
			{
				if (_workingDir == null)
				{
					// Always ends with a backslash, so the data directory properties can append
					// "Data\\..." or "..\\..\\Data\\..." directly. Example: "C:\\App\\bin\\Debug"
					// becomes "C:\\App\\bin\\Debug\\".
					_workingDir = AppDomain.CurrentDomain.BaseDirectory.EndsWith("\\")
						? AppDomain.CurrentDomain.BaseDirectory
						: AppDomain.CurrentDomain.BaseDirectory + '\\';
				}
				return _workingDir;
			}
		}
		
		/// <summary>
		/// base.OnLoad raises the Load event first; the config loads then run after
		/// InitializeComponent has created every control they fill.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Close is requested, and the config loads below are skipped.
			if (_exception)
			{
				Close();
				return;
			}
			// Each Load*Config reads its own data directory property to build defaults, so this
			// sequence also resolves and caches those directories.
			LoadDecryptConfig();
			LoadEncryptConfig();
			LoadMetadataConfig();
			LoadSignConfig();
			LoadVerifyConfig();
		}

		/// <summary>
		/// Paths and combo indices are saved on every close, so the next run restores them through
		/// the matching Load*Config calls in OnLoad; nothing is saved when InitializeComponent threw.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			if (!_exception)
			{
				SaveDecryptConfig();
				SaveEncryptConfig();
				SaveMetadataConfig();
				SaveSignConfig();
				SaveVerifyConfig();
			}
			// Called after the saves, so Closed event handlers run once the settings have already
			// been stored.
			base.OnClosed(e);
		}

		/// <summary>
		/// Every caller's text reaches the output box here, with CRLF appended, so each call ends
		/// with one line break even when the text is multi-line XML.
		/// </summary>
		private void WriteLine(String str, Color color)
		{
			String line = str + "\r\n";
			// Caret, then colour, are set before SelectedText, so the inserted text takes this colour
			// and is appended at the end, not at the user's selection.
			txtOutput.SelectionStart = txtOutput.Text.Length;
			txtOutput.SelectionColor = color;
			txtOutput.SelectedText = line;
			// Keeps the newest line visible as long outputs such as signed XML are appended.
			txtOutput.ScrollToCaret();
		}

		/// <summary>
		/// The file name is logged before loading, so a missing file or a parse error still leaves
		/// that line in the output box before the message box appears.
		/// </summary>
		private XmlDocument LoadXmlDocument(String fileName)
		{
			WriteLine("Loading " + Path.GetFileName(fileName), InformationColor);
			XmlDocument xmlDocument = new XmlDocument();
			// With no resolver, DTDs and external entities referenced by the loaded file are not
			// fetched.
			xmlDocument.XmlResolver = null;
			// Whitespace is kept so signed content reads and saves byte for byte as before.
			// Otherwise digests computed over the original text would no longer match after
			// signing, verifying or re-saving.
			xmlDocument.PreserveWhitespace = true;
			xmlDocument.Load(fileName);
			return xmlDocument;
		}

		/// <summary>
		/// Saves first and logs after, so "Saved" appears only when Save did not throw;
		/// XmlDocument.Save overwrites an existing file at that path.
		/// </summary>
		private void SaveXmlDocument(XmlDocument xmlDocument, String fileName)
		{
			xmlDocument.Save(fileName);
			WriteLine("Saved " + Path.GetFileName(fileName), InformationColor);
		}

		#region LEAVE ALONE - Designer Generated Code
		/// <summary>
		/// Clean up any resources being used.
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblKeystore = new System.Windows.Forms.Label();
			this.txtDecryptKeystore = new System.Windows.Forms.TextBox();
			this.btnDecryptBrowseKeystore = new System.Windows.Forms.Button();
			this.btnDecryptBrowseSamlAssertion = new System.Windows.Forms.Button();
			this.txtDecryptFile = new System.Windows.Forms.TextBox();
			this.lblSamlAssertion = new System.Windows.Forms.Label();
			this.txtDecryptPassword = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.btnDecrypt = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.txtOutput = new System.Windows.Forms.RichTextBox();
			this.lblAlgorithm = new System.Windows.Forms.Label();
			this.btnOutput = new System.Windows.Forms.Button();
			this.txtDecryptFileOut = new System.Windows.Forms.TextBox();
			this.lblOutput = new System.Windows.Forms.Label();
			this.cbxDecryptType = new System.Windows.Forms.ComboBox();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabPageVerify = new System.Windows.Forms.TabPage();
			this.label15 = new System.Windows.Forms.Label();
			this.btnVerify = new System.Windows.Forms.Button();
			this.btnVerifyBrowseFile = new System.Windows.Forms.Button();
			this.txtVerifyFile = new System.Windows.Forms.TextBox();
			this.label16 = new System.Windows.Forms.Label();
			this.btnVerifyBrowseCert = new System.Windows.Forms.Button();
			this.txtVerifyCert = new System.Windows.Forms.TextBox();
			this.label17 = new System.Windows.Forms.Label();
			this.tabPageAssertion = new System.Windows.Forms.TabPage();
			this.label1 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.btnTestAssertion = new System.Windows.Forms.Button();
			this.tabPageEncrypting = new System.Windows.Forms.TabPage();
			this.cbxEncryptType = new System.Windows.Forms.ComboBox();
			this.btnEncryptOutput = new System.Windows.Forms.Button();
			this.txtEncryptOutput = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.btnEncrypt = new System.Windows.Forms.Button();
			this.btnEncryptXmlFileBrowse = new System.Windows.Forms.Button();
			this.txtEncryptXmlFile = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.btnEncryptCertBrowse = new System.Windows.Forms.Button();
			this.txtEncryptCert = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.tabPageDecrypt = new System.Windows.Forms.TabPage();
			this.tabPageMetadata = new System.Windows.Forms.TabPage();
			this.label9 = new System.Windows.Forms.Label();
			this.btnMetadataRead = new System.Windows.Forms.Button();
			this.btnMetadataBrowseFile = new System.Windows.Forms.Button();
			this.txtMetadataFile = new System.Windows.Forms.TextBox();
			this.lblFile = new System.Windows.Forms.Label();
			this.tabPageSign = new System.Windows.Forms.TabPage();
			this.btnSignBrowseOutput = new System.Windows.Forms.Button();
			this.txtSignOutput = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.btnSign = new System.Windows.Forms.Button();
			this.txtSignPassword = new System.Windows.Forms.TextBox();
			this.label12 = new System.Windows.Forms.Label();
			this.btnSignBrowseFile = new System.Windows.Forms.Button();
			this.txtSignFile = new System.Windows.Forms.TextBox();
			this.label13 = new System.Windows.Forms.Label();
			this.btnSignBrowseCert = new System.Windows.Forms.Button();
			this.txtSignCert = new System.Windows.Forms.TextBox();
			this.label14 = new System.Windows.Forms.Label();
			this.tabPageVerify.SuspendLayout();
			this.tabPageAssertion.SuspendLayout();
			this.tabPageEncrypting.SuspendLayout();
			this.tabPageDecrypt.SuspendLayout();
			this.tabPageMetadata.SuspendLayout();
			this.tabPageSign.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblKeystore
			// 
			this.lblKeystore.AutoSize = true;
			this.lblKeystore.Location = new System.Drawing.Point(12, 32);
			this.lblKeystore.Name = "lblKeystore";
			this.lblKeystore.Size = new System.Drawing.Size(70, 13);
			this.lblKeystore.TabIndex = 0;
			this.lblKeystore.Text = "Keystore File:";
			// 
			// txtDecryptKeystore
			// 
			this.txtDecryptKeystore.Location = new System.Drawing.Point(104, 29);
			this.txtDecryptKeystore.Name = "txtDecryptKeystore";
			this.txtDecryptKeystore.Size = new System.Drawing.Size(248, 20);
			this.txtDecryptKeystore.TabIndex = 1;
			// 
			// btnDecryptBrowseKeystore
			// 
			this.btnDecryptBrowseKeystore.Location = new System.Drawing.Point(359, 28);
			this.btnDecryptBrowseKeystore.Name = "btnDecryptBrowseKeystore";
			this.btnDecryptBrowseKeystore.Size = new System.Drawing.Size(29, 21);
			this.btnDecryptBrowseKeystore.TabIndex = 2;
			this.btnDecryptBrowseKeystore.Text = "...";
			this.btnDecryptBrowseKeystore.Click += new System.EventHandler(this.btnDecryptBrowseKeystore_Click);
			// 
			// btnDecryptBrowseSamlAssertion
			// 
			this.btnDecryptBrowseSamlAssertion.Location = new System.Drawing.Point(576, 54);
			this.btnDecryptBrowseSamlAssertion.Name = "btnDecryptBrowseSamlAssertion";
			this.btnDecryptBrowseSamlAssertion.Size = new System.Drawing.Size(29, 21);
			this.btnDecryptBrowseSamlAssertion.TabIndex = 5;
			this.btnDecryptBrowseSamlAssertion.Text = "...";
			this.btnDecryptBrowseSamlAssertion.Click += new System.EventHandler(this.btnDecryptBrowseSamlAssertion_Click);
			// 
			// txtDecryptFile
			// 
			this.txtDecryptFile.Location = new System.Drawing.Point(104, 55);
			this.txtDecryptFile.Name = "txtDecryptFile";
			this.txtDecryptFile.Size = new System.Drawing.Size(466, 20);
			this.txtDecryptFile.TabIndex = 4;
			// 
			// lblSamlAssertion
			// 
			this.lblSamlAssertion.AutoSize = true;
			this.lblSamlAssertion.Location = new System.Drawing.Point(12, 53);
			this.lblSamlAssertion.Name = "lblSamlAssertion";
			this.lblSamlAssertion.Size = new System.Drawing.Size(82, 26);
			this.lblSamlAssertion.TabIndex = 3;
			this.lblSamlAssertion.Text = "SAML Assertion\r\nXML file:";
			// 
			// txtDecryptPassword
			// 
			this.txtDecryptPassword.Location = new System.Drawing.Point(460, 29);
			this.txtDecryptPassword.Name = "txtDecryptPassword";
			this.txtDecryptPassword.PasswordChar = '*';
			this.txtDecryptPassword.Size = new System.Drawing.Size(143, 20);
			this.txtDecryptPassword.TabIndex = 3;
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(398, 32);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(56, 13);
			this.lblPassword.TabIndex = 6;
			this.lblPassword.Text = "Password:";
			// 
			// btnDecrypt
			// 
			this.btnDecrypt.Location = new System.Drawing.Point(530, 135);
			this.btnDecrypt.Name = "btnDecrypt";
			this.btnDecrypt.Size = new System.Drawing.Size(75, 23);
			this.btnDecrypt.TabIndex = 20;
			this.btnDecrypt.Text = "Decrypt";
			this.btnDecrypt.Click += new System.EventHandler(this.btnDecrypt_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(9, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(397, 17);
			this.label2.TabIndex = 22;
			this.label2.Text = "This sample demonstrates decrypting SAML v2.0 assertions.";
			// 
			// txtOutput
			// 
			this.txtOutput.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtOutput.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(141)))), ((int)(((byte)(147)))), ((int)(((byte)(156)))));
			this.txtOutput.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtOutput.Location = new System.Drawing.Point(8, 207);
			this.txtOutput.Name = "txtOutput";
			this.txtOutput.ReadOnly = true;
			this.txtOutput.Size = new System.Drawing.Size(618, 165);
			this.txtOutput.TabIndex = 9;
			this.txtOutput.Text = "";
			// 
			// lblAlgorithm
			// 
			this.lblAlgorithm.AutoSize = true;
			this.lblAlgorithm.Location = new System.Drawing.Point(12, 83);
			this.lblAlgorithm.Name = "lblAlgorithm";
			this.lblAlgorithm.Size = new System.Drawing.Size(53, 13);
			this.lblAlgorithm.TabIndex = 29;
			this.lblAlgorithm.Text = "Algorithm:";
			// 
			// btnOutput
			// 
			this.btnOutput.Location = new System.Drawing.Point(576, 105);
			this.btnOutput.Name = "btnOutput";
			this.btnOutput.Size = new System.Drawing.Size(29, 21);
			this.btnOutput.TabIndex = 8;
			this.btnOutput.Text = "...";
			this.btnOutput.Click += new System.EventHandler(this.btnDecryptOutput_Click);
			// 
			// txtDecryptFileOut
			// 
			this.txtDecryptFileOut.Location = new System.Drawing.Point(104, 106);
			this.txtDecryptFileOut.Name = "txtDecryptFileOut";
			this.txtDecryptFileOut.Size = new System.Drawing.Size(466, 20);
			this.txtDecryptFileOut.TabIndex = 7;
			// 
			// lblOutput
			// 
			this.lblOutput.AutoSize = true;
			this.lblOutput.Location = new System.Drawing.Point(12, 108);
			this.lblOutput.Name = "lblOutput";
			this.lblOutput.Size = new System.Drawing.Size(83, 13);
			this.lblOutput.TabIndex = 33;
			this.lblOutput.Text = "Output XML file:";
			// 
			// cbxDecryptType
			// 
			this.cbxDecryptType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxDecryptType.FormattingEnabled = true;
			this.cbxDecryptType.Items.AddRange(new object[] {
            "Auto Detect",
            "TripleDesCbc",
            "KwTripleDes",
            "Aes128Cbc",
            "KwAes128",
            "Aes192Cbc",
            "KwAes192",
            "Aes256Cbc",
            "KwAes256"});
			this.cbxDecryptType.Location = new System.Drawing.Point(104, 79);
			this.cbxDecryptType.Name = "cbxDecryptType";
			this.cbxDecryptType.Size = new System.Drawing.Size(143, 21);
			this.cbxDecryptType.TabIndex = 6;
			// 
			// tabControl
			// 
			this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl.Location = new System.Drawing.Point(8, 9);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(618, 192);
			this.tabControl.TabIndex = 34;
			this.tabControl.TabPages.AddRange(new System.Windows.Forms.TabPage[] {
            this.tabPageAssertion,
            this.tabPageEncrypting,
            this.tabPageDecrypt,
            this.tabPageMetadata,
            this.tabPageSign,
            this.tabPageVerify});
			this.tabControl.Text = "tabControl1";
			// 
			// tabPageVerify
			// 
			this.tabPageVerify.Controls.Add(this.label15);
			this.tabPageVerify.Controls.Add(this.btnVerify);
			this.tabPageVerify.Controls.Add(this.btnVerifyBrowseFile);
			this.tabPageVerify.Controls.Add(this.txtVerifyFile);
			this.tabPageVerify.Controls.Add(this.label16);
			this.tabPageVerify.Controls.Add(this.btnVerifyBrowseCert);
			this.tabPageVerify.Controls.Add(this.txtVerifyCert);
			this.tabPageVerify.Controls.Add(this.label17);
			this.tabPageVerify.Location = new System.Drawing.Point(0, 0);
			this.tabPageVerify.Name = "tabPageVerify";
			this.tabPageVerify.Size = new System.Drawing.Size(0, 0);
			this.tabPageVerify.TabIndex = 5;
			this.tabPageVerify.Text = "Verifying SAML";
			// 
			// label15
			// 
			this.label15.Location = new System.Drawing.Point(12, 14);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(587, 30);
			this.label15.TabIndex = 30;
			this.label15.Text = "This sample demonstrates verifying SAML assertions, requests and responses using " +
				"XML digital signatures.";
			// 
			// btnVerify
			// 
			this.btnVerify.Location = new System.Drawing.Point(524, 105);
			this.btnVerify.Name = "btnVerify";
			this.btnVerify.Size = new System.Drawing.Size(75, 23);
			this.btnVerify.TabIndex = 29;
			this.btnVerify.Text = "Verify";
			this.btnVerify.Click += new System.EventHandler(this.btnVerify_Click);
			// 
			// btnVerifyBrowseFile
			// 
			this.btnVerifyBrowseFile.Location = new System.Drawing.Point(570, 76);
			this.btnVerifyBrowseFile.Name = "btnVerifyBrowseFile";
			this.btnVerifyBrowseFile.Size = new System.Drawing.Size(29, 21);
			this.btnVerifyBrowseFile.TabIndex = 28;
			this.btnVerifyBrowseFile.Text = "...";
			this.btnVerifyBrowseFile.Click += new System.EventHandler(this.btnVerifyBrowseSamlAssertion_Click);
			// 
			// txtVerifyFile
			// 
			this.txtVerifyFile.Location = new System.Drawing.Point(107, 77);
			this.txtVerifyFile.Name = "txtVerifyFile";
			this.txtVerifyFile.Size = new System.Drawing.Size(457, 20);
			this.txtVerifyFile.TabIndex = 27;
			// 
			// label16
			// 
			this.label16.AutoSize = true;
			this.label16.Location = new System.Drawing.Point(15, 75);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(82, 26);
			this.label16.TabIndex = 26;
			this.label16.Text = "SAML Assertion\r\nXML file:";
			// 
			// btnVerifyBrowseCert
			// 
			this.btnVerifyBrowseCert.Location = new System.Drawing.Point(570, 51);
			this.btnVerifyBrowseCert.Name = "btnVerifyBrowseCert";
			this.btnVerifyBrowseCert.Size = new System.Drawing.Size(29, 21);
			this.btnVerifyBrowseCert.TabIndex = 25;
			this.btnVerifyBrowseCert.Text = "...";
			this.btnVerifyBrowseCert.Click += new System.EventHandler(this.btnVerifyBrowseKeystore_Click);
			// 
			// txtVerifyCert
			// 
			this.txtVerifyCert.Location = new System.Drawing.Point(107, 52);
			this.txtVerifyCert.Name = "txtVerifyCert";
			this.txtVerifyCert.Size = new System.Drawing.Size(457, 20);
			this.txtVerifyCert.TabIndex = 24;
			// 
			// label17
			// 
			this.label17.AutoSize = true;
			this.label17.Location = new System.Drawing.Point(15, 55);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(76, 13);
			this.label17.TabIndex = 23;
			this.label17.Text = "Certificate File:";
			// 
			// tabPageAssertion
			// 
			this.tabPageAssertion.Controls.Add(this.label1);
			this.tabPageAssertion.Controls.Add(this.label3);
			this.tabPageAssertion.Controls.Add(this.btnTestAssertion);
			this.tabPageAssertion.Location = new System.Drawing.Point(1, 1);
			this.tabPageAssertion.Name = "tabPageAssertion";
			this.tabPageAssertion.Size = new System.Drawing.Size(616, 171);
			this.tabPageAssertion.TabIndex = 1;
			this.tabPageAssertion.Text = "Assertion";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(287, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(278, 62);
			this.label1.TabIndex = 27;
			this.label1.Text = "   5. Generating an XML signature over a SAML assertion\r\n   6. Verifying an XML signature over a SAML assertion.";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(11, 8);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(278, 75);
			this.label3.TabIndex = 26;
			this.label3.Text = @"   1. Creating a SAML assertion
   2. Signing the SAML assertion
   3. Encrypting the signed SAML assertion
   4. Verifying the signed SAML assertion";
			// 
			// btnTestAssertion
			// 
			this.btnTestAssertion.Location = new System.Drawing.Point(11, 86);
			this.btnTestAssertion.Name = "btnTestAssertion";
			this.btnTestAssertion.Size = new System.Drawing.Size(119, 23);
			this.btnTestAssertion.TabIndex = 25;
			this.btnTestAssertion.Text = "Test SAML Assertion";
			this.btnTestAssertion.Click += new System.EventHandler(this.btnTestAssertion_Click);
			// 
			// tabPageEncrypting
			// 
			this.tabPageEncrypting.Controls.Add(this.cbxEncryptType);
			this.tabPageEncrypting.Controls.Add(this.btnEncryptOutput);
			this.tabPageEncrypting.Controls.Add(this.txtEncryptOutput);
			this.tabPageEncrypting.Controls.Add(this.label4);
			this.tabPageEncrypting.Controls.Add(this.label5);
			this.tabPageEncrypting.Controls.Add(this.label6);
			this.tabPageEncrypting.Controls.Add(this.btnEncrypt);
			this.tabPageEncrypting.Controls.Add(this.btnEncryptXmlFileBrowse);
			this.tabPageEncrypting.Controls.Add(this.txtEncryptXmlFile);
			this.tabPageEncrypting.Controls.Add(this.label7);
			this.tabPageEncrypting.Controls.Add(this.btnEncryptCertBrowse);
			this.tabPageEncrypting.Controls.Add(this.txtEncryptCert);
			this.tabPageEncrypting.Controls.Add(this.label8);
			this.tabPageEncrypting.Location = new System.Drawing.Point(0, 0);
			this.tabPageEncrypting.Name = "tabPageEncrypting";
			this.tabPageEncrypting.Size = new System.Drawing.Size(0, 0);
			this.tabPageEncrypting.TabIndex = 2;
			this.tabPageEncrypting.Text = "Encrypting SAML";
			// 
			// cbxEncryptType
			// 
			this.cbxEncryptType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxEncryptType.FormattingEnabled = true;
			this.cbxEncryptType.Items.AddRange(new object[] {
            "TripleDesCbc",
            "KwTripleDes",
            "Aes128Cbc",
            "KwAes128",
            "Aes192Cbc",
            "KwAes192",
            "Aes256Cbc",
            "KwAes256"});
			this.cbxEncryptType.Location = new System.Drawing.Point(106, 85);
			this.cbxEncryptType.Name = "cbxEncryptType";
			this.cbxEncryptType.Size = new System.Drawing.Size(143, 21);
			this.cbxEncryptType.TabIndex = 37;
			// 
			// btnEncryptOutput
			// 
			this.btnEncryptOutput.Location = new System.Drawing.Point(578, 109);
			this.btnEncryptOutput.Name = "btnEncryptOutput";
			this.btnEncryptOutput.Size = new System.Drawing.Size(29, 21);
			this.btnEncryptOutput.TabIndex = 39;
			this.btnEncryptOutput.Text = "...";
			this.btnEncryptOutput.Click += new System.EventHandler(this.btnEncryptOutput_Click);
			// 
			// txtEncryptOutput
			// 
			this.txtEncryptOutput.Location = new System.Drawing.Point(106, 110);
			this.txtEncryptOutput.Name = "txtEncryptOutput";
			this.txtEncryptOutput.Size = new System.Drawing.Size(466, 20);
			this.txtEncryptOutput.TabIndex = 38;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(14, 112);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(83, 13);
			this.label4.TabIndex = 43;
			this.label4.Text = "Output XML file:";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(14, 87);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(53, 13);
			this.label5.TabIndex = 42;
			this.label5.Text = "Algorithm:";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(11, 14);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(397, 17);
			this.label6.TabIndex = 41;
			this.label6.Text = "This sample demonstrates encrypting SAML v2.0 assertions.";
			// 
			// btnEncrypt
			// 
			this.btnEncrypt.Location = new System.Drawing.Point(532, 136);
			this.btnEncrypt.Name = "btnEncrypt";
			this.btnEncrypt.Size = new System.Drawing.Size(75, 23);
			this.btnEncrypt.TabIndex = 40;
			this.btnEncrypt.Text = "Encrypt";
			this.btnEncrypt.Click += new System.EventHandler(this.btnEncrypt_Click);
			// 
			// btnEncryptXmlFileBrowse
			// 
			this.btnEncryptXmlFileBrowse.Location = new System.Drawing.Point(578, 58);
			this.btnEncryptXmlFileBrowse.Name = "btnEncryptXmlFileBrowse";
			this.btnEncryptXmlFileBrowse.Size = new System.Drawing.Size(29, 21);
			this.btnEncryptXmlFileBrowse.TabIndex = 36;
			this.btnEncryptXmlFileBrowse.Text = "...";
			this.btnEncryptXmlFileBrowse.Click += new System.EventHandler(this.btnEncryptBrowseSamlAssertion_Click);
			// 
			// txtEncryptXmlFile
			// 
			this.txtEncryptXmlFile.Location = new System.Drawing.Point(106, 59);
			this.txtEncryptXmlFile.Name = "txtEncryptXmlFile";
			this.txtEncryptXmlFile.Size = new System.Drawing.Size(466, 20);
			this.txtEncryptXmlFile.TabIndex = 35;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(14, 57);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(82, 26);
			this.label7.TabIndex = 34;
			this.label7.Text = "SAML Assertion\r\nXML file:";
			// 
			// btnEncryptCertBrowse
			// 
			this.btnEncryptCertBrowse.Location = new System.Drawing.Point(578, 34);
			this.btnEncryptCertBrowse.Name = "btnEncryptCertBrowse";
			this.btnEncryptCertBrowse.Size = new System.Drawing.Size(29, 21);
			this.btnEncryptCertBrowse.TabIndex = 2;
			this.btnEncryptCertBrowse.Text = "...";
			this.btnEncryptCertBrowse.Click += new System.EventHandler(this.btnEncryptBrowseKeystore_Click);
			// 
			// txtEncryptCert
			// 
			this.txtEncryptCert.Location = new System.Drawing.Point(106, 35);
			this.txtEncryptCert.Name = "txtEncryptCert";
			this.txtEncryptCert.Size = new System.Drawing.Size(466, 20);
			this.txtEncryptCert.TabIndex = 1;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(14, 38);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(70, 13);
			this.label8.TabIndex = 31;
			this.label8.Text = "Keystore File:";
			// 
			// tabPageDecrypt
			// 
			this.tabPageDecrypt.Controls.Add(this.label2);
			this.tabPageDecrypt.Controls.Add(this.cbxDecryptType);
			this.tabPageDecrypt.Controls.Add(this.lblKeystore);
			this.tabPageDecrypt.Controls.Add(this.btnDecrypt);
			this.tabPageDecrypt.Controls.Add(this.btnOutput);
			this.tabPageDecrypt.Controls.Add(this.txtDecryptKeystore);
			this.tabPageDecrypt.Controls.Add(this.txtDecryptFileOut);
			this.tabPageDecrypt.Controls.Add(this.btnDecryptBrowseKeystore);
			this.tabPageDecrypt.Controls.Add(this.lblOutput);
			this.tabPageDecrypt.Controls.Add(this.lblSamlAssertion);
			this.tabPageDecrypt.Controls.Add(this.lblAlgorithm);
			this.tabPageDecrypt.Controls.Add(this.txtDecryptFile);
			this.tabPageDecrypt.Controls.Add(this.btnDecryptBrowseSamlAssertion);
			this.tabPageDecrypt.Controls.Add(this.lblPassword);
			this.tabPageDecrypt.Controls.Add(this.txtDecryptPassword);
			this.tabPageDecrypt.Location = new System.Drawing.Point(0, 0);
			this.tabPageDecrypt.Name = "tabPageDecrypt";
			this.tabPageDecrypt.Size = new System.Drawing.Size(0, 0);
			this.tabPageDecrypt.TabIndex = 0;
			this.tabPageDecrypt.Text = "Decrypting SAML";
			// 
			// tabPageMetadata
			// 
			this.tabPageMetadata.Controls.Add(this.label9);
			this.tabPageMetadata.Controls.Add(this.btnMetadataRead);
			this.tabPageMetadata.Controls.Add(this.btnMetadataBrowseFile);
			this.tabPageMetadata.Controls.Add(this.txtMetadataFile);
			this.tabPageMetadata.Controls.Add(this.lblFile);
			this.tabPageMetadata.Location = new System.Drawing.Point(0, 0);
			this.tabPageMetadata.Name = "tabPageMetadata";
			this.tabPageMetadata.Size = new System.Drawing.Size(0, 0);
			this.tabPageMetadata.TabIndex = 3;
			this.tabPageMetadata.Text = "SAML Metadata";
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(11, 11);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(397, 20);
			this.label9.TabIndex = 27;
			this.label9.Text = "This sample demonstrates reading the SAML v2.0 metadata.";
			// 
			// btnMetadataRead
			// 
			this.btnMetadataRead.Location = new System.Drawing.Point(527, 60);
			this.btnMetadataRead.Name = "btnMetadataRead";
			this.btnMetadataRead.Size = new System.Drawing.Size(75, 23);
			this.btnMetadataRead.TabIndex = 26;
			this.btnMetadataRead.Text = "Read";
			this.btnMetadataRead.Click += new System.EventHandler(this.btnMetadataRead_Click);
			// 
			// btnMetadataBrowseFile
			// 
			this.btnMetadataBrowseFile.Location = new System.Drawing.Point(573, 32);
			this.btnMetadataBrowseFile.Name = "btnMetadataBrowseFile";
			this.btnMetadataBrowseFile.Size = new System.Drawing.Size(29, 21);
			this.btnMetadataBrowseFile.TabIndex = 25;
			this.btnMetadataBrowseFile.Text = "...";
			this.btnMetadataBrowseFile.Click += new System.EventHandler(this.btnMetadataBrowseFile_Click);
			// 
			// txtMetadataFile
			// 
			this.txtMetadataFile.Location = new System.Drawing.Point(104, 33);
			this.txtMetadataFile.Name = "txtMetadataFile";
			this.txtMetadataFile.Size = new System.Drawing.Size(463, 20);
			this.txtMetadataFile.TabIndex = 24;
			// 
			// lblFile
			// 
			this.lblFile.AutoSize = true;
			this.lblFile.Location = new System.Drawing.Point(12, 36);
			this.lblFile.Name = "lblFile";
			this.lblFile.Size = new System.Drawing.Size(74, 13);
			this.lblFile.TabIndex = 23;
			this.lblFile.Text = "Metadata File:";
			// 
			// tabPageSign
			// 
			this.tabPageSign.Controls.Add(this.btnSignBrowseOutput);
			this.tabPageSign.Controls.Add(this.txtSignOutput);
			this.tabPageSign.Controls.Add(this.label10);
			this.tabPageSign.Controls.Add(this.label11);
			this.tabPageSign.Controls.Add(this.btnSign);
			this.tabPageSign.Controls.Add(this.txtSignPassword);
			this.tabPageSign.Controls.Add(this.label12);
			this.tabPageSign.Controls.Add(this.btnSignBrowseFile);
			this.tabPageSign.Controls.Add(this.txtSignFile);
			this.tabPageSign.Controls.Add(this.label13);
			this.tabPageSign.Controls.Add(this.btnSignBrowseCert);
			this.tabPageSign.Controls.Add(this.txtSignCert);
			this.tabPageSign.Controls.Add(this.label14);
			this.tabPageSign.Location = new System.Drawing.Point(0, 0);
			this.tabPageSign.Name = "tabPageSign";
			this.tabPageSign.Size = new System.Drawing.Size(0, 0);
			this.tabPageSign.TabIndex = 4;
			this.tabPageSign.Text = "Signing SAML";
			// 
			// btnSignBrowseOutput
			// 
			this.btnSignBrowseOutput.Location = new System.Drawing.Point(575, 104);
			this.btnSignBrowseOutput.Name = "btnSignBrowseOutput";
			this.btnSignBrowseOutput.Size = new System.Drawing.Size(29, 21);
			this.btnSignBrowseOutput.TabIndex = 38;
			this.btnSignBrowseOutput.Text = "...";
			this.btnSignBrowseOutput.Click += new System.EventHandler(this.btnSignOutput_Click);
			// 
			// txtSignOutput
			// 
			this.txtSignOutput.Location = new System.Drawing.Point(108, 104);
			this.txtSignOutput.Name = "txtSignOutput";
			this.txtSignOutput.Size = new System.Drawing.Size(463, 20);
			this.txtSignOutput.TabIndex = 37;
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(16, 106);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(83, 13);
			this.label10.TabIndex = 36;
			this.label10.Text = "Output XML file:";
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(13, 13);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(591, 30);
			this.label11.TabIndex = 35;
			this.label11.Text = "This sample demonstrates signing SAML assertions, requests and responses using XM" +
				"L digital signatures.";
			// 
			// btnSign
			// 
			this.btnSign.Location = new System.Drawing.Point(529, 131);
			this.btnSign.Name = "btnSign";
			this.btnSign.Size = new System.Drawing.Size(75, 23);
			this.btnSign.TabIndex = 34;
			this.btnSign.Text = "Sign";
			this.btnSign.Click += new System.EventHandler(this.btnSign_Click);
			// 
			// txtSignPassword
			// 
			this.txtSignPassword.Location = new System.Drawing.Point(495, 51);
			this.txtSignPassword.Name = "txtSignPassword";
			this.txtSignPassword.PasswordChar = '*';
			this.txtSignPassword.Size = new System.Drawing.Size(109, 20);
			this.txtSignPassword.TabIndex = 29;
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(433, 55);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(56, 13);
			this.label12.TabIndex = 33;
			this.label12.Text = "Password:";
			// 
			// btnSignBrowseFile
			// 
			this.btnSignBrowseFile.Location = new System.Drawing.Point(575, 77);
			this.btnSignBrowseFile.Name = "btnSignBrowseFile";
			this.btnSignBrowseFile.Size = new System.Drawing.Size(29, 21);
			this.btnSignBrowseFile.TabIndex = 32;
			this.btnSignBrowseFile.Text = "...";
			this.btnSignBrowseFile.Click += new System.EventHandler(this.btnSignBrowseSamlAssertion_Click);
			// 
			// txtSignFile
			// 
			this.txtSignFile.Location = new System.Drawing.Point(108, 78);
			this.txtSignFile.Name = "txtSignFile";
			this.txtSignFile.Size = new System.Drawing.Size(463, 20);
			this.txtSignFile.TabIndex = 31;
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(16, 81);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(80, 13);
			this.label13.TabIndex = 30;
			this.label13.Text = "SAML XML file:";
			// 
			// btnSignBrowseCert
			// 
			this.btnSignBrowseCert.Location = new System.Drawing.Point(396, 50);
			this.btnSignBrowseCert.Name = "btnSignBrowseCert";
			this.btnSignBrowseCert.Size = new System.Drawing.Size(29, 21);
			this.btnSignBrowseCert.TabIndex = 28;
			this.btnSignBrowseCert.Text = "...";
			this.btnSignBrowseCert.Click += new System.EventHandler(this.btnSignBrowseKeystore_Click);
			// 
			// txtSignCert
			// 
			this.txtSignCert.Location = new System.Drawing.Point(108, 51);
			this.txtSignCert.Name = "txtSignCert";
			this.txtSignCert.Size = new System.Drawing.Size(282, 20);
			this.txtSignCert.TabIndex = 27;
			// 
			// label14
			// 
			this.label14.AutoSize = true;
			this.label14.Location = new System.Drawing.Point(16, 54);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(70, 13);
			this.label14.TabIndex = 26;
			this.label14.Text = "Keystore File:";
			// 
			// Saml2Demo
			// 
			this.AcceptButton = this.btnDecrypt;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(633, 380);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.txtOutput);
			this.Name = "Saml2Demo";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "UltimateSaml SAML v2.0 Demo";
			this.tabPageVerify.ResumeLayout(false);
			this.tabPageVerify.PerformLayout();
			this.tabPageAssertion.ResumeLayout(false);
			this.tabPageEncrypting.ResumeLayout(false);
			this.tabPageEncrypting.PerformLayout();
			this.tabPageDecrypt.ResumeLayout(false);
			this.tabPageDecrypt.PerformLayout();
			this.tabPageMetadata.ResumeLayout(false);
			this.tabPageMetadata.PerformLayout();
			this.tabPageSign.ResumeLayout(false);
			this.tabPageSign.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#region EncryptGroup
		/// <summary>
		/// The default input is a signed response and the default certificate a .cer file, which
		/// LoadEncryptCertificate opens without a password.
		/// </summary>
		private void LoadEncryptConfig()
		{
			txtEncryptCert.Text = (string) Util.GetProperty("EncryptCert", EncryptDataDir + "\\selfcert.cer");
			txtEncryptXmlFile.Text = (string) Util.GetProperty("EncryptFile", 
				EncryptDataDir + "\\SignedSamlResponse.xml");
			txtEncryptOutput.Text = (string) Util.GetProperty("EncryptFileOut", 
				EncryptDataDir + "\\EncryptedSamlResponse.xml");
			// Same range rule as the decrypt type, with eight items, so valid stored values are 0
			// to 7.
			cbxEncryptType.SelectedIndex = Util.GetIntProperty("EncryptType", 0);
		}

		/// <summary>
		/// Key names mirror those read in LoadEncryptConfig; the encrypt tab has no password box,
		/// so no password is stored.
		/// </summary>
		private void SaveEncryptConfig()
		{
			Util.SaveProperty("EncryptCert", txtEncryptCert.Text);
			Util.SaveProperty("EncryptFile", txtEncryptXmlFile.Text);
			Util.SaveProperty("EncryptFileOut", txtEncryptOutput.Text);
			Util.SaveProperty("EncryptType", cbxEncryptType.SelectedIndex);
		}

		/// <summary>
		/// Same lookup as AssertionDataDir, using Saml2Encrypt; any "..\\.." segments stay in the
		/// path.
		/// </summary>
		public string EncryptDataDir
		{
			get
			{
				if (_encryptDataDir == null)
				{
					_encryptDataDir = WorkingDir;
					if (!Directory.Exists(_encryptDataDir + "..\\..\\Data\\Saml2Encrypt"))
					{
						_encryptDataDir += "Data\\Saml2Encrypt";
					}
					else
					{
						_encryptDataDir += "..\\..\\Data\\Saml2Encrypt";
					}
				}
				return _encryptDataDir;
			}
		}

		/// <summary>
		/// Order is certificate, input file, encryption, printing, then saving; any exception skips
		/// the remaining steps and no output file is written.
		/// </summary>
		private void btnEncrypt_Click(object sender, EventArgs e)
		{
			txtOutput.Clear();
			try
			{
				LoadEncryptCertificate();
				XmlDocument xmlDoc = LoadXmlDocument(txtEncryptXmlFile.Text);
				// The document's root element is handed to EncryptAssertion as the assertion to
				// encrypt.
				XmlElement encryptedXmlElement = EncryptAssertion(xmlDoc.DocumentElement);
				WriteLine(encryptedXmlElement.OuterXml, XmlColor);
				// Saves the owner document of the element returned by EncryptAssertion, not the
				// loaded xmlDoc, so the output holds the encrypted form.
				SaveXmlDocument(encryptedXmlElement.OwnerDocument, txtEncryptOutput.Text);
			} 
			catch (Exception ex) 
			{
				MessageBox.Show(ex.Message, "Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// The dialog opens on the current box text; only OK copies the chosen name back into the
		/// certificate box.
		/// </summary>
		private void btnEncryptBrowseKeystore_Click(object sender, EventArgs e)
		{
			OpenFileDialog openDialog = new OpenFileDialog();
			openDialog.Filter = "All files (*.*)|*.*";
			openDialog.FilterIndex = 1;
			openDialog.Title = "Select Keystore File";
			openDialog.FileName = txtEncryptCert.Text;
			if (openDialog.ShowDialog() == DialogResult.OK) 
			{
				txtEncryptCert.Text = openDialog.FileName;
			}
		}

		private void btnEncryptBrowseSamlAssertion_Click(object sender, EventArgs e)
		{
			OpenFileDialog openDialog = new OpenFileDialog();
			openDialog.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
			openDialog.FilterIndex = 1;
			openDialog.Title = "Select SAML XML File";
			openDialog.FileName = txtEncryptXmlFile.Text;
			if (openDialog.ShowDialog() == DialogResult.OK) 
			{
				txtEncryptXmlFile.Text = openDialog.FileName;
			}
		}

		/// <summary>
		/// Runs before the XML load in btnEncrypt_Click, so a missing certificate file stops the
		/// click before the input file is read.
		/// </summary>
		private void LoadEncryptCertificate()
		{
			// A blank path skips loading and keeps the certificate from an earlier run, which is
			// null if none was ever loaded.
			if (txtEncryptCert.Text.Trim().Length != 0) 
			{
				WriteLine("Loading certificate " + Path.GetFileName(txtEncryptCert.Text),
					InformationColor);
				if (!File.Exists(txtEncryptCert.Text))
				{
					throw new ArgumentException("The certificate file " + txtEncryptCert.Text
						+ " doesn't exist.");
				}
				// Loaded without a password, because encryption needs only the public key from the
				// .cer file.
				_encryptX509Certificate = new X509Certificate2(txtEncryptCert.Text);
			}
		}

		/// <summary>
		/// Turns the combo index into an XML Encryption method URI and encrypts the element with
		/// the certificate's public key. Example: index 6 gives aes256-cbc, the same method
		/// CreateResponse uses. The returned element's owner document is what btnEncrypt_Click
		/// saves.
		/// </summary>
		private XmlElement EncryptAssertion(XmlElement xmlElement)
		{
			WriteLine("Encrypting SAML assertion", InformationColor);
			String encryptionMethodUri = null;
			// Indices 0 to 7 follow the cbxEncryptType Items order in InitializeComponent. This
			// list has no "Auto Detect" entry, so index N here matches index N+1 on the decrypt
			// tab.
			switch (cbxEncryptType.SelectedIndex)
			{
				case 0:
					encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
					break;
				case 1:
					encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#kw-tripledes";
					break;
				case 2:
					encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#aes128-cbc";
					break;
				case 3:
					encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#kw-aes128";
					break;
				case 4:
					encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#aes192-cbc";
					break;
				case 5:
					encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#kw-aes192";
					break;
				case 6:
					encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
					break;
				case 7:
					encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#kw-aes256";
					break;
			}
			EncryptedAssertion encryptedAssertion = new EncryptedAssertion(xmlElement, 
				_encryptX509Certificate, new EncryptionMethod(encryptionMethodUri));
			// Returns the element form; btnEncrypt_Click prints its OuterXml and saves its
			// OwnerDocument.
			return encryptedAssertion.GetXml();
		}

		/// <summary>
		/// Only picks the output path; the file itself is written by btnEncrypt_Click.
		/// </summary>
		private void btnEncryptOutput_Click(object sender, EventArgs e)
		{
			SaveFileDialog saveDialog = new SaveFileDialog();
			saveDialog.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
			saveDialog.FilterIndex = 1;
			saveDialog.Title = "Save SAML XML File";
			saveDialog.FileName = txtEncryptOutput.Text; 
			if (saveDialog.ShowDialog() == DialogResult.OK) 
			{
				txtEncryptOutput.Text = saveDialog.FileName;
			}
		}
		#endregion

		#region MetadataGroup
		/// <summary>
		/// The metadata tab uses no certificate, so the file path is the only setting it restores.
		/// </summary>
		private void LoadMetadataConfig()
		{
			txtMetadataFile.Text = (string) Util.GetProperty("MetadataFile", 
				MetadataDataDir + "\\Metadata.xml");
		}

		/// <summary>
		/// Key name must match the one read in LoadMetadataConfig.
		/// </summary>
		private void SaveMetadataConfig()
		{
			Util.SaveProperty("MetadataFile", txtMetadataFile.Text);
		}

		public string MetadataDataDir
		{
			get
			{
				if (_metadataDataDir == null)
				{
					_metadataDataDir = WorkingDir;
					if (!Directory.Exists(_metadataDataDir + "..\\..\\Data\\Saml2Metadata"))
					{
						_metadataDataDir += "Data\\Saml2Metadata";
					}
					else
					{
						// Unlike the Assertion, Decrypt, Encrypt and Verify directories, this one
						// is normalised, so the stored default path holds no ".." segments.
						_metadataDataDir=Path.GetFullPath(_metadataDataDir 
						+ "..\\..\\Data\\Saml2Metadata");
					}
				}
				return _metadataDataDir;
			}
		}

		/// <summary>
		/// No certificate is loaded here; the file is parsed, then ReadSamlMetadata prints the
		/// metadata the library built from it.
		/// </summary>
		private void btnMetadataRead_Click(object sender, EventArgs e)
		{
			txtOutput.Clear();
			try 
			{
				XmlDocument xmlDoc = LoadXmlDocument(txtMetadataFile.Text);
				ReadSamlMetadata(xmlDoc.DocumentElement);
			} 
			catch (Exception ex) 
			{
				MessageBox.Show(ex.Message, "Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			// "Completed" is written whether or not an error message box was shown.
			WriteLine("Completed", InformationColor);
		}

		/// <summary>
		/// The dialog opens on the current box text; cancelling leaves the metadata path unchanged.
		/// </summary>
		private void btnMetadataBrowseFile_Click(object sender, EventArgs e)
		{
			OpenFileDialog openDialog = new OpenFileDialog();
			openDialog.Filter = "All files (*.*)|*.*";
			openDialog.FilterIndex = 1;
			openDialog.Title = "Select Metadata File";
			openDialog.FileName = txtMetadataFile.Text;
			if (openDialog.ShowDialog() == DialogResult.OK) 
			{
				txtMetadataFile.Text = openDialog.FileName;
			}
		}

		/// <summary>
		/// Prints GetXml of the parsed descriptor rather than the raw file, so the output shows the
		/// XML the library produces from what it parsed.
		/// </summary>
		private void ReadSamlMetadata(XmlElement xmlElement)
		{
			// Entities descriptor is tested before the single entity descriptor. A root matching
			// neither raises ArgumentException.
			if (EntitiesDescriptor.IsValid(xmlElement))
			{
				WriteLine("Reading SAML entities descriptor metadata", InformationColor);
				EntitiesDescriptor entitiesDescriptor = new EntitiesDescriptor(xmlElement);
				WriteLine(entitiesDescriptor.GetXml().OuterXml, XmlColor);
			}
			else if (EntityDescriptor.IsValid(xmlElement))
			{
				WriteLine("Reading SAML entity descriptor metadata", InformationColor);
				EntityDescriptor entityDescriptor = new EntityDescriptor(xmlElement);
				WriteLine(entityDescriptor.GetXml().OuterXml, XmlColor);
			}
			else
			{
				throw new ArgumentException("Expecting entities descriptor or entity descriptor");
			}
		}
		
		#endregion

		#region SignGroup
		/// <summary>
		/// The default output name differs from the default input name, so a run with default
		/// settings writes a new file instead of overwriting the unsigned input.
		/// </summary>
		private void LoadSignConfig()
		{
			txtSignCert.Text = (string) Util.GetProperty("SignCert", SignDataDir + "\\Pkey.pfx");
			txtSignFile.Text = (string) Util.GetProperty("SignFile", 
				SignDataDir + "\\UnsignedSamlResponse.xml");
			txtSignOutput.Text = (string) Util.GetProperty("SignFileOut", 
				SignDataDir + "\\Out_SignedSamlResponse.xml");
			txtSignPassword.Text = (string) Util.GetProperty("SignPassword", AssertionCertificateFilePassword);
		}

		/// <summary>
		/// Key names mirror LoadSignConfig; the password box text is stored along with the three
		/// paths.
		/// </summary>
		private void SaveSignConfig()
		{
			Util.SaveProperty("SignCert", txtSignCert.Text);
			Util.SaveProperty("SignFile", txtSignFile.Text);
			Util.SaveProperty("SignFileOut", txtSignOutput.Text);
			Util.SaveProperty("SignPassword", txtSignPassword.Text);
		}

		public string SignDataDir
		{
			get
			{
				if (_signDataDir == null)
				{
					_signDataDir = WorkingDir;
					if (!Directory.Exists(_signDataDir + "..\\..\\Data\\Saml2Sign"))
					{
						_signDataDir += "Data\\Saml2Sign";
					}
					else
					{
						// Normalised with GetFullPath like the metadata directory, so default
						// paths shown in the text boxes have no ".." segments.
						_signDataDir=Path.GetFullPath(_signDataDir
						+ "..\\..\\Data\\Saml2Sign");
					}
				}
				return _signDataDir;
			}
		}

		/// <summary>
		/// Order is key, input file, namespace dispatch, then saving. The Sign*Message helpers
		/// modify xmlDoc in place, which is why the loaded document itself is saved afterwards.
		/// </summary>
		private void btnSign_Click(object sender, EventArgs e)
		{
			txtOutput.Clear();
			try
			{
				// Loaded before the XML file so a missing PFX stops the click before the input is
				// parsed.
				LoadSignKeyAndCertificate();
				XmlDocument xmlDoc = LoadXmlDocument(txtSignFile.Text);
				// The root element's namespace picks the wrapper: assertion, protocol message or
				// metadata. Any other root raises ArgumentException before the output file is
				// written.
				switch (xmlDoc.DocumentElement.NamespaceURI)
				{
					case "urn:oasis:names:tc:SAML:2.0:assertion":
						SignAssertionMessage(xmlDoc.DocumentElement);
						break;
					case "urn:oasis:names:tc:SAML:2.0:protocol":
						SignProtocolMessage(xmlDoc.DocumentElement);
						break;
					case "urn:oasis:names:tc:SAML:2.0:metadata":
						SignMetadataMessage(xmlDoc.DocumentElement);
						break;
					default:
						throw new ArgumentException("Unexpected namespace URI " + xmlDoc.DocumentElement.NamespaceURI);
				}
				// Writes to the path in txtSignOutput, so the input file stays unsigned on disk
				// unless both boxes name the same file.
				SaveXmlDocument(xmlDoc, txtSignOutput.Text);
			} 
			catch (Exception ex) 
			{
				MessageBox.Show(ex.Message, "Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			// "Completed" is written whether or not an error message box was shown.
			WriteLine("Completed", InformationColor);
		}

		/// <summary>
		/// The dialog opens on the current box text; only OK replaces the keystore path.
		/// </summary>
		private void btnSignBrowseKeystore_Click(object sender, EventArgs e)
		{
			OpenFileDialog openDialog = new OpenFileDialog();
			openDialog.Filter = "All files (*.*)|*.*";
			openDialog.FilterIndex = 1;
			openDialog.Title = "Select Keystore File";
			openDialog.FileName = txtSignCert.Text;
			if (openDialog.ShowDialog() == DialogResult.OK) 
			{
				txtSignCert.Text = openDialog.FileName;
			}
		}

		/// <summary>
		/// FilterIndex 1 shows the SAML XML filter first; cancelling leaves the input path
		/// unchanged.
		/// </summary>
		private void btnSignBrowseSamlAssertion_Click(object sender, EventArgs e)
		{
			OpenFileDialog openDialog = new OpenFileDialog();
			openDialog.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
			openDialog.FilterIndex = 1;
			openDialog.Title = "Select SAML XML File";
			openDialog.FileName = txtSignFile.Text;
			if (openDialog.ShowDialog() == DialogResult.OK) 
			{
				txtSignFile.Text = openDialog.FileName;
			}
		}

		/// <summary>
		/// Only picks the output path; btnSign_Click does the saving.
		/// </summary>
		private void btnSignOutput_Click(object sender, EventArgs e)
		{
			SaveFileDialog saveDialog = new SaveFileDialog();
			saveDialog.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
			saveDialog.FilterIndex = 1;
			saveDialog.Title = "Select Output SAML XML File";
			saveDialog.FileName = txtSignOutput.Text;
			if (saveDialog.ShowDialog() == DialogResult.OK) 
			{
				txtSignOutput.Text = saveDialog.FileName;
			}
		}

		/// <summary>
		/// Unlike the other certificate loaders, the missing-file message names only the file, not
		/// its full path.
		/// </summary>
		private void LoadSignKeyAndCertificate()
		{
			WriteLine("Loading certificate and key from " + Path.GetFileName(txtSignCert.Text),
				InformationColor);
			if (!File.Exists(txtSignCert.Text))
			{
				throw new ArgumentException("The certificate file " + Path.GetFileName(txtSignCert.Text)
					+ " doesn't exist.");
			}
			// Uses the password box because signing needs the private key from the PFX file.
			_signX509Certificate = new X509Certificate2(txtSignCert.Text, txtSignPassword.Text);
		}

		private void SignAssertionMessage(XmlElement xmlElement)
		{
			// Written to the console error stream, so nothing about this step appears in the
			// output box.
			Console.Error.WriteLine("Signing SAML assertion");
			// Built from the loaded element, so the signature covers that content with the
			// whitespace LoadXmlDocument preserved.
			ComponentPro.Saml2.Assertion samlAssertion = new ComponentPro.Saml2.Assertion(xmlElement);
			samlAssertion.Sign(_signX509Certificate);
			// ExportSignature writes the signature back into the loaded element, so btnSign_Click
			// saves it by saving xmlDoc.
			samlAssertion.ExportSignature(xmlElement);
		}

    /// <summary>
    /// Used for any root element in the SAML protocol namespace, so requests and responses both go
    /// through ProtocolMessage.
    /// </summary>
    private void SignProtocolMessage(XmlElement xmlElement)
    {
      Console.Error.WriteLine("Signing Protocol message");
      ComponentPro.Saml2.ProtocolMessage samlMessage = new ComponentPro.Saml2.ProtocolMessage(xmlElement);
      samlMessage.Sign(_signX509Certificate);
      // As with assertions, the signature is exported into the element so the saved document
      // contains it.
      samlMessage.ExportSignature(xmlElement);
    }

    /// <summary>
    /// Used for any root element in the SAML metadata namespace; its progress line goes to the
    /// console error stream like the assertion case.
    /// </summary>
    private void SignMetadataMessage(XmlElement xmlElement)
    {
      Console.Error.WriteLine("Signing SAML metadata");
      MetadataMessage metadataMessage = new MetadataMessage(xmlElement);
      metadataMessage.Sign(_signX509Certificate);
      // As with assertions, the signature is exported into the element so the saved document
      // contains it.
      metadataMessage.ExportSignature(xmlElement);
    }
		
		#endregion

		#region VerifyGroup
		/// <summary>
		/// The verify tab has no password box, because its default certificate is a .cer file
		/// opened without one.
		/// </summary>
		private void LoadVerifyConfig()
		{
			txtVerifyCert.Text = (string) Util.GetProperty("VerifyCert", VerifyDataDir + "\\selfcert.cer");
			txtVerifyFile.Text = (string) Util.GetProperty("VerifyFile", 
				VerifyDataDir + "\\SignedSamlResponse.xml");
		}

		/// <summary>
		/// Key names must match those read in LoadVerifyConfig.
		/// </summary>
		private void SaveVerifyConfig()
		{
			Util.SaveProperty("VerifyCert", txtVerifyCert.Text);
			Util.SaveProperty("VerifyFile", txtVerifyFile.Text);
		}

		/// <summary>
		/// Same lookup as AssertionDataDir, using Saml2Verify; any "..\\.." segments stay in the
		/// path.
		/// </summary>
		public string VerifyDataDir
		{
			get
			{
				if (_verifyDataDir == null)
				{
					_verifyDataDir = WorkingDir;
					if (!Directory.Exists(_verifyDataDir + "..\\..\\Data\\Saml2Verify"))
					{
						_verifyDataDir += "Data\\Saml2Verify";
					}
					else
					{
						_verifyDataDir+= "..\\..\\Data\\Saml2Verify";
					}
				}
				return _verifyDataDir;
			}
		}

		/// <summary>
		/// A signature that does not verify prints "Verified: False" rather than throwing, so the
		/// message box shows only loading, parsing or namespace errors.
		/// </summary>
		private void btnVerify_Click(object sender, EventArgs e)
		{
			txtOutput.Clear();
			try
			{
				LoadVerifyCertificate();
				XmlDocument xmlDoc = LoadXmlDocument(txtVerifyFile.Text);
				// The same namespace dispatch as signing. Nothing is saved here; the result is
				// only written to the output box.
				switch (xmlDoc.DocumentElement.NamespaceURI)
				{
					case "urn:oasis:names:tc:SAML:2.0:assertion":
						VerifyAssertion(xmlDoc.DocumentElement);
						break;
					case "urn:oasis:names:tc:SAML:2.0:protocol":
						VerifyMessage(xmlDoc.DocumentElement);
						break;
					case "urn:oasis:names:tc:SAML:2.0:metadata":
						VerifyMetadata(xmlDoc.DocumentElement);
						break;
					default:
						throw new ArgumentException("Unexpected namespace URI " + xmlDoc.DocumentElement.NamespaceURI);
				}
			} 
			catch (Exception ex) 
			{
				MessageBox.Show(ex.Message, "Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			// "Completed" is written whether or not an error message box was shown.
			WriteLine("Completed", InformationColor);
		}

		/// <summary>
		/// The dialog opens on the current box text; only OK replaces the certificate path.
		/// </summary>
		private void btnVerifyBrowseKeystore_Click(object sender, EventArgs e)
		{
			OpenFileDialog openDialog = new OpenFileDialog();
			openDialog.Filter = "All files (*.*)|*.*";
			openDialog.FilterIndex = 1;
			openDialog.Title = "Select Keystore File";
			openDialog.FileName = txtVerifyCert.Text;
			if (openDialog.ShowDialog() == DialogResult.OK) 
			{
				txtVerifyCert.Text = openDialog.FileName;
			}
		}

		/// <summary>
		/// FilterIndex 1 shows the SAML XML filter first; cancelling leaves the input path
		/// unchanged.
		/// </summary>
		private void btnVerifyBrowseSamlAssertion_Click(object sender, EventArgs e)
		{
			OpenFileDialog openDialog = new OpenFileDialog();
			openDialog.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
			openDialog.FilterIndex = 1;
			openDialog.Title = "Select SAML XML File";
			openDialog.FileName = txtVerifyFile.Text;
			if (openDialog.ShowDialog() == DialogResult.OK) 
			{
				txtVerifyFile.Text = openDialog.FileName;
			}
		}

		private void LoadVerifyCertificate()
		{
			// Unlike the encrypt tab, a blank path clears the field, so an earlier certificate is
			// never reused for verification.
			if (txtVerifyCert.Text.Trim().Length != 0) 
			{
				WriteLine("Loading certificate " + Path.GetFileName(txtVerifyCert.Text),
					InformationColor);
				if (!File.Exists(txtVerifyCert.Text))
				{
					throw new ArgumentException("The certificate file " + txtVerifyCert.Text
						+ " doesn't exist.");
				}
				// A public certificate without a password is enough, because verification uses
				// only the public key.
				_verifyX509Certificate = new X509Certificate2(txtVerifyCert.Text);
			} 
			else 
			{
				_verifyX509Certificate = null;
			}
		}

		/// <summary>
		/// Parses the root element as an assertion and checks its signature against
		/// _verifyX509Certificate.
		/// </summary>
		private void VerifyAssertion(XmlElement xmlElement)
		{
			WriteLine("Verifying SAML assertion message", InformationColor);
			ComponentPro.Saml2.Assertion samlassertion = new ComponentPro.Saml2.Assertion(xmlElement);
			// Prints the boolean result only. A null certificate from a blank path is passed
			// through unchanged.
			bool verified = samlassertion.Validate(_verifyX509Certificate);
			WriteLine("Verified: " + verified, InformationColor);
		}

    /// <summary>
    /// Same pattern as VerifyAssertion for protocol messages: parse, validate against the loaded
    /// certificate, print the boolean.
    /// </summary>
    private void VerifyMessage(XmlElement xmlElement)
    {
      WriteLine("Verifying SAML protocol message", InformationColor);
      ComponentPro.Saml2.ProtocolMessage samlMessage = new ComponentPro.Saml2.ProtocolMessage(xmlElement);
      bool verified = samlMessage.Validate(_verifyX509Certificate);
      WriteLine("Verified: " + verified, InformationColor);
    }

    /// <summary>
    /// Same pattern for metadata roots; the result is printed, never saved.
    /// </summary>
    private void VerifyMetadata(XmlElement xmlElement)
    {
      WriteLine("Verifying SAML metadata message", InformationColor);
      MetadataMessage metadataMessage = new MetadataMessage(xmlElement);
      bool verified = metadataMessage.Validate(_verifyX509Certificate);
      WriteLine("Verified: " + verified, InformationColor);
    }

    #endregion
    #endregion
	}
}
