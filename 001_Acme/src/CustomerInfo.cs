/*
 * Holds a customer settings object, a second expired-trial dialog and a table-driven CRC helper.
 * AppSettings turns null strings into empty ones, so IsKeyValid and the dialogs can concatenate or
 * read Length without null checks. Crc32 offers one-shot hashing of strings, byte arrays and
 * stream ranges, plus an incremental Update/GetValue path with its own running state. IsKeyValid
 * relies on ComputeString for the checksum it compares against a key.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Permissions;
using System.IO;

/// <summary>
/// Mutable record shared by reference between the dialogs and the key check; IsTrialLicense writes
/// ProductCode back into it.
/// </summary>
sealed class AppSettings
{
private Int16 productCode;
private String companyName = String.Empty;
private String licenseeName = String.Empty;
private String contactEmail = String.Empty;
private String notes = String.Empty;
public AppSettings()
{
}
public String CompanyName
{
   set
   {
      // Null becomes String.Empty, and every string property here follows the same rule.
      if(value == null)
      {
	     companyName = String.Empty;
	  }
	  else
	  {
         companyName = value;
      }
   }
   get
   {
      return companyName;
   }
}
public String LicenseeName
{
   set
   {
      if(value == null)
      {
	     licenseeName = String.Empty;
	  }
	  else
	  {
         licenseeName = value;
      }
   }
   get
   {
      return licenseeName;
   }
}
public String ContactEmail
{
   set
   {
      if(value == null)
      {
	     contactEmail = String.Empty;
	  }
	  else
	  {
         contactEmail = value;
      }
   }
   get
   {
      return contactEmail;
   }
}
/// <summary>
/// No normalization is applied; the value stays 0 until IsTrialLicense stores a decoded code.
/// </summary>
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
public String Notes
{
   set
   {
      if(value == null)
      {
	     notes = String.Empty;
	  }
	  else
	  {
         notes = value;
      }
   }
   get
   {
      return notes;
   }
}
/// <summary>
/// Copies the fields directly rather than through the setters. All are immutable strings or a value
/// type, so the copy and the source change independently afterwards. Passing null throws
/// NullReferenceException.
/// </summary>
public AppSettings( AppSettings other )
{
   companyName = other.companyName;
   licenseeName = other.licenseeName;
   contactEmail = other.contactEmail;
   productCode = other.productCode;
   notes = other.notes;
}
}

/// <summary>
/// The code button closes with OK and the other closes with Cancel. They are also the accept and
/// cancel buttons, so Enter and Escape map to them.
/// </summary>
sealed class PromptDialog: Form
{
	private System.ComponentModel.IContainer components;
	private Button codeButton;
	private Button noThanksButton;
	private Label noticeLabel;
	private Label requestLabel;
	/// <summary>
	/// As in ResultDialog, the build title must overwrite the fixed one set in InitializeComponent.
	/// </summary>
	internal PromptDialog(Boolean useFirstBuild)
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
		this.codeButton = new Button();
		this.noThanksButton = new Button();
		this.noticeLabel = new Label();
		this.requestLabel = new Label();
		this.SuspendLayout();
		this.codeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		this.codeButton.DialogResult = DialogResult.OK;
		this.codeButton.Location = new System.Drawing.Point(135, 83);
		this.codeButton.Name = "_tellUs";
		this.codeButton.Size = new System.Drawing.Size(163, 23);
		this.codeButton.TabIndex = 0;
		this.codeButton.Text = "I have a Code";
		this.codeButton.UseVisualStyleBackColor = true;
		this.noThanksButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		this.noThanksButton.DialogResult = DialogResult.Cancel;
		this.noThanksButton.Location = new System.Drawing.Point(304, 83);
		this.noThanksButton.Name = "_cancelButton";
		this.noThanksButton.Size = new System.Drawing.Size(75, 23);
		this.noThanksButton.TabIndex = 1;
		this.noThanksButton.Text = "No Thanks";
		this.noThanksButton.UseVisualStyleBackColor = true;
		this.noticeLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.noticeLabel.Location = new System.Drawing.Point(12, 9);
		this.noticeLabel.Name = "_label1";
		this.noticeLabel.Size = new System.Drawing.Size(367, 26);
		this.noticeLabel.TabIndex = 2;
		this.noticeLabel.Text = "Your unregistered trial's grace period is expired. To continue using this ASP.NET " +
			"component, you need to activate your copy by entering your license key.";
		this.requestLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.requestLabel.Location = new System.Drawing.Point(12, 35);
		this.requestLabel.Name = "_label2";
		this.requestLabel.Size = new System.Drawing.Size(367, 30);
		this.requestLabel.TabIndex = 3;
		this.requestLabel.Text = "You can kindly request a license key free of charge for use inside this web site." +
			" The license key is restricted from use in other workstations or Web sites hosting " +
			"other workstations.";
		this.AcceptButton = codeButton;
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.CancelButton = noThanksButton;
		this.ClientSize = new System.Drawing.Size(391, 118);
		this.ControlBox = false;
		this.Controls.Add(this.requestLabel);
		this.Controls.Add(this.noticeLabel);
		this.Controls.Add(this.codeButton);
		this.Controls.Add(this.noThanksButton);
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "_registrationExpiredForm";
		this.ShowIcon = false;
		this.StartPosition = FormStartPosition.CenterScreen;
		this.Text = "Active Query Builder";
		this.ResumeLayout(false);
   }
}

/// <summary>
/// Table-driven CRC: start at 0xFFFFFFFF, then for each byte index the table with the low eight
/// bits XOR the byte and XOR in the value shifted right by 8. A final XOR with 0xFFFFFFFF follows.
/// Results stay within 32 bits and are returned as non-negative Int64 values.
/// </summary>
sealed class Crc32
{
/// <summary>
/// Running value for Update and GetValue only; the Compute methods work on locals and never touch
/// it.
/// </summary>
private ulong current = initialValue;
public Int64 ComputeStream(Stream stream)
{
	// Hashes the whole stream regardless of its current position, which is restored afterwards on
	// success.
	return ComputeRange(stream, 0, stream.Length);
}
public Int64 ComputeRange(Stream stream, Int64 offset, Int64 count)
{
	ulong crc = initialValue;
	Int64 savedPosition = stream.Position;
	Int64 index;
	Int64 end = offset + count;

	// Needs a stream that reports Length and seeks. Offset 10 with count 5 on a 12-byte stream
	// gives an end of 15 and throws.
	if(end>stream.Length)
	{
		throw new Exception("Lenght exceeds stream size");
	}

	try
	{
		stream.Position = offset;
		Byte value;
		System.IO.BufferedStream buffered = new System.IO.BufferedStream(stream);

		for(index=offset; index<end; index++)
		{
			value = System.Convert.ToByte(buffered.ReadByte());
			crc = (crc >> 8) ^ table[(crc & ((ulong)0xFF)) ^ value];
		}
	}
	catch(Exception ex)
	{
		System.Console.WriteLine(ex.ToString());
		throw;
	}
	stream.Position = savedPosition;
	return System.Convert.ToInt64(crc ^ initialValue);
}

/// <summary>
/// 256 entries, one per byte value, indexed by (crc &amp; 0xFF) ^ byte.
/// </summary>
private static readonly ulong[] table = {
   (ulong)0x00000000, (ulong)0x77073096, (ulong)0xee0e612c, (ulong)0x990951ba,
   (ulong)0x076dc419, (ulong)0x706af48f, (ulong)0xe963a535, (ulong)0x9e6495a3,
   (ulong)0x0edb8832, (ulong)0x79dcb8a4, (ulong)0xe0d5e91e, (ulong)0x97d2d988,
   (ulong)0x09b64c2b, (ulong)0x7eb17cbd, (ulong)0xe7b82d07, (ulong)0x90bf1d91,
   (ulong)0x1db71064, (ulong)0x6ab020f2, (ulong)0xf3b97148, (ulong)0x84be41de,
   (ulong)0x1adad47d, (ulong)0x6ddde4eb, (ulong)0xf4d4b551, (ulong)0x83d385c7,
   (ulong)0x136c9856, (ulong)0x646ba8c0, (ulong)0xfd62f97a, (ulong)0x8a65c9ec,
   (ulong)0x14015c4f, (ulong)0x63066cd9, (ulong)0xfa0f3d63, (ulong)0x8d080df5,
   (ulong)0x3b6e20c8, (ulong)0x4c69105e, (ulong)0xd56041e4, (ulong)0xa2677172,
   (ulong)0x3c03e4d1, (ulong)0x4b04d447, (ulong)0xd20d85fd, (ulong)0xa50ab56b,
   (ulong)0x35b5a8fa, (ulong)0x42b2986c, (ulong)0xdbbbc9d6, (ulong)0xacbcf940,
   (ulong)0x32d86ce3, (ulong)0x45df5c75, (ulong)0xdcd60dcf, (ulong)0xabd13d59,
   (ulong)0x26d930ac, (ulong)0x51de003a, (ulong)0xc8d75180, (ulong)0xbfd06116,
   (ulong)0x21b4f4b5, (ulong)0x56b3c423, (ulong)0xcfba9599, (ulong)0xb8bda50f,
   (ulong)0x2802b89e, (ulong)0x5f058808, (ulong)0xc60cd9b2, (ulong)0xb10be924,
   (ulong)0x2f6f7c87, (ulong)0x58684c11, (ulong)0xc1611dab, (ulong)0xb6662d3d,
   (ulong)0x76dc4190, (ulong)0x01db7106, (ulong)0x98d220bc, (ulong)0xefd5102a,
   (ulong)0x71b18589, (ulong)0x06b6b51f, (ulong)0x9fbfe4a5, (ulong)0xe8b8d433,
   (ulong)0x7807c9a2, (ulong)0x0f00f934, (ulong)0x9609a88e, (ulong)0xe10e9818,
   (ulong)0x7f6a0dbb, (ulong)0x086d3d2d, (ulong)0x91646c97, (ulong)0xe6635c01,
   (ulong)0x6b6b51f4, (ulong)0x1c6c6162, (ulong)0x856530d8, (ulong)0xf262004e,
   (ulong)0x6c0695ed, (ulong)0x1b01a57b, (ulong)0x8208f4c1, (ulong)0xf50fc457,
   (ulong)0x65b0d9c6, (ulong)0x12b7e950, (ulong)0x8bbeb8ea, (ulong)0xfcb9887c,
   (ulong)0x62dd1ddf, (ulong)0x15da2d49, (ulong)0x8cd37cf3, (ulong)0xfbd44c65,
   (ulong)0x4db26158, (ulong)0x3ab551ce, (ulong)0xa3bc0074, (ulong)0xd4bb30e2,
   (ulong)0x4adfa541, (ulong)0x3dd895d7, (ulong)0xa4d1c46d, (ulong)0xd3d6f4fb,
   (ulong)0x4369e96a, (ulong)0x346ed9fc, (ulong)0xad678846, (ulong)0xda60b8d0,
   (ulong)0x44042d73, (ulong)0x33031de5, (ulong)0xaa0a4c5f, (ulong)0xdd0d7cc9,
   (ulong)0x5005713c, (ulong)0x270241aa, (ulong)0xbe0b1010, (ulong)0xc90c2086,
   (ulong)0x5768b525, (ulong)0x206f85b3, (ulong)0xb966d409, (ulong)0xce61e49f,
   (ulong)0x5edef90e, (ulong)0x29d9c998, (ulong)0xb0d09822, (ulong)0xc7d7a8b4,
   (ulong)0x59b33d17, (ulong)0x2eb40d81, (ulong)0xb7bd5c3b, (ulong)0xc0ba6cad,
   (ulong)0xedb88320, (ulong)0x9abfb3b6, (ulong)0x03b6e20c, (ulong)0x74b1d29a,
   (ulong)0xead54739, (ulong)0x9dd277af, (ulong)0x04db2615, (ulong)0x73dc1683,
   (ulong)0xe3630b12, (ulong)0x94643b84, (ulong)0x0d6d6a3e, (ulong)0x7a6a5aa8,
   (ulong)0xe40ecf0b, (ulong)0x9309ff9d, (ulong)0x0a00ae27, (ulong)0x7d079eb1,
   (ulong)0xf00f9344, (ulong)0x8708a3d2, (ulong)0x1e01f268, (ulong)0x6906c2fe,
   (ulong)0xf762575d, (ulong)0x806567cb, (ulong)0x196c3671, (ulong)0x6e6b06e7,
   (ulong)0xfed41b76, (ulong)0x89d32be0, (ulong)0x10da7a5a, (ulong)0x67dd4acc,
   (ulong)0xf9b9df6f, (ulong)0x8ebeeff9, (ulong)0x17b7be43, (ulong)0x60b08ed5,
   (ulong)0xd6d6a3e8, (ulong)0xa1d1937e, (ulong)0x38d8c2c4, (ulong)0x4fdff252,
   (ulong)0xd1bb67f1, (ulong)0xa6bc5767, (ulong)0x3fb506dd, (ulong)0x48b2364b,
   (ulong)0xd80d2bda, (ulong)0xaf0a1b4c, (ulong)0x36034af6, (ulong)0x41047a60,
   (ulong)0xdf60efc3, (ulong)0xa867df55, (ulong)0x316e8eef, (ulong)0x4669be79,
   (ulong)0xcb61b38c, (ulong)0xbc66831a, (ulong)0x256fd2a0, (ulong)0x5268e236,
   (ulong)0xcc0c7795, (ulong)0xbb0b4703, (ulong)0x220216b9, (ulong)0x5505262f,
   (ulong)0xc5ba3bbe, (ulong)0xb2bd0b28, (ulong)0x2bb45a92, (ulong)0x5cb36a04,
   (ulong)0xc2d7ffa7, (ulong)0xb5d0cf31, (ulong)0x2cd99e8b, (ulong)0x5bdeae1d,
   (ulong)0x9b64c2b0, (ulong)0xec63f226, (ulong)0x756aa39c, (ulong)0x026d930a,
   (ulong)0x9c0906a9, (ulong)0xeb0e363f, (ulong)0x72076785, (ulong)0x05005713,
   (ulong)0x95bf4a82, (ulong)0xe2b87a14, (ulong)0x7bb12bae, (ulong)0x0cb61b38,
   (ulong)0x92d28e9b, (ulong)0xe5d5be0d, (ulong)0x7cdcefb7, (ulong)0x0bdbdf21,
   (ulong)0x86d3d2d4, (ulong)0xf1d4e242, (ulong)0x68ddb3f8, (ulong)0x1fda836e,
   (ulong)0x81be16cd, (ulong)0xf6b9265b, (ulong)0x6fb077e1, (ulong)0x18b74777,
   (ulong)0x88085ae6, (ulong)0xff0f6a70, (ulong)0x66063bca, (ulong)0x11010b5c,
   (ulong)0x8f659eff, (ulong)0xf862ae69, (ulong)0x616bffd3, (ulong)0x166ccf45,
   (ulong)0xa00ae278, (ulong)0xd70dd2ee, (ulong)0x4e048354, (ulong)0x3903b3c2,
   (ulong)0xa7672661, (ulong)0xd06016f7, (ulong)0x4969474d, (ulong)0x3e6e77db,
   (ulong)0xaed16a4a, (ulong)0xd9d65adc, (ulong)0x40df0b66, (ulong)0x37d83bf0,
   (ulong)0xa9bcae53, (ulong)0xdebb9ec5, (ulong)0x47b2cf7f, (ulong)0x30b5ffe9,
   (ulong)0xbdbdf21c, (ulong)0xcabac28a, (ulong)0x53b39330, (ulong)0x24b4a3a6,
   (ulong)0xbad03605, (ulong)0xcdd70693, (ulong)0x54de5729, (ulong)0x23d967bf,
   (ulong)0xb3667a2e, (ulong)0xc4614ab8, (ulong)0x5d681b02, (ulong)0x2a6f2b94,
   (ulong)0xb40bbe37, (ulong)0xc30c8ea1, (ulong)0x5a05df1b, (ulong)0x2d02ef8d
};

/// <summary>
/// UTF-8 encoding, so a non-ASCII character adds two to four bytes to the hash; 'é' adds two.
/// </summary>
private static readonly System.Text.Encoding encoding = new System.Text.UTF8Encoding();

public Int64 ComputeString(string text)
{
	// GetBytes throws ArgumentNullException for null text.
	byte[] bytes = encoding.GetBytes(text);
	return ComputeBytes(bytes);
}
public Int64 ComputeBytes(byte[] data)
{
	// Empty input leaves crc at its start value, so the final XOR yields 0.
	ulong crc = initialValue;
	Int64 length = data.Length;

	for(Int64 index=0; index<length; index++)
	{
		crc = (crc >> 8) ^ table[(crc & ((ulong)0xFF)) ^ data[index]];
	}
	return System.Convert.ToInt64(crc ^ initialValue);
}
/// <summary>
/// Call before hashing a new sequence with Update; otherwise the state carries over from earlier
/// bytes.
/// </summary>
public void Reset()
{
	current = initialValue;
}
/// <summary>
/// Leaves the state untouched, so more Update calls may follow; right after Reset it returns 0.
/// </summary>
public Int64 GetValue()
{
	return System.Convert.ToInt64(current ^ initialValue);
}

public void Update(Byte value)
{
	current = (current >> 8) ^ table[(current & ((ulong)0xFF)) ^ value];
}
/// <summary>
/// Static initializers finish before any instance exists, so the initializer of current always sees
/// this value.
/// </summary>
private static readonly ulong initialValue = (ulong)0xFFFFFFFF;
}
