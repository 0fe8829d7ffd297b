/*
 * Checks a typed license key against a checksum of identifying strings, and supplies the dialogs
 * and helpers around that check. IsTrialLicense copies three AppSettings strings into a
 * LicenseKey. IsKeyValid then unmasks the hex key, reads a product code, flag bits and an edition
 * from it, and compares its first eight digits with a Crc32 of the other inputs. The decoded
 * product code is written back into the same AppSettings object. Separate helpers derive a dashed
 * code from the C: volume serial and start an executable found through the registry, waiting for
 * it to exit.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Permissions;
using Microsoft.Win32;

sealed class Module
{
	public static int Identity(int value)
	{
		return value;
	}
}
sealed class ProductStrings
{
internal const string ProductName = "Active Query Builder ASP.NET";
internal const string RegistryKeyPath = "Software\\Fabrikam Components\\Active Query Builder ASP.NET";
internal const string ActivationProductName = "Active Query Builder ASP.NET Activation";
}
/// <summary>
/// Edits the name and firm strings of a caller's AppSettings. AppSettings is a class, so the stored
/// field is the caller's own object: OK writes straight into it, and Cancel, which has no handler,
/// leaves it unchanged.
/// </summary>
sealed class ConnectionDialog: Form
{
private readonly AppSettings customer;
private System.ComponentModel.IContainer components;
private Button cancelButton;
private Button okButton;
private Label promptLabel;
private TextBox nameBox;
private TextBox organizationBox;
private Label nameLabel;
private Label organizationLabel;
internal ConnectionDialog(ref AppSettings settings)
{
	customer = settings;
	InitializeComponent();
	// The boxes start from the settings' current values, so pressing OK without edits writes them
	// back trimmed.
	nameBox.Text = customer.CompanyName;
	organizationBox.Text = customer.LicenseeName;
}

/// <summary>
/// Runs before the form closes with DialogResult.OK. nameBox feeds CompanyName and organizationBox
/// feeds LicenseeName, each stripped of leading and trailing spaces, tabs, CR and LF, so "  x\r\n"
/// is stored as "x".
/// </summary>
private void OnOkClick(object sender, EventArgs e)
{
	customer.CompanyName = nameBox.Text.Trim(new Char[]{' ', '\t', '\r', '\n'});
	customer.LicenseeName = organizationBox.Text.Trim(new Char[]{' ', '\t', '\r', '\n'});
}
protected override void Dispose(System.Boolean disposing)
{
	if(disposing)
	{
		if(components != null)
		{
			components.Dispose();
		}
	}
	base.Dispose(disposing);
}

private void InitializeComponent()
{
	this.cancelButton = new Button();
	this.okButton = new Button();
	this.promptLabel = new Label();
	this.nameBox = new TextBox();
	this.organizationBox = new TextBox();
	this.nameLabel = new Label();
	this.organizationLabel = new Label();
	this.SuspendLayout();

	this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

	this.cancelButton.DialogResult = DialogResult.Cancel;

	this.cancelButton.Location = new System.Drawing.Point(295, 101);
	this.cancelButton.Name = "_cancelButton";
	this.cancelButton.Size = new System.Drawing.Size(75, 23);
	this.cancelButton.TabIndex = 3;
	this.cancelButton.Text = "Cancel";
	this.cancelButton.UseVisualStyleBackColor = true;

	this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

	this.okButton.DialogResult = DialogResult.OK;

	this.okButton.Location = new System.Drawing.Point(214, 101);
	this.okButton.Name = "_okButton";
	this.okButton.Size = new System.Drawing.Size(75, 23);
	this.okButton.TabIndex = 2;
	this.okButton.Text = "OK";
	this.okButton.UseVisualStyleBackColor = true;
	this.okButton.Click += new EventHandler(OnOkClick);

	this.promptLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
	this.promptLabel.Location = new System.Drawing.Point(12, 11);
	this.promptLabel.Name = "_label1";
	this.promptLabel.Size = new System.Drawing.Size(358, 24);
	this.promptLabel.TabIndex = 2;
	this.promptLabel.Text = "Please enter your name and organization.";

	this.nameBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
	this.nameBox.Location = new System.Drawing.Point(115, 38);
	this.nameBox.Name = "_nameBox";
	this.nameBox.Size = new System.Drawing.Size(255, 20);
	this.nameBox.TabIndex = 0;

	this.organizationBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
	this.organizationBox.Location = new System.Drawing.Point(115, 64);
	this.organizationBox.Name = "_organizationBox";
	this.organizationBox.Size = new System.Drawing.Size(255, 20);
	this.organizationBox.TabIndex = 1;

	this.nameLabel.AutoSize = true;
	this.nameLabel.Location = new System.Drawing.Point(12, 41);
	this.nameLabel.Name = "_label2";
	this.nameLabel.Size = new System.Drawing.Size(97, 13);
	this.nameLabel.TabIndex = 5;
	this.nameLabel.Text = "Name of Customer:";

	this.organizationLabel.AutoSize = true;
	this.organizationLabel.Location = new System.Drawing.Point(12, 67);
	this.organizationLabel.Name = "_label3";
	this.organizationLabel.Size = new System.Drawing.Size(87, 13);
	this.organizationLabel.TabIndex = 6;
	this.organizationLabel.Text = "Customer\'s Firm:";

	this.AcceptButton = okButton;
	this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
	this.AutoScaleMode = AutoScaleMode.Font;
	this.CancelButton = cancelButton;
	this.ClientSize = new System.Drawing.Size(382, 136);
	this.ControlBox = false;
	this.Controls.Add(this.organizationLabel);
	this.Controls.Add(this.nameLabel);
	this.Controls.Add(this.organizationBox);
	this.Controls.Add(this.nameBox);
	this.Controls.Add(this.promptLabel);
	this.Controls.Add(this.okButton);
	this.Controls.Add(this.cancelButton);
	this.MaximizeBox = false;
	this.MinimizeBox = false;
	this.Name = "CUSTOMER_FORM";
	this.ShowIcon = false;
	this.StartPosition = FormStartPosition.CenterScreen;
	this.Text = "Customer Information";
	this.ResumeLayout(false);
	this.PerformLayout();
}
}
/// <summary>
/// Modal notice whose OK and Cancel buttons set DialogResult for the caller to read.
/// </summary>
sealed class ResultDialog: Form
{
	private System.ComponentModel.IContainer components;
	private Button okButton;
	private Button cancelButton;
	private Label noticeLabel;
	private Label purchaseLabel;
	/// <summary>
	/// InitializeComponent sets a fixed title, so the build-specific title has to be assigned after
	/// it; swapping the two lines would leave the fixed title showing.
	/// </summary>
	internal ResultDialog(Boolean useFirstBuild)
	{
		InitializeComponent();
		this.Text = "Unregistered ASP.NET Component Build " + (useFirstBuild? "2.0.4.1520" : "2.0.4.1586");
	}

	protected override void Dispose(System.Boolean disposing)
	{
		if(disposing)
		{
			if(components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose(disposing);
	}
	private void InitializeComponent()
	{
		this.okButton = new Button();
		this.cancelButton = new Button();
		this.noticeLabel = new Label();
		this.purchaseLabel = new Label();
		this.SuspendLayout();
		this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		this.okButton.DialogResult = DialogResult.OK;
		this.okButton.Location = new System.Drawing.Point(223, 101);
		this.okButton.Name = "_okButton";
		this.okButton.Size = new System.Drawing.Size(75, 23);
		this.okButton.TabIndex = 0;
		this.okButton.Text = "OK";
		this.okButton.UseVisualStyleBackColor = true;
		this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		this.cancelButton.DialogResult = DialogResult.Cancel;
		this.cancelButton.Location = new System.Drawing.Point(304, 101);
		this.cancelButton.Name = "_cancelButton";
		this.cancelButton.Size = new System.Drawing.Size(75, 23);
		this.cancelButton.TabIndex = 1;
		this.cancelButton.Text = "Cancel";
		this.cancelButton.UseVisualStyleBackColor = true;
		this.noticeLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.noticeLabel.Location = new System.Drawing.Point(12, 9);
		this.noticeLabel.Name = "_label1";
		this.noticeLabel.Size = new System.Drawing.Size(367, 53);
		this.noticeLabel.TabIndex = 2;
		this.noticeLabel.Text = "IMPORTANT NOTICE: Your unregistered trial's grace period is expired. To keep using the product, " +
			"please enter the license key. If you don't have the license key, you can receive " +
			"it if you use 'I have a Code' button to purchase the product.";
		this.purchaseLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.purchaseLabel.Location = new System.Drawing.Point(12, 68);
		this.purchaseLabel.Name = "_label2";
		this.purchaseLabel.Size = new System.Drawing.Size(367, 30);
		this.purchaseLabel.TabIndex = 3;
		this.purchaseLabel.Text = "You can purchase your license key from our web site: http://www.activequerybuilder." +
			"com/aqb_asp_net.html";
		this.AcceptButton = okButton;
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.CancelButton = cancelButton;
		this.ClientSize = new System.Drawing.Size(391, 136);
		this.ControlBox = false;
		this.Controls.Add(this.purchaseLabel);
		this.Controls.Add(this.noticeLabel);
		this.Controls.Add(this.okButton);
		this.Controls.Add(this.cancelButton);
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "_trial_expired_form";
		this.ShowIcon = false;
		this.StartPosition = FormStartPosition.CenterScreen;
		this.Text = "Active Query Builder";
		this.ResumeLayout(false);
	}
}

/// <summary>
/// Holds the inputs and decoded fields of one key. Callers set UserId, VolumeSerial, MachineId and
/// KeyText, then call IsKeyValid, which fills the flag booleans, edition and productCode as a side
/// effect.
/// </summary>
sealed class LicenseKey
{
#region bits
/// <summary>
/// Raw flag byte from the key; bit 7 maps to IsPermanent, down to bit 0 for IsStandard.
/// </summary>
private byte flags;
public Boolean IsStandard;
public Boolean IsProfessional;
public Boolean IsEnterprise;
public Boolean HasTrial;
public Boolean IsExpired;
public Boolean IsLimited;
public Boolean IsOffline;
public Boolean IsPermanent;
#endregion bits
private byte edition;
private string volumeSerial;
private string machineId;
private string userId;
private Int16 productCode;
private string keyText;
public byte Edition
{
	set
	{
		// Values of 16 and above are clamped to 15, so the edition always fits the single hex
		// digit that IsKeyValid reads.
		if(value < 16)
		{
			edition = value;
		}
		else
		{
			edition = 15;
		}
	}
	get
	{
		return edition;
	}
}
public string VolumeSerial
{
	set
	{
		volumeSerial = value;
	}
	get
	{
		return volumeSerial;
	}
}
public string MachineId
{
	set
	{
		machineId = value;
	}
	get
	{
		return machineId;
	}
}
public string UserId
{
	set
	{
		userId = value;
	}
	get
	{
		return userId;
	}
}
public Int16 ProductCode
{
	set
	{
		productCode = value;
	}
	get
	{
		return productCode;
	}
}
public string KeyText
{
	set
	{
		keyText = value;
	}
	get
	{
		return keyText;
	}
}
/// <summary>
/// Text shorter than 20 characters, dashes included, returns false and changes nothing. Otherwise
/// keyText is rewritten without dashes, so a later KeyText read returns the stripped form.
/// </summary>
public Boolean IsKeyValid()
{
	Boolean valid = false;
	Int32 index;

	if(keyText.Length >= 20)
	{
		String source = keyText;
		keyText = "";
		for(index = 0; index < source.Length; index++)
		{
			if(source[index] != '-')
			{
				keyText += source[index];
			}
		}
		// The last four hex digits form the mask, and everything before them is the masked
		// payload.
		string mask = keyText.Substring(keyText.Length - 4, 4);
		source = keyText.Substring(0, keyText.Length - 4);

		// XORs each payload digit with the mask digits in turn, cycling through the mask. For
		// example, payload "1A" with a mask starting "F0" gives 1^F=E and A^0=A, so "EA". Any
		// non-hex character makes int.Parse throw.
		int position = 0;
		while(position < source.Length)
		{
			for(int maskIndex = 0; maskIndex < mask.Length; maskIndex++)
			{
				Int32 sourceDigit = int.Parse(source[position].ToString(), System.Globalization.NumberStyles.HexNumber);
				Int32 maskDigit = int.Parse(mask[maskIndex].ToString(), System.Globalization.NumberStyles.HexNumber);
				string digit = string.Format("{0:X}", sourceDigit ^ maskDigit);
				source = source.Remove(position,1);
				source = source.Insert(position, digit);
				position++;

				// Ends the cycle early when the payload runs out partway through the mask.
				if(position >= source.Length)
				{
					break;
				}
			}
		}
		string part;
		// Decoded layout: digits 0-7 are the checksum, 8 the edition, 9-10 the flags and 11-14 the
		// product code. "1A2B" gives 4096+2560+32+11 = 6699. The cast to short wraps values above
		// 0x7FFF, so "FFFF" becomes -1.
		part = source.Substring(11, 4);
		productCode = (short)((int.Parse(part[0].ToString(), System.Globalization.NumberStyles.HexNumber)*16*16*16) +
			(int.Parse(part[1].ToString(), System.Globalization.NumberStyles.HexNumber)*16*16) +
			(int.Parse(part[2].ToString(), System.Globalization.NumberStyles.HexNumber)*16) +
			(int.Parse(part[3].ToString(), System.Globalization.NumberStyles.HexNumber)));
		part = source.Substring(9, 2);
		flags = (byte)((int.Parse(part[0].ToString(), System.Globalization.NumberStyles.HexNumber)*16) +
			(int.Parse(part[1].ToString(), System.Globalization.NumberStyles.HexNumber)));
		IsPermanent = (flags >> 7 & 1) == 1;
		IsOffline = (flags >> 6 & 1) == 1;
		IsLimited = (flags >> 5 & 1) == 1;
		IsExpired = (flags >> 4 & 1) == 1;
		HasTrial = (flags >> 3 & 1) == 1;
		IsEnterprise = (flags >> 2 & 1) == 1;
		IsProfessional = (flags >> 1 & 1) == 1;
		IsStandard = (flags & 1) == 1;

		part = source.Substring(8, 1);
		// Written to the field directly, bypassing the Edition setter; a single hex digit is
		// already within 0-15.
		edition = (byte)int.Parse(part[0].ToString(), System.Globalization.NumberStyles.HexNumber);

		Crc32 crc = new Crc32();
		// A null string concatenates as empty, so an unset MachineId adds nothing. Characters at
		// or below space are dropped before hashing, so "a b" and "ab" produce the same checksum.
		String checkString = userId + volumeSerial + machineId;
		part = "";
		for(int charIndex = 0; charIndex < checkString.Length; charIndex++)
		{
			if(checkString[charIndex] > ' ')
			{
				part += checkString[charIndex];
			}
		}

		uint checksum = (uint) crc.ComputeString(part);
		// The CRC becomes eight hex digits with leading zeros, and only the first eight decoded
		// digits are kept. Both sides are uppercased, so the comparison ignores case.
		part = (string)string.Format("{0:X8}", checksum);
		source = source.Remove(8, source.Length - 8);
		source = source.ToUpper();
		part = part.ToUpper();

		valid = part == source;
	}
	return valid;
}
}

namespace Acme
{
public  sealed partial class Activation
{
[DllImport("Kernel32.dll", CharSet=CharSet.Auto, SetLastError=true)]
private static extern bool GetVolumeInformation
(
      string RootPathName,
      StringBuilder VolumeNameBuffer,
      int VolumeNameSize,
      out UInt32 VolumeSerialNumber,
      out UInt32 MaximumComponentLength,
      out UInt32 FileSystemFlags,
      StringBuilder FileSystemNameBuffer,
      int FileSystemNameSize
);
public static UInt32 Verify()
{
	return (uint)o.gw(4778613, null, null);
}
/// <summary>
/// Reads InstallDir from HKLM, starts an executable in that directory and blocks until it exits. It
/// returns true only when starting and waiting both succeed, without checking the exit code. Every
/// failure path shows a message box and returns false.
/// </summary>
private static Boolean LaunchLicenseManager()
{
	Boolean result = false;
	RegistryKey key = null;
	try
	{
		key = Registry.LocalMachine.OpenSubKey("Software\\Active Database Software\\Active Query Builder");
	}
	catch(System.Security.SecurityException )
	{
		MessageBox.Show("Current user cannot access Active Query Builder installation information." +
			"You have to login as an administrator in order to validate the product." +
			"Please login as an administrator.", "Activation");
		return result;
	}
	string installDir;
	if(key != null)
	{
		// The key is closed before the value is checked, so a missing InstallDir value still
		// releases it.
		installDir = (string)(key.GetValue("InstallDir"));
		key.Close();
	}
	else
	{
		MessageBox.Show("Could not find Active Query Builder install information. \nThe installation seems to be" +
			" corrupt.", "Activation");
		return result;
	}
	if(installDir != null)
	{
		if(Directory.Exists(installDir))
		{
			string path = Path.Combine(installDir, "licman.exe");
			Process process = new Process();
			process.StartInfo.FileName = path;
			try
			{
				// Any exception from Start or WaitForExit, such as a missing file, is caught below
				// and result stays false.
				process.Start();
				process.WaitForExit();
				result = true;
			}
			catch
			{
				MessageBox.Show("Could not locate or execute licman.exe. \nPlease reinstall Active " +
					"Query Builder to resolve this issue.", "Activation");
			}
		}
		else
		{
			MessageBox.Show("Could not find Active Query Builder install information. \nThe installation seems to be" +
				" corrupt.", "Activation");
		}
	}
	else
	{
		MessageBox.Show("Could not find Active Query Builder install information. \nThe installation seems to be" +
			" corrupt.", "Activation");
	}
	return result;
}

/// <summary>
/// Maps CompanyName to the user id, LicenseeName to the key text and ContactEmail to the volume
/// serial, leaving MachineId null. ProductCode is copied back even when validation fails: it is 0
/// for text under 20 characters, or the decoded value when only the checksum differs.
/// </summary>
private static Boolean IsTrialLicense(ref AppSettings settings)
{
	LicenseKey key = new LicenseKey();
	key.UserId = settings.CompanyName; key.KeyText = settings.LicenseeName; key.VolumeSerial = settings.ContactEmail;
	Boolean valid = key.IsKeyValid();
	settings.ProductCode = key.ProductCode;

	if(!valid)
	{
		return false;
	}
	// A valid key answers only through its HasTrial bit.
	return key.HasTrial;
}
private static uint GetVolumeSerial()
{
	StringBuilder volumeName = new StringBuilder(261);
	StringBuilder fileSystemName = new StringBuilder(261);
	uint serialNumber;
	uint maxComponentLength;
	UInt32 fileSystemFlags;
	// Queries the root of C:, and the call's boolean result is not checked before serialNumber is
	// returned.
	GetVolumeInformation("C:\\", volumeName, 261, out serialNumber, out maxComponentLength, out fileSystemFlags, fileSystemName, 261);
	return serialNumber;
}
/// <summary>
/// Splits the serial into eight nibbles; each part XORs one nibble with the nibble below it, and
/// the last part is the top nibble alone. Because &amp; binds tighter than ^, each line reads
/// (a&amp;15)^(b&amp;15). For 0x12345678 the parts are 15,1,3,1,7,1,3,1, giving "15-131-7131", and
/// since parts print in decimal from 0 to 15, the code length varies.
/// </summary>
private static string GetMachineCode()
{
	uint number = GetVolumeSerial();
	int part0 = (int)(number >> 4) & 15 ^ (int)(number & 15);
	int part1 = (int)(number >> 8) & 15 ^ (int)(number >> 4) & 15;
	int part2 = (int)(number >> 12) & 15 ^ (int)(number >> 8) & 15;
	int part3 = (int)(number >> 16) & 15 ^ (int)(number >> 12) & 15;
	int part4 = (int)(number >> 20) & 15 ^ (int)(number >> 16) & 15;
	int part5 = (int)(number >> 24) & 15 ^ (int)(number >> 20) & 15;
	int part6 = (int)(number >> 28) & 15 ^ (int)(number >> 24) & 15;
	int part7 = (int)(number >> 28) & 15;
	string code = String.Format("{0}-{1}{2}{3}-{4}{5}{6}{7}", part0, part1, part2, part3, part4, part5, part6, part7);

	return code;
}
}
}
