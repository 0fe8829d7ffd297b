using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Acme
{
public sealed partial class Activation
{
/// <summary>
/// Runs a routine of Activation by its number; 4778613 is the licence verification.
/// </summary>
private static class o
{
	internal static object gw(int routine, object target, object[] arguments)
	{
		switch(Module.Identity(routine))
		{
			case 4778613:
				return VerifyLicense();
		}
		throw new ArgumentOutOfRangeException("routine");
	}
}

/// <summary>What Verify returns when no full licence for this machine is saved or entered.</summary>
private const uint Refused = 0;
/// <summary>What Verify returns when the saved or entered key is a full licence for this machine.</summary>
private const uint Activated = 1;

/// <summary>
/// The verification: the customer settings saved under ProductStrings.RegistryKeyPath are checked
/// against this machine. Without a full licence the customer is told so (PromptDialog) and may enter
/// a name and key (ConnectionDialog), which are saved as entered; a refused key is reported
/// (ResultDialog) and may be entered again. "No Thanks" leaves it to the licence manager.
/// </summary>
private static uint VerifyLicense()
{
	AppSettings saved = LoadSettings();
	Boolean useFirstBuild;
	if(IsActivated(saved, out useFirstBuild))
	{
		return Activated;
	}
	using(PromptDialog prompt = new PromptDialog(useFirstBuild))
	{
		if(prompt.ShowDialog() != DialogResult.OK)
		{
			Boolean trial;
			return LaunchLicenseManager() && IsActivated(LoadSettings(), out trial) ? Activated : Refused;
		}
	}
	AppSettings entered = new AppSettings(saved);
	while(true)
	{
		using(ConnectionDialog dialog = new ConnectionDialog(ref entered))
		{
			dialog.Text = ProductStrings.ActivationProductName;
			if(dialog.ShowDialog() != DialogResult.OK)
			{
				return Refused;
			}
		}
		Boolean activated = IsActivated(entered, out useFirstBuild);
		SaveSettings(entered);
		if(activated)
		{
			return Activated;
		}
		using(ResultDialog result = new ResultDialog(useFirstBuild))
		{
			if(result.ShowDialog() != DialogResult.OK)
			{
				return Refused;
			}
		}
	}
}

/// <summary>
/// Whether the settings hold a valid key of this machine that is not a trial's; trial tells whether
/// it is a valid trial key, whose holder is shown the first build's titles.
/// </summary>
private static Boolean IsActivated(AppSettings settings, out Boolean trial)
{
	settings.ContactEmail = GetMachineCode();
	trial = false;
	try
	{
		trial = IsTrialLicense(ref settings);
		LicenseKey key = new LicenseKey();
		key.UserId = settings.CompanyName; key.KeyText = settings.LicenseeName; key.VolumeSerial = settings.ContactEmail;
		return !trial && key.IsKeyValid();
	}
	catch(FormatException)
	{
		// A key with characters other than hexadecimal digits and dashes.
		return false;
	}
	catch(ArgumentOutOfRangeException)
	{
		// A key that is too short once its dashes are taken out.
		return false;
	}
}

private static AppSettings LoadSettings()
{
	AppSettings settings = new AppSettings();
	using(RegistryKey key = Registry.CurrentUser.OpenSubKey(ProductStrings.RegistryKeyPath))
	{
		if(key != null)
		{
			settings.CompanyName = key.GetValue("CompanyName") as string;
			settings.LicenseeName = key.GetValue("LicenseeName") as string;
		}
	}
	return settings;
}

private static void SaveSettings(AppSettings settings)
{
	using(RegistryKey key = Registry.CurrentUser.CreateSubKey(ProductStrings.RegistryKeyPath))
	{
		key.SetValue("CompanyName", settings.CompanyName);
		key.SetValue("LicenseeName", settings.LicenseeName);
	}
}
}
}
